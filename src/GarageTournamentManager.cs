/*
 * Keeps the last awakened instance so static calls can switch between tournament and garage
 * lighting.
 */
using UnityEngine;

public class GarageTournamentManager : MonoBehaviour
{
    private static GarageTournamentManager Instance;
    [SerializeField]
    private GameObject tournamentLight;
    [SerializeField]
    private GameObject garageLight;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Turns one light on and the other off; without an instance, or for a light that is
    /// unassigned, nothing changes.
    /// </summary>
    public static void SwitchLight(bool tournament)
    {
        if (Instance != null)
        {
            if(Instance.tournamentLight != null)
            {
                Instance.tournamentLight.SetActive(tournament);
            }
            if (Instance.garageLight != null)
            {
                Instance.garageLight.SetActive(!tournament);
            }
        }
    }
}
