/*
 * Shows rain or dust to match the track type. On rain tracks it tilts the rain with the player's
 * speed.
 */
using UnityEngine;

public class CameraWeatherEffects : MonoBehaviour
{
    [SerializeField]
    private GameObject rainObject;
    [SerializeField]
    private GameObject dustObject;

    private CarController playerCar;

    [SerializeField]
    private float slowAngle = -11;
    [SerializeField]
    private float fastAngle = 20;

    void Start()
    {
        if(rainObject != null)
        {
            rainObject.SetActive(RaceManager.Config.Track == TrackType.Rain);
            // Without rain, disabling the component stops Update entirely.
            enabled = RaceManager.Config.Track == TrackType.Rain;
        }

        if(dustObject != null)
        {
            dustObject.SetActive(RaceManager.Config.Track == TrackType.DesertStorm);
        }
    }

    private void Update()
    {
        if(rainObject != null)
        {
            if(playerCar == null)
            {
                playerCar = CarController.Player;
            }
            if (playerCar != null)
            {
                // Example: speedMS 75 gives part 0.5, so the tilt is halfway, 4.5 degrees with the
                // defaults.
                float part = Mathf.Clamp01(playerCar.speedMS / 150);
                rainObject.transform.localEulerAngles = new Vector3(Mathf.Lerp(slowAngle, fastAngle, part), 0, 0);
            }
        }
    }
}
