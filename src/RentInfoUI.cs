/*
 * Shows the current car's icon and, for rented cars, how many uses remain, hiding itself when the
 * car is fully owned. UpdateInfo is static and does nothing until an instance has awoken. The text
 * is also rebuilt on every language change, through a subscription held from Awake to OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class RentInfoUI : MonoBehaviour
{
	private static RentInfoUI Instance;
	
	[SerializeField] private Image icon;
	[SerializeField] private Text info;

	private void Awake()
	{
		Instance = this;
		Localizator.onLanguageUpdated += updateTranslations;
	}

	private void OnDestroy ()
	{
		Localizator.onLanguageUpdated -= updateTranslations;
	}

	public static void UpdateInfo()
	{
		if (Instance != null)
		{
			Automobile currentCarSettings = GameData.Instance.GameDataBase.GetCarById(ProfileData.Instance.PlayerData.IdCurrentCar);
			Instance.icon.sprite = Resources.Load<Sprite>("Cars/Icons/" + currentCarSettings.NameId);
			updateTranslations();
		}
	}

	private static void updateTranslations ()
	{
		CarData currentCarData = ProfileData.CurrentCar;
		switch (currentCarData.RentType)
		{
			case RentType.RENT:
				// The remaining count is MaxIndexRent minus CurrentIndexRent, so 10 and 3 show 7.
				Instance.info.text = string.Format(Localizator.Get("races_left"), currentCarData.MaxIndexRent - currentCarData.CurrentIndexRent);
				Instance.gameObject.SetActive(true);
				break;
				
			case RentType.FULL:
				Instance.gameObject.SetActive(false);
				break;
		}
	}
}
