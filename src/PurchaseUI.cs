/*
 * Applies bought or rented items to the player's profile, refreshes the matching store or
 * customization screen, and saves. Instance is assigned in Awake, so callers can reach it only
 * after this object has awoken. Purchase does nothing when SoundSystem.Instance is null, and
 * "UpGrade" or any unknown type string changes nothing.
 */
using UnityEngine;

public class PurchaseUI : MonoBehaviour
{
	public static PurchaseUI Instance;

	private void Awake()
	{
		Instance = this;
	}

	public void Purchase(string type, int index)
	{
		if (SoundSystem.Instance != null)
		{
			switch (type)
			{
				case "Auto":
					ProfileData.Instance.PlayerData.GetCarById(index).UpdateRentData(RentType.FULL, 0);
					AutoStoreUIController.Instance.UpdateInfo();
					SoundSystem.Instance.AddClipAndPlay(0);
					JsonManager.Serialize(true);
					break;
				case "Color":
					// Color and disk purchases apply to the current car, so index is a slot on
					// that car rather than a car id.
					ProfileData.CurrentCar.IsColorPurchased[index] = true;
					CustomizationUI.Instance.UpdateInfo(CustomizeType.COLORS);
					SoundSystem.Instance.AddClipAndPlay(0);
					JsonManager.Serialize(true);
					break;
				case "Disk":
					ProfileData.CurrentCar.IsDiskPurchased[index] = true;
					CustomizationUI.Instance.UpdateInfo(CustomizeType.DISKS);
					SoundSystem.Instance.AddClipAndPlay(0);
					JsonManager.Serialize(true);
					break;
				case "UpGrade":
					break;
			}
		}
	}

	public void Rent(string type, int index)
	{
		// The type string is matched literally: only "5" and "10" rent with a count of 5 or 10,
		// and any other string does nothing.
		switch (type)
		{
			case "5":
				ProfileData.Instance.PlayerData.GetCarById(index).UpdateRentData(RentType.RENT, 5);
				AutoStoreUIController.Instance.UpdateInfo();
				JsonManager.Serialize(true);
				break;
			case "10":
				ProfileData.Instance.PlayerData.GetCarById(index).UpdateRentData(RentType.RENT, 10);
				AutoStoreUIController.Instance.UpdateInfo();
				JsonManager.Serialize(true);
				break;
		}
	}
}
