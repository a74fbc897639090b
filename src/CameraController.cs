/*
 * Follows a target with a fixed offset, locking x to 0 and moving only when the target is further
 * along z, so the camera never moves back. After the player dies, it glides forward by a decaying
 * speed.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private static CameraController Instance;

    private Transform target;

    private Transform t;

    [SerializeField]
    private Vector3 cameraOffset;

    private float speed;

    private void Awake()
    {
        Instance = this;
        t = transform;
    }

    private void Start()
    {
        OpponentCarArrow.SetCamera(t);
    }

    /// <summary>
    /// Snaps straight to the offset position, so no lag follows.
    /// </summary>
    public static void SetTarget(Transform target)
    {
        if(Instance != null)
        {
            Instance.target = target;
            Instance.t.position = target.position + Instance.cameraOffset;
        }
    }

    public static Vector3 GetZPosition()
    {
        return Instance.t.position;
    }

    private void LateUpdate()
    {
        if (target != null)
        {
            if(!CarController.Player.IsDead)
            {
                Vector3 pos = target.position + cameraOffset;
                if(pos.z > t.position.z)
                {
                    pos.x = 0;
                    t.position = pos;
                }
            }
            else
            {
                // Keeps 90% of speed each frame, clamped at 0.
                speed = Mathf.Clamp(speed - speed * 0.1f, 0, speed);
                t.Translate(Vector3.forward * speed * Time.deltaTime);
            }
        }
    }
}
