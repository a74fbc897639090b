/*
 * Turns device tilt on x into steering: a dead zone of ±0.05, a doubled linear range up to ±0.5,
 * and ±1 beyond that.
 */
using UnityEngine;

public class GyroModule : MonoBehaviour
{
	protected static float Acceleration
	{
		get
		{
			// For example, x = 0.3 gives 0.6, x = 0.7 gives 1, and x = 0.03 gives 0.
			float tilt = Input.acceleration.x * 2f;
			if (Input.acceleration.x > 0.05f)
			{
				return (Input.acceleration.x <= 0.5f) ? tilt : 1f;
			}
			if (Input.acceleration.x < -0.05f)
			{
				return (Input.acceleration.x >= -0.5f) ? tilt : -1f;
			}
			return 0f;
		}
	}

	public static float InputValue(float value, float factor)
	{
		return value * factor;
	}

}
