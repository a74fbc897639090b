/*
 * Maps a Price's money type to its sprite through a scene singleton holding inspector-set sprites.
 * There are two lookups of the same shape, one for buttons and one for price labels. Both return
 * null before Awake has run or for an unmatched money type.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyManager : MonoBehaviour 
{
	public static BuyManager Instance;

	public Sprite InGameMoney;
	public Sprite PriceMoney;
	public Sprite DetailIcon;
	public Sprite ContractFuelIcon;

	public Sprite ButtonMoneyIcon;
	public Sprite ButtonPriceIcon;

	void Awake()
	{
		Instance = this;
	}

	public static Sprite GetButtonPriceIcon(Price price)
	{
		if(Instance != null)
		{ 
			switch(price.MoneyType)
			{
			case MoneyType.Gold:
				return Instance.ButtonPriceIcon;
			case MoneyType.InGame:
				return Instance.ButtonMoneyIcon;
			case MoneyType.Detail:
				// Detail and ContractFuel return the same sprite in both lookups.
				return Instance.DetailIcon;
			case MoneyType.ContractFuel:
				return Instance.ContractFuelIcon;
			}
		}

		return null;
	}

	public static Sprite GetPriceIcon(Price price)
	{
		if(Instance != null)
		{
			switch(price.MoneyType)
			{
			case MoneyType.Gold:
				return Instance.PriceMoney;
			case MoneyType.InGame:
				return Instance.InGameMoney;
			case MoneyType.Detail:
				return Instance.DetailIcon;
			case MoneyType.ContractFuel:
				return Instance.ContractFuelIcon;
			}
		}

		return null;
	}
}
