/*
 * Fades the first Light found and the ambient sky colour between the settings TunnelLightTrigger
 * writes. lerpVal moves toward 0 inside a tunnel and 1 outside at 3 per second, so a full fade
 * takes a third of a second and nothing is written once it arrives.
 */
using UnityEngine;

public class TunnelLightingGlobal : MonoBehaviour
{
    public static bool IsTunnel;
    public static float minLightIntensity;
    public static float maxLightIntensity;
    public static Gradient ambientColorMinMax;
    

    private Light sceneLight;

    private float lerpVal = 1;
    
    private void Awake()
    {
        sceneLight = FindObjectOfType<Light>();
        IsTunnel = false;
    }

    private void Update()
    {
        float target = IsTunnel ? 0 : 1;
        if(lerpVal != target)
        {
            lerpVal = Mathf.MoveTowards(lerpVal, target, Time.deltaTime * 3);
            if(sceneLight != null)
            {
                sceneLight.intensity = Mathf.Lerp(minLightIntensity, maxLightIntensity, lerpVal);
            }
            RenderSettings.ambientSkyColor = ambientColorMinMax.Evaluate(lerpVal);
        }
    }
}
