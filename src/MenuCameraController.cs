/*
 * Orbits a camera around a target transform using one-finger touch drags and two-finger pinches,
 * updating in LateUpdate. Drag and pinch deltas are added to buffers that LateUpdate eases back
 * toward zero, so the motion keeps gliding after the finger lifts. Until the first single-finger
 * touch or held mouse button is seen, the camera stays at the pose captured in Start. After that
 * it follows the computed orbit. The shift helpers share _lastPosition, so a frame with no valid
 * previous point gives a zero delta instead of a jump.
 */
using UnityEngine;
using UnityEngine.EventSystems;
 
public class MenuCameraController : MonoBehaviour
{
    [Header("Camera or local transform")]
    public Camera Camera;
    [Header("Look at transform")]
    public Transform Target;
    public float Distance = 10f;
    public float XSpeed = 0.3f;
    public float YSpeed = 2.0f;
    public float YMinLimit = 1f;
    public float YMaxLimit = 60f;
    public float DistanceMin = 5f;
    public float DistanceMax = 15f;
    public float TimeSmooth = 10f;
    /// <summary>
    /// Orbit yaw (x) and pitch (y) in degrees, fed to Quaternion.Euler(y, x, 0). Pitch is clamped
    /// to YMinLimit..YMaxLimit every frame.
    /// </summary>
    private float x = 0.0f;
    private float y = 0.0f;
    /// <summary>
    /// Previous pointer position; Vector2.zero means there is no previous point, so the next sample
    /// produces no delta.
    /// </summary>
    private Vector2 _lastPosition = Vector2.zero;
    /// <summary>
    /// Pinch and drag input are summed here and decayed in LateUpdate, which gives the orbit its
    /// inertia.
    /// </summary>
    private float _savedInputZoom = 0;
    private float _savedTouchDistance;
    private Vector2 _savedInputDelta = Vector2.zero;
    /// <summary>
    /// The pose shown before the first touch. Start replaces this value with the camera's scene
    /// pose.
    /// </summary>
    private Vector3 LoadPosition = new Vector3(-5f, 2.5f, 1.5f);
    private Quaternion LoadRotation;
    private bool _isShowOff = false;
    /// <summary>
    /// Set once a drag starts and never cleared here, so from then on the camera stays on the
    /// orbit.
    /// </summary>
    private bool IsFirstTouch = false;
    private float _showOffTime = 0;

    private void Start()
    {
        LoadPosition = Camera.transform.position;
        LoadRotation = Camera.transform.rotation;
    }

    /// <summary>
    /// Wraps the angle by one full turn when it lies beyond ±360, then clamps it. For example, 370
    /// with limits 1..60 becomes 10.
    /// </summary>
    private static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360F)
            angle += 360F;
        if (angle > 360F)
            angle -= 360F;
        return Mathf.Clamp(angle, min, max);
    }

    private Vector2 GetMouseShift()
    {
        Vector2 value = Vector2.zero;
        if (!Input.GetMouseButton(0))
        {
            _lastPosition = Vector2.zero;
            return value;
        }
        else
        {
            IsFirstTouch = true;
        }

        Vector2 position = Input.mousePosition;

        // A press over UI resets the reference point, so dragging across a button does not rotate
        // the camera.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
        {
            _lastPosition = Vector2.zero;
        }
        else
        {
            if (_lastPosition != Vector2.zero)
                value = position - _lastPosition;
        }
        _lastPosition = position;
        return value;
    }

    private Vector2 GetTouchShift()
    {
        Vector2 value = Vector2.zero;

        // Any finger count other than one, pinches included, resets the reference point so a later
        // drag starts without a jump.
        if (Input.touchCount != 1)
        {
            _lastPosition = Vector2.zero;
            return value;
        }
        else
        {
            IsFirstTouch = true;
        }

        Vector2 position = Input.GetTouch(0).position;

        if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
        {
            _lastPosition = Vector2.zero;
        }
        else
        {
            if (_lastPosition != Vector2.zero)
                value = position - _lastPosition;
        }
        _lastPosition = position;
        return value;
    }

    private float GetTouchZoom()
    {
        float delta = 0;
        if (Input.touchCount == 2)
        {
            Vector2 touch1, touch2;
            touch1 = Input.GetTouch(0).position;
            touch2 = Input.GetTouch(1).position;
            float distance = Vector2.Distance(touch1, touch2);
            // The first two-finger frame only records the spread. Later frames scale the pixel
            // change by 0.001, so a spread going from 200 to 300 px gives 0.1.
            if (_savedTouchDistance != 0)
                delta = (distance - _savedTouchDistance) * 0.001f;
            _savedTouchDistance = distance;
        }
        else
        {
            _savedTouchDistance = 0;
        }
        return delta;
    }

    void LateUpdate()
    {
        if (!Target)
        {
            return;
        }

        Vector2 inputMouseShift = Vector2.zero;
        float inputZoom = 0;
        inputMouseShift = GetTouchShift();
        inputZoom = GetTouchZoom();

        _savedInputDelta += inputMouseShift;
        _savedInputZoom += inputZoom;

        // Horizontal speed grows with Distance. At distance 10 with XSpeed 0.3, a 10 px drag adds
        // 10*0.3*10*0.02 = 0.6 degrees.
        x += _savedInputDelta.x * XSpeed * Distance * 0.02f;
        // A positive (upward) y delta lowers the pitch.
        y -= _savedInputDelta.y * YSpeed * 0.02f;

        y = ClampAngle(y, YMinLimit, YMaxLimit);

        Quaternion rotation = Quaternion.Euler(y, x, 0);

        // Spreading the fingers (positive zoom) moves the camera closer. The zoom is doubled and
        // the result is kept within DistanceMin..DistanceMax, and Distance keeps its new value
        // between frames.
        Distance = Mathf.Clamp(Distance - _savedInputZoom * 2f, DistanceMin, DistanceMax);

        Vector3 negDistance = new Vector3(0.0f, 0.0f, -Distance);
        // Places the camera Distance behind the target along the rotated forward axis, so it
        // always faces the target.
        Vector3 position = rotation * negDistance + Target.position;

        if (Camera)
        {
            if (IsFirstTouch)
            {
                Camera.transform.rotation = rotation;
                Camera.transform.position = position;
            }
            else
            {
                Camera.transform.rotation = LoadRotation;
                Camera.transform.position = LoadPosition;
            }
        }

        // Exponential decay each frame, with zoom decaying at half the rate. With TimeSmooth 10 at
        // 60 fps, about 17% of the drag buffer is removed per frame.
        _savedInputDelta = Vector2.Lerp(_savedInputDelta, Vector2.zero, Time.deltaTime * TimeSmooth);
        _savedInputZoom = Mathf.Lerp(_savedInputZoom, 0, Time.deltaTime * TimeSmooth / 2);
    }
}
