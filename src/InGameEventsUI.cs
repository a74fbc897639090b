/*
 * Shows two fill gauges, one for the truck and one for the flasher, through static setters that
 * use the component stored in Awake. Each setter writes the fill amount and keeps its container
 * visible only while the value is above zero. SetActive is called only when that visibility state
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameEventsUI : MonoBehaviour {

	private static InGameEventsUI instance;
	[SerializeField]
	private GameObject flasherContainer;
	[SerializeField]
	private GameObject truckContainer;

	[SerializeField]
	private Image flasherImage;
	[SerializeField]
	private Image truckImage;

	private void Awake () {
		instance = this;
	}

	public static void SetTruckValue (float val) {
		instance.truckImage.fillAmount = val;
		if (val <= 0 && instance.truckContainer.activeSelf) {
			instance.truckContainer.SetActive (false);
		}

		if (val > 0 && !instance.truckContainer.activeSelf) {
			instance.truckContainer.SetActive (true);
		}
	}

	public static void SetFlasherValue (float val) {
		instance.flasherImage.fillAmount = val;
		if (val <= 0 && instance.flasherContainer.activeSelf) {
			instance.flasherContainer.SetActive (false);
		}

		if (val > 0 && !instance.flasherContainer.activeSelf) {
			instance.flasherContainer.SetActive(true);
		}
	}
	

}
