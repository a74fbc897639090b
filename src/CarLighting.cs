/*
 * Finds the car's light parts under "BodyPivot" when the object wakes, keeps references to them,
 * and sets their starting state: the spotlight is switched off at zero intensity, while the front
 * mesh light and stop lights stay active with their renderers hidden. In Start the component
 * registers with CarLightingGlobal, and in OnDestroy it unregisters. The global Update then calls
 * customUpdate every frame, which keeps the front light aimed along the car's heading and blinks
 * the turn signals. The public setters switch single lights on or off, and each one skips a part
 * that was not found.
 */
using UnityEngine;

public class CarLighting : MonoBehaviour
{
	private Light frontSpontlight;
	private MeshRenderer frontMeshLight;

	Transform frontLightT;
	float baseFronLightY;

	private MeshRenderer turnSignalRight;
	private MeshRenderer turnSignalLeft;
	private MeshRenderer turnSignalRightFront;
	private MeshRenderer turnSignalLeftFront;
	private GameObject frontBilboardRight;
	private GameObject frontBilboardLeft;
	private MeshRenderer stopSignalLeft;
	private MeshRenderer stopSignalRight;

	private Transform bodyPivot;
	float turnSignalTimer;


	void Awake()
	{
		//front light
		Transform child = transform.Find("BodyPivot/Spotlight");

		if (child != null)
		{
			frontSpontlight = child.GetComponent<Light>();
			frontSpontlight.gameObject.SetActive(false);
			frontSpontlight.intensity = 0;
		}

		child = transform.Find("BodyPivot/FrontLight");

		if (child != null)
		{
			frontMeshLight = child.GetComponent<MeshRenderer>();
			frontMeshLight.gameObject.SetActive(true);
			frontMeshLight.enabled = false;
		}

		//turn signal
		child = transform.Find("BodyPivot/turn_signals_right");
		if (child != null)
		{
			turnSignalRight = child.gameObject.GetComponent<MeshRenderer>();
		}

		child = transform.Find("BodyPivot/turn_signals_left");
		if (child != null)
		{
			turnSignalLeft = child.gameObject.GetComponent<MeshRenderer>();
		}

		//turn signal front
		child = transform.Find("BodyPivot/turn_signals_right (1)");
		if (child != null)
		{
			turnSignalRightFront = child.gameObject.GetComponent<MeshRenderer>();
		}

		child = transform.Find("BodyPivot/turn_signals_left (1)");
		if (child != null)
		{
			turnSignalLeftFront = child.gameObject.GetComponent<MeshRenderer>();
		}

		//bilboards
		child = transform.Find("BodyPivot/front_bilboard_left");
		if (child != null)
		{
			frontBilboardLeft = child.gameObject;
		}

		child = transform.Find("BodyPivot/front_bilboard_right");
		if (child != null)
		{
			frontBilboardRight = child.gameObject;
		}

		//stop signals
		child = transform.Find("BodyPivot/stop_signals_right");
		if (child != null)
		{
			stopSignalRight = child.GetComponent<MeshRenderer>();
			stopSignalRight.enabled = false;
			stopSignalRight.gameObject.SetActive(true);
		}

		child = transform.Find("BodyPivot/stop_signals_left");
		if (child != null)
		{
			stopSignalLeft = child.GetComponent<MeshRenderer>();
			stopSignalLeft.enabled = false;
			stopSignalLeft.gameObject.SetActive(true);
		}

		if (frontMeshLight != null)
		{
			frontLightT = frontMeshLight.transform;
			// The front light's height is fixed at its prefab local y plus 0.1, and customUpdate
			// restores it every frame. For example, a local y of 0.5 stays at 0.6.
			baseFronLightY = frontLightT.localPosition.y + 0.1f;
		}

		bodyPivot = transform.Find("BodyPivot");
	}

	public void customUpdate()
	{
		if (frontLightT != null)
		{
			// The rotation is set in world space with a pitch of 270 and only the body pivot's
			// yaw, so body roll or pitch never tilts the light.
			frontLightT.rotation = Quaternion.Euler(270f, bodyPivot.eulerAngles.y, 0f);
			Vector3 p = frontLightT.localPosition;
			p.y = baseFronLightY;
			frontLightT.localPosition = p;
		}

		// Blinking runs only when all four turn signal renderers were found. If even one is
		// missing, none of them blink.
		if (turnSignalRight != null && turnSignalLeft != null && turnSignalRightFront != null && turnSignalLeftFront != null)
		{
			turnSignalTimer -= Time.deltaTime;
			if (turnSignalTimer <= 0)
			{
				// Every 0.25 s the left rear renderer's state is flipped and copied to all four
				// signals, so they stay in phase and one on-off cycle takes 0.5 s. Blinking
				// switches renderers, while the turn setters switch GameObjects, so only signals
				// whose objects are active actually flash.
				turnSignalTimer = 0.25f;
				bool signalOn = !turnSignalLeft.enabled;

				turnSignalLeft.enabled = signalOn;
				turnSignalRight.enabled = signalOn;
				turnSignalLeftFront.enabled = signalOn;
				turnSignalRightFront.enabled = signalOn;
			}
		}
	}

	void Start()
	{
		CarLightingGlobal.AddLighting(this);
	}

	void OnDestroy()
	{
		CarLightingGlobal.RemoveLighting(this);
	}

	public void SetActiveFrontLight(bool active)
	{
		if (frontMeshLight != null)
		{
			frontMeshLight.enabled = active;
		}
	}

	public void SetActiveFrontLightBilboard(bool active)
	{
		if (frontBilboardLeft != null)
		{
			frontBilboardLeft.SetActive(active);
		}

		if (frontBilboardRight != null)
		{
			frontBilboardRight.SetActive(active);
		}
	}

	public void SetActiveLeftTurn(bool active)
	{
		// The choice follows the car's facing. When its forward vector points toward world +z, the
		// rear object is used; otherwise the front one is used.
		if (transform.forward.z > 0)
		{
			//rear lights
			if (turnSignalLeft != null)
			{
				turnSignalLeft.gameObject.SetActive(active);
			}
		}
		else
		{
			//head light
			if (turnSignalLeftFront != null)
			{
				turnSignalLeftFront.gameObject.SetActive(active);
			}
		}
	}

	public void SetActiveRightTurn(bool active)
	{
		// The same facing test as the left turn picks the rear or front right signal.
		if (transform.forward.z > 0)
		{
			//rear lights
			if (turnSignalRight != null)
			{
				turnSignalRight.gameObject.SetActive(active);
			}
		}
		else
		{
			//head light
			if (turnSignalRightFront != null)
			{
				turnSignalRightFront.gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Only the renderers are toggled here, because Awake already activated the stop light objects.
	/// </summary>
	public void SetActiveStopSignals(bool active)
	{
		if (stopSignalLeft != null)
		{
			stopSignalLeft.enabled = active;
		}

		if (stopSignalRight != null)
		{
			stopSignalRight.enabled = active;
		}
	}
}
