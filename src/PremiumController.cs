/*
 * Activates a premium type on the player profile and raises the static OnPurchase callback, but
 * only if that type was not already active. The host object persists across scene loads.
 */
using UnityEngine;
using DataBase;

/// <summary>
/// The controller for purchases of premium
/// </summary>
public class PremiumController : MonoBehaviour 
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

	public static void SetPremium(int type)
	{
		if (!ProfileData.Instance.PlayerData.IsPremiumActive(type))
		{
			ProfileData.Instance.PlayerData.ActivatePremium(type);
			if (OnPurchase != null)
				OnPurchase();
		}
	}

    public static System.Action OnPurchase;
}
