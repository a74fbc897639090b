using UnityEngine;

public class PoliceScanner : MonoBehaviour
{
    /// <summary>
    /// Any car in any lane within 20 units, in any direction, makes the road not clear. Empty lanes
    /// count as clear.
    /// </summary>
    public bool IsClearRoad(RoadLineInfo[] linesInfo)
    {
        foreach (RoadLineInfo lineInfo in linesInfo)
        {
            foreach (BotController player in lineInfo.allCars)
            {
                if (Vector3.Distance(this.transform.position, player.transform.position) < 20f)
                    return false;
            }
        }
        return true;
    }
}
