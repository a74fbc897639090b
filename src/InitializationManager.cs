/*
 * Runs startup as a state machine in the Start coroutine: it waits for Firebase, checks the
 * published version, loads and migrates the profile, sets up the tutorial, requests contract data
 * and then loads the first game scene. The state is held in the static currentState, which the
 * loop polls every frame and which the callbacks onLoadVersion and onLoadProfileData advance from
 * outside while the loop idles. A second coroutine eases the displayed percentage toward
 * targetPersantage, which each stage raises to a random value in its range. FAILED ends the loop
 * and shows the update view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InitializationManager : MonoBehaviour
{
    /// <summary>
    /// WAIT has no work of its own and parks the loop until the profile callback moves it on; READY
    /// and FAILED both end the loop.
    /// </summary>
    public enum InitializationState
    {
        FIREBASE,
        APPLICATION_VERSION,
        PROFILEDATA,
        INITIALIZETUTORIAL,
        CONTRACTDATA,
        WAIT,
        READY,
        FAILED
    }

    /// <summary>
    /// Static so that callbacks can change it; as an enum field it starts at FIREBASE, the zero
    /// value.
    /// </summary>
    public static InitializationState currentState;

    [SerializeField] private GameObject updateIsRequiredView;
    /// <summary>
    /// Switched off when an update is required, while updateIsRequiredView is switched on.
    /// </summary>
    [SerializeField] private GameObject[] objectsForDisabling;
    [SerializeField] private Text loadingPercentage;

    /// <summary>
    /// The displayed value, eased toward targetPersantage by the persantage coroutine.
    /// </summary>
    private float currentPersantage = 0f;
    private int targetPersantage = 0;

    private void setPercentage(float p)
    {
        // The cast truncates, so 29.9 shows as 29%.
        loadingPercentage.text = string.Format("{0}%", (int)p);
    }

    private void Awake()
    {
        // Started in Awake so the counter animates before Start runs; the loop runs for the
        // object's lifetime.
        StartCoroutine(persantage());
    }

    IEnumerator persantage()
    {
        while (true)
        {
            // The value only rises; a target below the current value just stops it.
            if (currentPersantage < targetPersantage)
            {
                float gap = targetPersantage - currentPersantage;
                // The step is a fifteenth of the remaining gap, kept between 0.5 and 1.5 per frame
                // and never past the target. Example: going from 0 toward 30 gives gap 30 and step
                // 2, clamped to 1.5; going from 2.8 toward 3 gives step 0.013, raised to 0.5 and
                // then capped at 3.
                currentPersantage = Mathf.Clamp(
                    currentPersantage + Mathf.Clamp(gap / 15f, 0.5f, 1.5f),
                    0, targetPersantage);
                setPercentage(currentPersantage);
            }
            yield return null;
        }
    }

    IEnumerator Start()
    {
        setPercentage(0f);

        // Both checks only write to the log; their results do not change the sequence.
        Debug.Log("Initialization: Play services status=" + isPlayServicesAvailable());
        Debug.Log("Initialization: Play games status=" + isPlayGamesInstalled());

        yield return null;

        targetPersantage = UnityEngine.Random.Range(1, 5);

        yield return null;

        // Each pass handles one state and ends with a frame yield, so every transition takes at
        // least one frame.
        while (true)
        {
            Debug.Log("Initialization state: " + currentState);

            if (currentState == InitializationState.FIREBASE)
            {
                GPSConnect.Connect();

                targetPersantage = UnityEngine.Random.Range(10, 30);
                Debug.Log("InitializationState: FIREBASE");
                // Holds this state, with no time limit, until the Firebase controller reports that
                // it is initialized.
                while (!FirebaseController.Initialized)
                {
                    yield return null;
                }

                currentState = InitializationState.APPLICATION_VERSION;
            }
            else if (currentState == InitializationState.APPLICATION_VERSION)
            {
                Debug.Log("InitializationState: " + Application.version);
                FirebaseController.GetCurrentVersion(onLoadVersion);

                float waitTime = 0;
                // Waits for onLoadVersion to move the state; after 5 seconds without an answer the
                // check is skipped and profile loading starts anyway.
                while(currentState == InitializationState.APPLICATION_VERSION)
                {
                    yield return null;
                    waitTime += Time.deltaTime;
                    if(waitTime >= 5f){
                        Debug.Log("Skip version check");
                        currentState = InitializationState.PROFILEDATA;
                        break;
                    }
                }

                targetPersantage = UnityEngine.Random.Range(35, 55);
            }
            else if (currentState == InitializationState.PROFILEDATA)
            {
                // Set to WAIT first so the following passes idle until onLoadProfileData sets
                // INITIALIZETUTORIAL.
                currentState = InitializationState.WAIT;

                try
                {
                    NetworkTime.GetCurrent(true);
                }
                catch(Exception e){
                    // A network time failure is logged and loading continues.
                    Debug.LogError("NetworkTime error: " + e.Message);
                }

                PlayerPrefs.SetString("DontFirstStart", "x");

                // Creates any missing key with 0 so that the three reads below find stored values.
                CheckIntPrefs("AutoGas", "controllSettings", "LeftHand");

                InputManager.InputType = (InputType)PlayerPrefs.GetInt("controllSettings");
                InputManager.IsAutoGas = PlayerPrefs.GetInt("AutoGas") == 1;
		        InputManager.IsLeftHand = PlayerPrefs.GetInt("LeftHand") == 1;

                // Asynchronous; the loaded profile goes to onLoadProfileData, which also handles a
                // null profile.
                JsonManager.Deserialize(onLoadProfileData);

                targetPersantage = UnityEngine.Random.Range(80, 90);
				// Tournament data is requested alongside and is not waited for here.
				FirebaseController.GetTournamentData(TournamentManager.Instance.GetTournamentData);
            }
            else if (currentState == InitializationState.INITIALIZETUTORIAL)
            {
                Singleton<GameManager>.Instance.InitializeTutorial();

                if(ProfileData.Instance.PlayerData.IsTutorialComplete == 1){
                    GameObject g = Resources.Load<GameObject>("Tutorial/CanvasTutorial");
                    g = Instantiate(g);
                    g.transform.SetParent(Singleton<GameManager>.Instance.transform);
                    g.SetActive(false);
                }

                currentState = InitializationState.CONTRACTDATA;
            }
            else if (currentState == InitializationState.CONTRACTDATA)
            {
                // The contract request is not waited for; only a single frame passes before READY.
                FirebaseController.GetContractsData(ContractManager.Instance.GlobalData);
                yield return null;
                currentState = InitializationState.READY;
            }
            else if (currentState == InitializationState.WAIT)
            {
                yield return null;
            }
            else if (currentState == InitializationState.READY)
            {
                GPSConnect.UpdatePlayerName();
                yield return null;
                // Frees unused assets and managed memory one frame at a time before the scene
                // load, after which the percentage target jumps to 100.
                Resources.UnloadUnusedAssets();
                yield return null;
                GC.Collect();
                yield return null;
                targetPersantage = 100;
                Loader.Instance.AsyncLoadFirstGameScene();  //LOAD SCENE
                // Leaving the loop ends Start, while the percentage coroutine keeps easing toward
                // 100 during the scene load.
                break;
            }
            else if (currentState == InitializationState.FAILED)
            {
                // Stops the sequence; the update view that onLoadVersion switched on stays on
                // screen.
                break;
            }

            yield return null;
        }

    }

    private bool isPlayServicesAvailable()
    {
        AndroidJavaClass googleApiAvailabilityClass = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
        AndroidJavaObject googleApiAvailabilityInstance = googleApiAvailabilityClass.CallStatic<AndroidJavaObject>("getInstance");
        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activityObject = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
        // In Google Play services a result code of 0 is ConnectionResult.SUCCESS; any other code
        // counts as unavailable.
        int resultCode = googleApiAvailabilityInstance.Call<int>("isGooglePlayServicesAvailable", activityObject);
        Debug.Log("IsPlayServicesAvailable: " + resultCode);
        bool result = resultCode == 0;
        return result;
    }

    private bool isPlayGamesInstalled()
    {
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject intent = null;

        try
        {
            // getLaunchIntentForPackage returns null for a package that is not installed; a thrown
            // exception also leaves intent null, so both cases count as not installed.
            intent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", "com.google.android.play.games");
        }
        catch (Exception)
        {
            // No need to print stack trace as we are checking for null already.
        }

        bool result = !(intent == null);
        Debug.Log("Is Play Games installed: " + result);
        return result;
    }

    /// <summary>
    /// Reconciles the loaded profile with the local one, then repairs and migrates the result in
    /// place, saves it, marks profiles initialized and hands over to the tutorial state. Every step
    /// works on ProfileData.Instance.PlayerData, so the newer profile has to be chosen before any
    /// repair.
    /// </summary>
    private void onLoadProfileData(DataBase.PlayerData profileDataFromDB)
    {
        Debug.Log("onLoadProfileData " + (profileDataFromDB == null));
        Debug.Log(ProfileData.Instance.PlayerData.version);

        if(profileDataFromDB != null)
        {
            // A stored current car of 0 is treated as car 1.
            if(profileDataFromDB.IdCurrentCar == 0)
            {
                profileDataFromDB.IdCurrentCar = 1;
            }
        }

        // The higher version wins. Example: with local 7 and loaded 9, the local profile is
        // replaced by the loaded data; with loaded 5, or no loaded data, the local profile is
        // uploaded instead; equal versions do neither.
        if (profileDataFromDB != null && ProfileData.Instance.PlayerData.version < profileDataFromDB.version)
        {
            ProfileData.Instance.PlayerData = profileDataFromDB;
        }
        Debug.Log(ProfileData.Instance.PlayerData.version);
        if (profileDataFromDB == null || profileDataFromDB.version < ProfileData.Instance.PlayerData.version)
        {
            FirebaseController.SaveProfileData(ProfileData.Instance.PlayerData);
        }
        Debug.Log(ProfileData.Instance.PlayerData.version);
        // A version of 0 after reconciliation starts from the default profile with the tutorial
        // active.
        if (ProfileData.Instance.PlayerData.version == 0)
        {
            defaultStart();
        }
        else
        {
            Debug.Log("Dont def start");
            // A current car the player does not own resets the tutorial index to 0 and selects car
            // 1.
            if (!ProfileData.Instance.PlayerData.IsCarPurchased(ProfileData.Instance.PlayerData.IdCurrentCar))
            {
                Debug.Log("Dont purchased car");
                Singleton<GameManager>.Instance.CurrentTutorial = 0;
                ProfileData.Instance.PlayerData.IdCurrentCar = 1;
            }
        }

        if (ProfileData.Instance.PlayerData.UnlockedCars == null)
        {
            ProfileData.Instance.PlayerData.UnlockedCars = new Dictionary<string, bool>();
        }

        // A profile without a track list gets the default track a new profile starts with.
        if (ProfileData.Instance.PlayerData.purchasedTraces == null)
        {
            ProfileData.Instance.PlayerData.purchasedTraces = new List<int> { GameData.Instance.GameDataBase.DefaultTraceId };
        }

        // For each catalogue car in store order, a missing CarsFixed record is created with
        // RentType.NONE, and then a missing UnlockedCars entry is created: unlocked for car 1, for
        // a car with a store product ID or for an enabled rent. Cars priced in Detail money are
        // set unlocked, which overwrites a stored false.
        foreach (int id in GameData.Instance.GameDataBase.AutostoreOrder)
        {
            Automobile car = GameData.Instance.GameDataBase.GetCarById(id);
            string key = DataBase.PlayerData.GetCarKey(car.Id);

            if (!ProfileData.Instance.PlayerData.CarsFixed.ContainsKey(key))
            {
                ProfileData.Instance.PlayerData.CarsFixed.Add(key, new CarData(car.Id, RentType.NONE, 0));
            }

            CarData cd = ProfileData.Instance.PlayerData.GetCarById(car.Id);
            if (cd != null)
            {
                if (!ProfileData.Instance.PlayerData.UnlockedCars.ContainsKey(car.NameId))
                {
                    ProfileData.Instance.PlayerData.UnlockedCars.Add(car.NameId,
                        (car.Id == 1 || car.GetStoreProductID() != null || ProfileData.Instance.GetRentData(id).IsEnabled) ? true : false);
                }

                if (car.MoneyType == MoneyType.Detail)
                {
                    if (ProfileData.Instance.PlayerData.UnlockedCars.ContainsKey(car.NameId))
                        ProfileData.Instance.PlayerData.UnlockedCars[car.NameId] = true;
                    else
                        ProfileData.Instance.PlayerData.UnlockedCars.Add(car.NameId, true);
                }
            }

        }


        // The break is required because removing from the dictionary inside its own foreach would
        // make the enumerator throw on its next step.
        foreach (KeyValuePair<string, bool> unlockedCarItem in ProfileData.Instance.PlayerData.UnlockedCars)
        {
            if (unlockedCarItem.Key == "BMW_E30")
            {
                ProfileData.Instance.PlayerData.UnlockedCars.Remove(unlockedCarItem.Key);
                break;
            }
        }
        // Car 34 is set unlocked on every load, whatever was stored.
        Automobile new_car = GameData.Instance.GameDataBase.GetCarById(34);
        if (!ProfileData.Instance.PlayerData.UnlockedCars.ContainsKey(new_car.NameId))
        {
            ProfileData.Instance.PlayerData.UnlockedCars.Add(new_car.NameId, true);
        }
        else
            ProfileData.Instance.PlayerData.UnlockedCars[new_car.NameId] = true;


        // Moves a top-level IsSeasonQuestComplete into QuestData and then clears the old field, so
        // the move happens only once.
        if (ProfileData.Instance.PlayerData.IsSeasonQuestComplete != null)
        {
            if (ProfileData.Instance.PlayerData.QuestData == null)
            {
                ProfileData.Instance.PlayerData.QuestData = new TournamentQuestData();
            }
            ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete = ProfileData.Instance.PlayerData.IsSeasonQuestComplete;
            ProfileData.Instance.PlayerData.IsSeasonQuestComplete = null;
        }
        // Rebuilds colour and disk ownership arrays that are missing or no longer match the car's
        // catalogue length, marking only index 0 as owned; a rebuild drops any earlier ownership
        // flags. This runs after the store-order loop, so records created there are repaired as
        // well.
        foreach (KeyValuePair<string, CarData> cd in ProfileData.Instance.PlayerData.CarsFixed)
        {
            Automobile auto = GameData.Instance.GameDataBase.GetCarById(cd.Value.carId);

            if (cd.Value.IsColorPurchased == null || cd.Value.IsColorPurchased.Length != auto.Colors.Length)
            {
                cd.Value.IsColorPurchased = new bool[auto.Colors.Length];
                cd.Value.IsColorPurchased[0] = true;
            }

            if (cd.Value.IsDiskPurchased == null || cd.Value.IsDiskPurchased.Length != auto.Disks.Length)
            {
                cd.Value.IsDiskPurchased = new bool[auto.Disks.Length];
                cd.Value.IsDiskPurchased[0] = true;
            }

            if (cd.Value.DiskAndColorIndex == null || cd.Value.DiskAndColorIndex.Length != 2)
            {
                cd.Value.DiskAndColorIndex = new int[2];
            }

            // Renames the BMW_E30 id stored in the car_1 record, in line with the removal of that
            // key from UnlockedCars above.
            if (cd.Key == "car_1" && cd.Value.Id == "BMW_E30")
            {
                cd.Value.Id = "Nissan_370Z";
            }
        }

        // A profile without career progress gets one chapter for each campaign chapter, and each
        // quest in it gets three reward flags.
        if (ProfileData.Instance.PlayerData.CarrerProgress == null)
        {
            ProfileData.Instance.PlayerData.CarrerProgress = new CampainProgress();
            ProfileData.Instance.PlayerData.CarrerProgress.Chapters = new ProfileChapterData[GameData.Instance.GameDataBase.ChaptersCampain.Length];
            for (int i = 0; i < GameData.Instance.GameDataBase.ChaptersCampain.Length; i++)
            {
                ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i] = new ProfileChapterData();
                ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].QuestData = new ProfileQuestData[GameData.Instance.GameDataBase.ChaptersCampain[i].QuestCampain.Length];
                for (int j = 0; j < ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].QuestData.Length; j++)
                {
                    ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].QuestData[j] = new ProfileQuestData();
                    ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].QuestData[j].ApplyRewarded = new bool[3];
                }
            }
        }


        // Grows the chapter array when the campaign has more chapters: old entries keep their
        // indexes and new tail entries are built as above. Example: with 3 stored and 5 in the
        // campaign, entries 0–2 are copied and 3–4 are built. The quest arrays of kept chapters
        // are not resized.
        if (ProfileData.Instance.PlayerData.CarrerProgress.Chapters.Length < GameData.Instance.GameDataBase.ChaptersCampain.Length)
        {
            ProfileChapterData[] chapters = ProfileData.Instance.PlayerData.CarrerProgress.Chapters;
            ProfileData.Instance.PlayerData.CarrerProgress.Chapters = new ProfileChapterData[GameData.Instance.GameDataBase.ChaptersCampain.Length];
            for (int i = 0; i < chapters.Length; i++)
            {
                ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i] = new ProfileChapterData();
                ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i] = chapters[i];
            }

            for (int i = chapters.Length; i < GameData.Instance.GameDataBase.ChaptersCampain.Length; i++)
            {
                ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i] = new ProfileChapterData();
                ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].QuestData = new ProfileQuestData[GameData.Instance.GameDataBase.ChaptersCampain[i].QuestCampain.Length];
                for (int j = 0; j < ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].QuestData.Length; j++)
                {
                    ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].QuestData[j] = new ProfileQuestData();
                    ProfileData.Instance.PlayerData.CarrerProgress.Chapters[i].QuestData[j].ApplyRewarded = new bool[3];
                }
            }
        }

        foreach (KeyValuePair<string, CarData> cd in ProfileData.Instance.PlayerData.CarsFixed)
        {
            // Refunds car 2 in silver: its full price or its 10-track rent price, plus the price
            // of every motor, turbo and wheels level bought. Example: a rent of 100 with motor
            // levels at 50 and 60 gives 210. The record is removed below, and one re-created by
            // the store-order loop would have RentType.NONE, which this check skips.
            if (cd.Value.carId == 2 && cd.Value.RentType != RentType.NONE)
            {
                Automobile car = GameData.Instance.GameDataBase.GetCarById(2);
                int s = 0;
                switch (cd.Value.RentType)
                {
                    case RentType.FULL: s = car.PriceCount; break;
                    case RentType.RENT: s = car.For10Tracks.PriceCount; break;
                }

                for (int i = 0; i < cd.Value.IndexLevelMotor; i++)
                    s += car.Motor[i].PriceCount;
                for (int i = 0; i < cd.Value.IndexLevelTurbo; i++)
                    s += car.Turbo[i].PriceCount;
                for (int i = 0; i < cd.Value.IndexLevelWheels; i++)
                    s += car.Wheels[i].PriceCount;
                ProfileData.Instance.PlayerData.PlayerSilver += s;
                break;
            }
        }

        if (ProfileData.Instance.PlayerData.QuestData == null)
        {
            ProfileData.Instance.PlayerData.QuestData = new TournamentQuestData();
        }

        // One-time migration guarded by FarmMigration: players at level 3 or higher get
        // ContractFuel set to 500, and the flag keeps this from repeating.
        if (ProfileData.Instance.PlayerData.FarmMigration != 1)
        {
            ProfileData.Instance.PlayerData.FarmMigration = 1;

            if (ProfileData.Instance.PlayerData.PlayerLevel >= 3)
            {
                ProfileData.Instance.PlayerData.ContractFuel = 500;
            }
        }

        // Drops car 2's record, and a selection of car 2 falls back to car 1.
        ProfileData.Instance.PlayerData.CarsFixed.Remove(DataBase.PlayerData.GetCarKey(2));

        if (ProfileData.Instance.PlayerData.IdCurrentCar == 2)
        {
            ProfileData.Instance.PlayerData.IdCurrentCar = 1;
        }

        // Saves the migrated profile before marking it initialized and moving the loop on.
        JsonManager.Serialize(true);

        ProfileData.Initialized = true;

        Debug.Log("InitializationManager: STATE IS READY");
        currentState = InitializationState.INITIALIZETUTORIAL;
    }

    /// <summary>
    /// New-profile path: turns the tutorial on, resets the profile to defaults and saves it; the
    /// caller then continues its repairs on this data.
    /// </summary>
    private void defaultStart()
    {
        Singleton<GameManager>.Instance.IsActiveTutorial = true;
        ProfileData.Instance.DefaultStart();
        JsonManager.Serialize(true);

    }

    private void onLoadVersion(string version)
    {
        Debug.Log(string.Format("Application version = {0}, Current version = {1}", Application.version, version));
        // System.Version compares component by component, so 1.10 counts as newer than 1.9, unlike
        // a string comparison.
        Version current = new Version(Application.version);
        Version remove = new Version(version);

        // An installed version older than the published one sets FAILED, shows the update view and
        // hides the listed objects, even when the 5-second skip has already moved on.
        if (current < remove)
        {
            currentState = InitializationState.FAILED;
            updateIsRequiredView.SetActive(true);
            foreach (GameObject g in objectsForDisabling)
            {
                g.SetActive(false);
            }
        }
        else if (currentState == InitializationState.APPLICATION_VERSION)
        {
            // An answer after the 5-second wait has moved the state on leaves it there.
            currentState = InitializationState.PROFILEDATA;
        }
    }

    /// <summary>
    /// Writes 0 only for keys that do not exist yet; stored values are kept.
    /// </summary>
    public static void CheckIntPrefs(params string[] name)
    {
        foreach(string s in name){
            if(!PlayerPrefs.HasKey(s)){
                PlayerPrefs.SetInt(s, 0);
            }
        }
    }

    public void onClick_openGooglePlay()
    {
        // Application.OpenURL hands the store page address to the platform to open.
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.zalrarel.gtrtrafficrivals");
    }
}
