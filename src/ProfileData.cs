/*
 * A Unity component that exposes the player's profile through a static Instance. Awake creates an
 * empty PlayerData with an empty car dictionary, and DefaultStart fills a new profile from the
 * game database: start rewards, fuel, one unrented CarData per car, the first car owned and
 * selected, daily reward flags, unlocked cars, empty campaign progress and offer times. Car state
 * lives in PlayerData.CarsFixed keyed by PlayerData.GetCarKey(id); the accessors index it
 * directly, so a missing key throws. OnFinishTrack charges one race to the current car's rent and
 * saves.
 */
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using DataBase;
using UnityEngine;

public class ProfileData : MonoBehaviour
{
    public static bool Initialized;
    public static ProfileData Instance;
    private DataBase.PlayerData _playerData;

    /// <summary>
    /// Saved state of the selected car; needs Instance set and the car present in CarsFixed,
    /// otherwise the dictionary lookup throws.
    /// </summary>
    public static CarData CurrentCar
    {
        get
        {
            return Instance.PlayerData.CarsFixed[PlayerData.GetCarKey(Instance.PlayerData.IdCurrentCar)];
        }
    }

    public PlayerData PlayerData
    {
        get
        {
            return _playerData;
        }

        // Logs a warning on every assignment, including the one in Awake.
        set
        {
            Debug.LogWarning("SET PLAYER DATA");
            _playerData = value;
        }
    }

    public bool GetIsNoADS()
    {
        return PlayerData.IsNoAds;
    }

    /// <summary>
    /// Static car definition from the database, as opposed to the saved CarData that CurrentCar
    /// returns.
    /// </summary>
    public static Automobile CurrentAuto
    {
        get
        {
            return GameData.Instance.GameDataBase.GetCarById(Instance.PlayerData.IdCurrentCar);
        }
    }

    public RentData GetCurrentRentData()
    {
        return PlayerData.CarsFixed[PlayerData.GetCarKey(PlayerData.IdCurrentCar)];
    }


    public RentData GetRentData(int CarId)
    {
        return PlayerData.CarsFixed[PlayerData.GetCarKey(CarId)];
    }

    /// <summary>
    /// Must run before other components read Instance; Profile_UI subscribes through it in its own
    /// Awake.
    /// </summary>
    void Awake()
    {
        Instance = this;
        PlayerData = new PlayerData();
        PlayerData.CarsFixed = new Dictionary<string, CarData>();
    }

    public void DefaultStart()
    {
        Debug.Log("Default start started");

        PlayerPrefs.DeleteKey("nextCheckChapterLock");

        // The rewards listed for level 0 are granted with MoneySource.LevelUp.
        foreach (Reward reward in GameData.Instance.GameDataBase.Levels[0].Reward)
        {
            reward.TakeReward(MoneySource.LevelUp);
        }

        if (GameData.Instance.GameDataBase == null)
        {
            Debug.Log("GameData == null");
        }
        if (GameData.Instance.GameDataBase.AutomobileNumber() == 0)
        {
            Debug.Log("Automobile == 0");
        }

        PlayerData.version = 1L;

        PlayerData.FuelCount = GameData.Instance.GameDataBase.FuelData.StartCount;
        // Fuel restore time starts at now, in UTC ticks.
        PlayerData.LastFuelRestore = DateTime.UtcNow.Ticks;

        for (int i = 0; i < GameData.Instance.GameDataBase.SortedAutomobiles.Count; i++)
        {
            Automobile auto = GameData.Instance.GameDataBase.SortedAutomobiles[i];
            // Every car starts with RentType.NONE. Dictionary.Add throws on a duplicate key, so
            // this only works on a profile whose car dictionary is empty.
            PlayerData.CarsFixed.Add(PlayerData.GetCarKey(auto.Id), new CarData(auto.Id, RentType.NONE));

        }

        PlayerData.purchasedTraces = new List<int>();
        PlayerData.purchasedTraces.Add(GameData.Instance.GameDataBase.DefaultTraceId);

        // FULL makes the first car owned (IsPurchased).
        PlayerData.CarsFixed[PlayerData.GetCarKey(GameData.Instance.GameDataBase.FirstCarId)].UpdateRentData(RentType.FULL);

        PlayerData.SetCurrentCarID(GameData.Instance.GameDataBase.FirstCarId);

        PlayerData.DailyRewardGetted = new bool[GameData.Instance.GameDataBase.DailyRewards.Count];
        for (int i = 0; i < PlayerData.DailyRewardGetted.Length; i++)
        {
            PlayerData.DailyRewardGetted[i] = false;
        }
        PlayerData.installDate = DateTime.UtcNow.Ticks;


        PlayerData.UnlockedCars = new Dictionary<string, bool>();

        foreach (Automobile auto in GameData.Instance.GameDataBase.SortedAutomobiles)
        {
            // A car is unlocked when its id is 1 or it has a store product id; the key is the
            // CarData Id, i.e. the car's NameId.
            PlayerData.UnlockedCars.Add(Instance.PlayerData.GetCarById(auto.Id).Id, auto.Id == 1 || auto.GetStoreProductID() != null ? true : false);
        }

        PlayerData.CarrerProgress = new CampainProgress();
        PlayerData.CarrerProgress.Chapters = new ProfileChapterData[GameData.Instance.GameDataBase.ChaptersCampain.Length];
        for (int i = 0; i < GameData.Instance.GameDataBase.ChaptersCampain.Length; i++)
        {
            Debug.Log("new ProfileQuestData " + i);
            PlayerData.CarrerProgress.Chapters[i] = new ProfileChapterData();
            PlayerData.CarrerProgress.Chapters[i].QuestData = new ProfileQuestData[GameData.Instance.GameDataBase.ChaptersCampain[i].QuestCampain.Length];
            for (int k = 0; k < PlayerData.CarrerProgress.Chapters[i].QuestData.Length; k++)
            {
                PlayerData.CarrerProgress.Chapters[i].QuestData[k] = new ProfileQuestData();
                // Each quest gets three reward flags.
                PlayerData.CarrerProgress.Chapters[i].QuestData[k].ApplyRewarded = new bool[3];
            }
        }


        PlayerData.QuestData = new TournamentQuestData();

        PlayerData.IsTutorialComplete = 1;

        PlayerData.SendAnalyticsLevelEvent();


        DateTime date = Instance.PlayerData.GetInstallDate();
        foreach (Offer offer in GameData.Instance.GameDataBase.Offers)
        {
            // Each offer's time is the install date plus its SecWait seconds.
            Instance.PlayerData.AddOfferData(offer.Id, date.AddSeconds(offer.SecWait));
        }

        Debug.Log("Default start finished");



    }

    /// <summary>
    /// Only purchased cars are copied back; rented or locked ones are skipped. The entry is added
    /// or replaced, so both new and known keys work.
    /// </summary>
    public void UpdateInfo()
    {
        if (!Singleton<GameManager>.Instance.CurrentCar.IsPurchased)
            return;
        string carKey = PlayerData.GetCarKey(Singleton<GameManager>.Instance.CurrentCar.CarId);
        if (!PlayerData.CarsFixed.ContainsKey(carKey))
        {
            PlayerData.CarsFixed.Add(carKey, Singleton<GameManager>.Instance.CurrentCar.Data);
        } else
        {
            PlayerData.CarsFixed[carKey] = Singleton<GameManager>.Instance.CurrentCar.Data;
        }
    }

    public void OnFinishTrack()
    {
        // Counts one race against the current car's rent, then saves.
        this.GetCurrentRentData().ProceedRent();
        JsonManager.Serialize(true);
    }

}
