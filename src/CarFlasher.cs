/*
 * Runs a timed power-up that clears traffic ahead while it is active: touching a Flasher trigger
 * starts a 10 s timer, shows the roof object, plays its sound and hides the pickup. CarController
 * calls update each frame; every 0.25 s it casts up to three 50 m rays forward, centre then right
 * then left of the body, and tells the first bot hit which side it was found on. When the timer
 * runs out it ends the game event, hides the object, stops the sound and zeroes the HUD bar.
 */
using UnityEngine;

public class CarFlasher : MonoBehaviour 
{
    const float RAYCAST_LENGTH = 50;
    const float RAYCAST_TIMEOUT = 0.25f;
	const float ACTIVE_TIME = 10f;

    /// <summary>
    /// Shared by all instances, so it holds the state of whichever car ran update most recently.
    /// </summary>
    public static bool IsFlasherActiveStatic;
    public float flasherTimer;

    private AudioSource flasherSource;
    private float lastFlasherRaycastTime;

    private Transform t;
    private LayerMask botsLayerMask;

    private GameObject flasherObject;
    private float colWidth;

    public bool isFlasherActive { get { return flasherTimer > 0; } }

    void Awake()
    {
        t = transform;
        botsLayerMask = LayerMask.GetMask("Bot"); 
        flasherObject = transform.Find("BodyPivot/migalca_police_body (1)").gameObject;
        flasherSource = GetComponent<AudioSource>();

        // Widest half-width among the chassis colliders, in world units, used to place the side
        // rays just outside the body.
        Collider[] chassisColliders = transform.Find("BodyPivot/Chassis/collider").GetComponents<Collider>();
        foreach(Collider c in chassisColliders)
        {
            if (colWidth < c.bounds.extents.x)
                colWidth = c.bounds.extents.x;
        }

        IsFlasherActiveStatic = false;
    }

    public void update(bool overrideActive = false)
    {
        IsFlasherActiveStatic = isFlasherActive;

        // overrideActive turns on the raycasts without a pickup; the timer still counts down, but
        // the end step fires only on a change from active to inactive.
        if (isFlasherActive || overrideActive)
        {
            if(Time.time - lastFlasherRaycastTime > RAYCAST_TIMEOUT)
            {
                RaycastHit raycast = new RaycastHit();
                int line = 0;

                BotController bot = null;

                // Rays run along world forward; a centre hit reports 0, the right side 1 and the
                // left side -1, and only the first of the three that hits is used.
                if (Physics.Raycast(new Ray(t.position, Vector3.forward), out raycast, RAYCAST_LENGTH, botsLayerMask))
                {
                    bot = raycast.collider.GetComponent<BotController>();
                    line = 0;
                }
                else if(Physics.Raycast(new Ray(t.position + t.right * colWidth * 1.01f, Vector3.forward), out raycast, RAYCAST_LENGTH, botsLayerMask))
                {
                    bot = raycast.collider.GetComponent<BotController>();
                    line = 1;
                }
                else if(Physics.Raycast(new Ray(t.position + t.right * -colWidth * 1.01f, Vector3.forward), out raycast, RAYCAST_LENGTH, botsLayerMask))
                {
                    bot = raycast.collider.GetComponent<BotController>();
                    line = -1;
                }

                if (bot != null)
                    bot.ActivateFindWayToChangeLine(line);

                lastFlasherRaycastTime = Time.time;
            }


            bool prevValue = isFlasherActive;
            flasherTimer -= Time.deltaTime;
            // The HUD bar gets the remaining fraction, e.g. 2.5 s left → 0.25.
            InGameEventsUI.SetFlasherValue(flasherTimer / ACTIVE_TIME);

            if(!isFlasherActive && prevValue)
            {
                GameEventsManager.FinishEvent();
                flasherObject.SetActive(false);
                flasherSource.Stop();
                InGameEventsUI.SetFlasherValue(0);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Flasher")
        {
            flasherTimer = ACTIVE_TIME;
            FlasherController.Deactivate();
            flasherObject.SetActive(true);
            flasherSource.Play();           
        }
    }

}
