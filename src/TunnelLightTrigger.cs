/*
 * Each trigger copies its light range and ambient gradient into TunnelLightingGlobal's statics on
 * Awake, and flips IsTunnel when a player-controlled car enters or leaves. With several triggers,
 * whichever Awake runs last sets the shared values.
 */
using UnityEngine;

public class TunnelLightTrigger : MonoBehaviour
{
    [SerializeField]
    private float minLightIntensity, maxLightIntensity;

    [SerializeField]
    private Gradient ambientColorMinMax;
    
    private void Awake()
    {
        TunnelLightingGlobal.minLightIntensity = minLightIntensity;
        TunnelLightingGlobal.maxLightIntensity = maxLightIntensity;
        TunnelLightingGlobal.ambientColorMinMax = ambientColorMinMax;
    }

    private void OnTriggerEnter(Collider other)
    {
        // GetComponentInParent lets a collider on any child of the car count.
        CarController car = other.GetComponentInParent<CarController>();
        if(car != null && car.isControllerByPlayer)
        {
            TunnelLightingGlobal.IsTunnel = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        CarController car = other.GetComponentInParent<CarController>();
        if (car != null && car.isControllerByPlayer)
        {
            TunnelLightingGlobal.IsTunnel = false;
        }
    }
}
