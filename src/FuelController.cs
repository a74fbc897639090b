using UnityEngine;

public class FuelController : MonoBehaviour
{
    /// <summary>
    /// Nothing shown raises this event.
    /// </summary>
    public static event System.Action<string> OnChangedFuelTimer;

    private void Awake()
    {
        // The controller survives scene loads.
        DontDestroyOnLoad(this);
    }
}
