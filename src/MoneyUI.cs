using UnityEngine;
using UnityEngine.UI;
using DataBase;

/// <summary>
/// The MoneyUI
/// </summary>
public class MoneyUI : MonoBehaviour
{
	public Text PlayerSilver;
	public Text PlayerGold;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		ProfileData.Instance.PlayerData.onDataUpdated += MoneyUIUpdate;
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		MoneyUIUpdate();
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy()
	{
		ProfileData.Instance.PlayerData.onDataUpdated -= MoneyUIUpdate;
	}

	/// <summary>
	/// Moneys UI update.
	/// </summary>
	void MoneyUIUpdate()
	{
		if (PlayerSilver.text != ProfileData.Instance.PlayerData.PlayerSilver.ToString())
		{
			PlayerSilver.text = (ProfileData.Instance.PlayerData.PlayerSilver == 0 ? "0" : string.Format("{0:### ### ###}", ProfileData.Instance.PlayerData.PlayerSilver));
		}

		if (PlayerGold.text != ProfileData.Instance.PlayerData.PlayerGold.ToString())
		{
			PlayerGold.text = (ProfileData.Instance.PlayerData.PlayerGold == 0 ? "0" : string.Format("{0:### ### ###}", ProfileData.Instance.PlayerData.PlayerGold));
		}
	}
}
