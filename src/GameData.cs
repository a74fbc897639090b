/*
 * Holds the game's configuration and the lookups over it. In Awake, GameData publishes itself as
 * the static Instance, calls JsonManager.DeserializeGameData and turns off vsync, then sets
 * GameDataBase.IsLoaded in Start. Its static helpers choose store products from
 * Instance.GameDataBase. GameDataBase is the serializable tree of levels, cars, tracks, offers,
 * chests and fuel settings, searched by linear scans that return the first match or null. Cars,
 * tracks and item options derive from Price, which maps a money type to an icon, a button color
 * and a purchase check.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class GameData: MonoBehaviour
{
	public static GameData Instance;
	public GameDataBase GameDataBase { get; set; }

	private void Awake()
	{
		// Instance is assigned before the load call, so it is non-null from this Awake onward,
		// while IsLoaded turns true only in Start, one step later.
		Instance = this;
		JsonManager.DeserializeGameData();
		// A vSyncCount of 0 turns off vertical sync, so the frame rate is not tied to the display
		// refresh.
		QualitySettings.vSyncCount = 0;
	}

	private void Start()
	{
		GameDataBase.IsLoaded = true;
	}

	/// <summary>
	/// Returns the lot with the smallest first reward that still covers requestedValue. For
	/// example, with gold lots of 100, 600 and 1000 and a request of 500, it picks 600. It returns
	/// null when no lot covers the request or the money type is neither Gold nor InGame.
	/// </summary>
	public static GooglePlayProduct GetMoneyLotFor(int requestedValue, MoneyType moneyType)
	{
		GooglePlayProduct res = null;
		foreach (GooglePlayProduct product in Instance.GameDataBase.GoogleProducts)
		{
			GooglePlayProduct lot = null;
			if (moneyType == MoneyType.Gold)
			{
				// Lots are recognised by a substring of the store product id, "gold" or "dollar",
				// rather than by an exact id.
				if (product.GetStoreProductID().Contains("gold"))
				{
					lot = product;
				}
			}
			else if (moneyType == MoneyType.InGame)
			{
				if (product.GetStoreProductID().Contains("dollar"))
				{
					lot = product;
				}
			}
			if (lot != null)
			{
				if (lot.Rewards[0].Value >= requestedValue)
				{
					// Because the test is >=, a later lot with the same reward value as the
					// current choice replaces it.
					if (res == null || (res != null && res.Rewards[0].Value >= lot.Rewards[0].Value))
					{
						res = lot;
					}
				}
			}
		}
		return res;
	}
	
	/// <summary>
	/// Returns the first product whose store id contains "key", or null if there is none.
	/// </summary>
	public static GooglePlayProduct GetKeyGoogleProduct()
	{
		foreach (GooglePlayProduct product in Instance.GameDataBase.GoogleProducts)
		{
			if (product.GetStoreProductID().Contains("key"))
			{
				return product;
			}
		} 
		return null;
	}
}

[Serializable]
public class ModeData
{
	public GameType gameType;
	public TrafficMode trafficMode;
	public int levelLock;
}

[Serializable]
public class GameDataBase
{
	public float TrainingModeScoreFactor;
	public List<Level> Levels;
	public Automobile[] Automobile;
	public int[] AutostoreOrder;
	public int FirstCarId;

	/// <summary>
	/// This cache is kept out of JSON and filled on first read of SortedAutomobiles.
	/// </summary>
	[JsonIgnore]
	private List<Automobile> _sortedAutomobiles;

	public ModeData[] GameModes;
	public GooglePlayProduct[] GoogleProducts;
	public bool IsLoaded;
	public float TimeRewardMultiplayer;
	public int[] InAppPaymentSilver;
	public int[] InAppPaymentGold;
	public Trace[] Traces;
	public int DefaultTraceId;
	public string[] Tips;
	public List<Reward> DailyRewards;
	public List<Reward> VideoRewards;
	public Offer[] Offers;
	public SpecialOffer[] BankSpecialOffers;
	public Quests[] TutorialQuests;
	public ChapterCampain[] ChaptersCampain;
	public int ShowGarageAdsEachNLoad;
	public int AdvRewardInterval;
	public int AdvRewardsPerDay;

	public int MinBetValue;
	public int MaxBetValue;

	public int MinBetGoldValue;
	public int MaxBetGoldValue;

	public FuelData FuelData;

	public int FreeChestEachNSeconds => 21600;

	public float PremiumExpFactor;

	public float PremiumSilverFactor;

	public float PremiumGoldFactor;

	public float PremiumCarRatingBonus;

	public TextStyle[] DriftComboCongratulations;

	public ChestData[] ChestsData;

	public ContractQuest[] ContractQuests;

	public Price SaveMePrice;
	public float SaveMeAddTime;

	public GameDataBase (List<Level> levels, float trainingModeScoreFactor, List<Reward> videoRewards)
	{
		Levels = levels;
		TrainingModeScoreFactor = trainingModeScoreFactor;
		VideoRewards = videoRewards;
	}

	[JsonIgnore]
	public List<Automobile> SortedAutomobiles
	{
		get
		{
			// The join yields cars in AutostoreOrder order. Ids with no matching car drop out, and
			// a repeated id repeats its car. The list is built once, so later changes to
			// Automobile or AutostoreOrder are not reflected.
			if (_sortedAutomobiles == null)
			{
				var sorted = from i in AutostoreOrder
					join c in Automobile on i equals c.Id
					select c;

				_sortedAutomobiles = new List<Automobile>(sorted);
			}

			return _sortedAutomobiles;
		}
	}

	/// <summary>
	/// Returns null when no mode has both the requested game type and traffic mode.
	/// </summary>
	public ModeData GetModeData(GameType type, TrafficMode mode)
	{
		foreach (var t in GameModes)
		{
			if (t.gameType == type && t.trafficMode == mode)
			{
				return t;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Counts the sorted list, so cars missing from AutostoreOrder are not counted.
	/// </summary>
	public int AutomobileNumber()
	{
		return SortedAutomobiles.Count;
	}
	
	/// <summary>
	/// The car and track lookups log an error before returning null, whereas the product, offer and
	/// chest lookups return null silently.
	/// </summary>
	public Automobile GetCarById(int id)
	{
		foreach (Automobile c in Automobile)
		{
			if (c.Id == id)
			{
				return c;
			}
		}

		Debug.LogError("CAR NOT FOUND: " + id);
		
		return null;
	}

	public Trace GetTraceById(int id)
	{
		foreach (Trace t in Traces)
		{
			if (t.Id == id)
			{
				return t;
			}
		}
		
		Debug.LogError("TRACE NOT FOUND: " + id);

		return null;
	}

	public Trace GetTraceByType(TrackType type)
	{
		foreach (Trace t in Traces)
		{
			if (t.type == type)
			{
				return t;
			}
		}
		
		Debug.LogError("TRACE NOT FOUND: " + type);

		return null;
	}

	public GooglePlayProduct GetGooglePlayProduct(int productId)
	{
		foreach (GooglePlayProduct c in GoogleProducts)
		{
			if (c.ProductId == productId)
			{
				return c;
			}
		}
		return null;
	}
	
	/// <summary>
	/// This overload compares the whole store id exactly, unlike the substring matching in the
	/// static helpers.
	/// </summary>
	public GooglePlayProduct GetGooglePlayProduct(string googlePlayProductId)
	{
		foreach (GooglePlayProduct c in GoogleProducts)
		{
			if (c.GetStoreProductID() == googlePlayProductId)
			{
				return c;
			}
		}
		return null;
	}

	public Offer GetOffer(int offerId)
	{
		foreach (Offer c in Offers)
		{
			if (c.Id == offerId)
			{
				return c;
			}
		}
		
		return null;
	}
	
	public SpecialOffer GetSpecialOffer(int offerId)
	{
		foreach (SpecialOffer c in BankSpecialOffers)
		{
			if (c.Id == offerId)
			{
				return c;
			}
		}
		
		return null;
	}

	/// <summary>
	/// A fixed table from car id to level. Any id not listed, including 0 or a negative id, falls
	/// through to 1. For example, id 26 gives 3.
	/// </summary>
	public int GetCarLevelById(int carId)
	{
		switch (carId)
		{
			case 1:
			case 2:
			case 3:
			case 4:
				return 1;
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
				return 2;
			case 10:
			case 11:
			case 12:
			case 13:
			case 26:
				return 3;
			case 14:
			case 15:
			case 16:
			case 17:
			case 18:
			case 19:
				return 4;
			case 20:
			case 21:
			case 22:
			case 23:
			case 24:
			case 25:
				return 5;
		}

		return 1;
	}

	/// <summary>
	/// Fills chest.TakenRewards with rewardsNumber independent weighted draws, so one reward can
	/// appear more than once. Entries with weight 0 or less are never drawn. The running totals are
	/// stored in the Culmitive field of the reward entries themselves.
	/// </summary>
	public void GenerateChest(ChestData chest, int rewardsNumber)
	{
		// A rewardsNumber of 0 yields an empty array and no draws.
		chest.TakenRewards = new ChestReward[rewardsNumber];
		var items = GetChestByType(chest.Type);
		for (var i = 0; i < rewardsNumber; i++)
		{
			var possibleRewards = items.Rewards.Where((x) => { return x.Weight > 0; }).ToArray();
			var sampleRewards = possibleRewards.OrderByDescending((x) => { return x.Weight; }).ToArray();
			for (var s = 0; s < sampleRewards.Length; s++)
			{
				if (s == 0)
				{
					sampleRewards[s].Culmitive = sampleRewards[s].Weight;
				}
				else
				{
					sampleRewards[s].Culmitive = sampleRewards[s - 1].Culmitive + sampleRewards[s].Weight;
				}
			}
			// With weights 5, 3, 2, the running totals are 5, 8, 10. A roll of 7 picks the first
			// entry whose total is above 7, which is the second reward; a roll of exactly 10 finds
			// nothing and falls back to the first reward.
			var random = Random.Range(0f, 1f) * sampleRewards[sampleRewards.Length - 1].Culmitive;
			chest.TakenRewards[i] =
				sampleRewards.FirstOrDefault((x) => { return random < x.Culmitive; });
			if (chest.TakenRewards[i] == null)
			{
				chest.TakenRewards[i] = sampleRewards[0];
			}
		}
	}
	
	/// <summary>
	/// Returns the first chest entry of the given type, or null.
	/// </summary>
	public ChestData GetChestByType(ChestType type)
	{
		foreach (var t in ChestsData)
		{
			if (t.Type == type)
			{
				return t;
			}
		}

		return null;
	}
}

[Serializable]
public class FuelData
{
	public int StartCount;
	public int MaxCount;
	/// <summary>
	/// FuelController gives back one fuel for each period of this many seconds since the last
	/// restore, up to MaxCount.
	/// </summary>
	public int SecondsToRestore1;
	public Price RestoreFullPrice;
}

[Serializable]
public class GooglePlayProduct
{
	public int ProductId; // Data base id
	public string GooglePlayProductId; // Google Play product id
	public string ITunesProductID;
	public Reward[] Rewards;
	public string Price { get; set; } // Передается вручную(playStoreProduct.metadata.localizedPriceString)
	public int IntPrice { get; set; }
	public Price IngamePrice;
	public UnityEngine.Purchasing.ProductType Type;
	public int Bonus; //  Percent bonus
	public int Discount; //  Percent discount
	public bool BestOffer;
	public GooglePlayProduct()
	{
	}

	public string GetStoreProductID()
	{
		return this.GooglePlayProductId;
	}
}

[Serializable]
public class Level
{
	public int ExpToLevel;
	public List<Reward> Reward;
}

[Serializable]
public class Colors : Price
{
	public string HexColor;
	public string SkinId;
	public float Tiling;

	/// <summary>
	/// Tiling defaults to 5 when no argument is given.
	/// </summary>
	public Colors(float tiling = 5)
	{
		Tiling = tiling;
	}
}
[Serializable]
public class Tones : Price
{
	public Color ToneColor;
}

[Serializable]
public class Disks : Price
{
	public string Id;
}

[Serializable]
public class Stickers : Price
{
	public Texture Decal;
	public Sprite[] StickerSpriteDoor;
	public Sprite[] StickerSpriteHood;
	public Sprite[] StickerSpriteRoof;
}

[Serializable]
public class Price
{
	public MoneyType MoneyType;
	public int PriceCount;
	public string GooglePlayProductId;
	public string ITunesProductID;
	public int MoneySubIndex;

	public string GetStoreProductID()
	{
		return GooglePlayProductId;
	}

	/// <summary>
	/// A null or empty store id returns false without asking In_app_purchasing.
	/// </summary>
	public bool IsGpProductAlreadyPurchased()
	{
		if (!string.IsNullOrEmpty(GetStoreProductID()))
		{
			return In_app_purchasing.isProductAlreadyPurchased(GetStoreProductID());
		}

		return false;
	}

	/// <summary>
	/// Only gold prices ask for confirmation.
	/// </summary>
	public bool IsConfirmPopupRequired()
	{
		return MoneyType == MoneyType.Gold;
	}

	/// <summary>
	/// InGame and Gold icons are loaded from Resources, and Detail icons come from
	/// BuyManager.GetButtonPriceIcon.
	/// </summary>
	public Sprite MoneyIcon()
	{
		string path = string.Empty;
		switch (MoneyType)
		{
			case MoneyType.InGame:
				path = "UI/MoneyReward/Silver";
				break;
			case MoneyType.Gold:
				path = "UI/MoneyReward/Gold";
				break;
			case MoneyType.Detail:
				return BuyManager.GetButtonPriceIcon(this);
		}
		
		return Resources.Load<Sprite>(path);
	}
	
	/// <summary>
	/// Gold maps to yellow, Detail to purple, and InGame or any other type to green.
	/// </summary>
	public ButtonColor.ButtonType GetButtonType()
	{
		switch (MoneyType)
		{
			case MoneyType.Gold:
				return ButtonColor.ButtonType.Yellow;
			case MoneyType.InGame:
				return ButtonColor.ButtonType.Green;
			case MoneyType.Detail:
				return ButtonColor.ButtonType.Purple;
			default:
				return ButtonColor.ButtonType.Green;
		}
	}
}

[Serializable]
public class Automobile: Price
{
	public int Id;
	public string NameId;
	
	[Header("Блок по уровню")]
	public int LevelLock;
	public int ChapterLock;
	public int IsDailyLock;
	
	[Header("Базовые параметры автомобиля")]
	public int a;
	public int ms;
	public int c;
	public float K;
	public float mass;
	public int IsTournament;
	public int FromSpecialOffer;
	
	public float DefaultSkinTiling;

	[Header("Colors")]
	public Colors[] Colors;
	
	[Header("Disks")]
	public Disks[] Disks;
	
	[Header("Цена")]
	public Price For5Tracks;
	public Price For10Tracks;
	
	[Header("Апгрейды")]
	public List<CarConfig> Motor;
	public List<CarConfig> Wheels;
	public List<CarConfig> Turbo;

	public Sprite GetCarImage()
	{
		// The icon is looked up by NameId under Resources/Cars/Icons, and Resources.Load gives
		// null when nothing is found there.
		return Resources.Load<Sprite>("Cars/Icons/" + NameId);
	}
}

[Serializable]
public class CarConfig : Price
{
	public float ms;
	public float a;
	public float c;
	public float K;
	public Price SkipPrice;
	public int SecondsBeforeUpgrade;

	public CarConfig(float maxSpeed, float acceleration, float control, float rating)
	{
		ms = maxSpeed;
		a = acceleration;
		c = control;
		K = rating;
	}
}

[Serializable]
public class SceneData
{
	public int Id;
	public string[] ScenesNames;
}

[Serializable]
public class Trace: Price
{
	public int Id;
	public string Name;
	public TrackType type;
	public int unlockLevel;
	public float cashRewardFactor;
}

[Serializable]
public class TraceUpgrade
{
	public Price Price;
	public LeaderData[] ProfilesOpponents;
}
