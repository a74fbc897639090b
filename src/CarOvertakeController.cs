/*
 * Awards overtake bonuses for the player's car and widens the overtake trigger toward the road
 * edges. CarController calls update each frame, and the width is recomputed at most every 0.5 s.
 * When a bot collider leaves the trigger behind the car, each bot id pays out once, at a screen
 * point derived from the two positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarOvertakeController : MonoBehaviour 
{
    private CarController carController;
    private Transform t;

    /// <summary>
    /// Ids already rewarded; the list is never cleared here, so a bot pays out at most once per
    /// run.
    /// </summary>
    private List<int> takenOvertakesBotIds;

    private BoxCollider overtakeCollider;
    private float baseOvertakeColliderWidth;
    private float lastOvertakeColliderUpdateTime;

    void Awake()
    {
        t = transform;
        carController = GetComponent<CarController>();
        takenOvertakesBotIds = new List<int>();

        Transform overtakePlayer = t.Find("BodyPivot/OvertakePlayer");
        // Cars without an OvertakePlayer child skip the width updates.
        if (overtakePlayer != null)
        {
            overtakeCollider = overtakePlayer.GetComponent<BoxCollider>();
            baseOvertakeColliderWidth = overtakeCollider.size.x;
        }
    }

    public void update()
    {
        updateOvertakeColliderWidth();
    }

    void updateOvertakeColliderWidth()
    {
        if(overtakeCollider != null && Time.time - lastOvertakeColliderUpdateTime > 0.5f)
        {
            // Width grows 20% per 7 m of offset from the centre, e.g. x = 3.5 → 1.1 times and x =
            // 6.4 (the edge clamp) → about 1.18 times.
            float pos = Mathf.Abs(t.position.x / 7f);
            Vector3 s = overtakeCollider.size;
            s.x = baseOvertakeColliderWidth * (1 + pos * 0.2f);
            overtakeCollider.size = s;

            lastOvertakeColliderUpdateTime = Time.time;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (carController.isControllerByPlayer)
        {
            if (!carController.isOnTruck)
            {
                // Requires the player off any truck, a non-Checkpoint game, at least 60 km/h and a
                // collider on that layer with z above 0 that is now behind the car, with no recent
                // collision.
                if(RaceManager.Config.GameType != GameType.Checkpoint && carController.SpeedKMH >= 60 && other.gameObject.layer == 13)
                {
                    if (other.transform.position.z > 0)
                    {
                        if (other.transform.position.z < t.position.z && !carController.IsCollided)
                        {

                            BotController b = other.GetComponentInParent<BotController>();

                            if (b != null && !takenOvertakesBotIds.Contains(b.botId))
                            {
                                takenOvertakesBotIds.Add(b.botId);
                                Vector3 trackPosition = GetPoint(other.transform.position, t.position); // Position on track
                                Vector3 screen = Camera.main.WorldToScreenPoint(trackPosition);
                                InGameBonusesManager.AddOvertakeBonus(screen, carController.CarK);
                            }
                        }
                    }

                }

            }

        }
    }

    /// <summary>
    /// Midpoint of the two points, offset by 0.5 along the cross product of their direction with
    /// world right; for points in line along z the offset is straight up.
    /// </summary>
    private static Vector3 GetPoint(Vector3 p1, Vector3 p2)
    {
        Vector3 dir = (p2 - p1).normalized;
        Vector3 normal = Vector3.Cross(dir, Vector3.right);
        Vector3 middle = (p1 + p2) / 2;
        Vector3 pos = middle + normal * 0.5f;
        return pos;
    }

}
