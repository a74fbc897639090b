/*
 * Holds a traffic mode and a game type as public serialized fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceConfigUI : MonoBehaviour
{
    public TrafficMode trafficMode;
    public GameType gameType;
}
