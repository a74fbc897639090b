/*
 * Manages the one Flasher pickup in the scene, reached through static Activate and Deactivate.
 * Hiding it turns off its renderers, its collider and its own Update; while it is shown it moves
 * forward at minSpeed and hides itself, ending the game event, once it falls 10 m behind the
 * player car.
 */
using UnityEngine;

public class FlasherController : MonoBehaviour {

    /// <summary>
    /// Set by the last instance to wake; the static methods act on it.
    /// </summary>
    private static FlasherController instance;

    private Collider col;
    private Transform t;
    private MeshRenderer[] renderers;

    void Awake()
    {
        instance = this;
        col = GetComponent<Collider>();
        t = transform;
        renderers = GetComponentsInChildren<MeshRenderer>();

        setActive(false);
    }

    void setActive(bool active)
    {
        foreach(MeshRenderer r in renderers)
        {
            r.enabled = active;
        }

        // Disabling the component also stops Update, so a hidden pickup neither moves nor checks
        // the player.
        enabled = active;
        col.enabled = active;
    }

    void placeTo(Vector3 position)
    {
        setActive(true);
        t.position = position;
    }

    public static void Deactivate()
    {
        instance.setActive(false);
    }

    public static void Activate(Vector3 position)
    {
        instance.placeTo(position);
    }

    void Update()
    {
        if(t.position.z < (CarController.Player.t.position.z - 10))
        {
            setActive(false);
            GameEventsManager.FinishEvent();
        }

        t.Translate(Vector3.forward * CarController.minSpeed * Time.deltaTime);
    }
}
