/*
 * A persistent singleton that carries session state across scenes: the current car prefab, scene
 * names, the trace id, and the tutorial step stored in PlayerPrefs. Car changes load a prefab from
 * Resources, stamp its CarId, record the id in ProfileData, and can respawn the car and save
 * through JsonManager. Each frame, Update routes the Escape key by active scene or race mode,
 * toggles the FPS counter on a five-finger touch, and raises onChangeOrientation when the screen
 * orientation differs from the previous frame. Money checks and spending are delegated to
 * ProfileData, with an optional not-enough-money popup.
 */
using System;
using Core;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(JsonManager))]
public class GameManager : Singleton<GameManager>, Core.Interface.IPurchaseble
{
    public GameManager(Car currentCar, GameObject currentSpawnCarPrefab, string currentSceneName, string loadingRaceName)
    {
        CurrentCar = currentCar;
        CurrentSpawnCarPrefab = currentSpawnCarPrefab;
        CurrentSceneName = currentSceneName;
        LoadingRaceName = loadingRaceName;
    }

    public GameObject FPSCounter;
    private int currentTraceId = 0;
    public bool DebugQuest;
    public bool DebugPurchase;
    public int curQuest;

    public static event Action onChangeOrientation;

    public Car CurrentCar
    {
        get;
        set;
    }

    public GameObject CurrentSpawnCarPrefab
    {
        get;
        set;
    }

    /// <summary>
    /// The setter stores the flag in PlayerPrefs as the string "true" or "false".
    /// </summary>
    public bool IsActiveTutorial { get { return false; } set { PlayerPrefs.SetString("ActiveTutorial", value ? "true" : "false"); } }

    public int CurrentTutorial
    {
        get
        {
            // On first access the key is created with 0, so the step is persisted even before any
            // setter call.
            if (!PlayerPrefs.HasKey("CurrentTutorial"))
            {
                PlayerPrefs.SetInt("CurrentTutorial", 0);
                return PlayerPrefs.GetInt("CurrentTutorial");
            }
            else
                return PlayerPrefs.GetInt("CurrentTutorial");
        }
        set
        {
            Debug.Log("Increment");
            PlayerPrefs.SetInt("CurrentTutorial", value);
        }
    }


    public string CurrentSceneName { get; set; }
    public string LoadingRaceName { get; set; }

    public int CurrentTraceId
    {
        get { return currentTraceId; }
        set { currentTraceId = value; }
    }
    public void SecretTrigger()
    {
        // Toggles FPSCounter's active state, so FPSCounter must be assigned or the call throws.
        if (Input.touches.Length > 4)
        {
            FPSCounter.SetActive(!FPSCounter.activeSelf);
        }
    }

    public static ScreenOrientation DebugScreenOrientation = ScreenOrientation.LandscapeLeft;


    private TypePlay _currentType = TypePlay.MENU;

    private ScreenOrientation prevOrientation;
    private int prevTouchCount;

    public TypePlay GetTypePlay() { return _currentType; }
    public void SetTypePlay(TypePlay type)
    {
        _currentType = type;
    }



    public Spawn _spawnObject()
    {
        // Searches the scene on every call and returns null when no Spawn exists, so SwitchCar
        // would then fail on SpawnCurrentCar.
        return FindObjectOfType(typeof(Spawn)) as Spawn;
    }
    /// <summary>
    /// инициализация звука
    /// </summary>
    public void InitSound()
    {
        if (!PlayerPrefs.HasKey("VolumeLevel"))
        {
            PlayerPrefs.SetFloat("VolumeLevel", 1.0f);
        }
        AudioListener.volume = PlayerPrefs.GetFloat("VolumeLevel");
    }


    public void SetInitCar(int carId)
    {
            // Looks up the car's NameId by id and loads the prefab synchronously. CarId is written
            // onto the loaded prefab asset itself, so every instance spawned from it carries that
            // id.
            CurrentSpawnCarPrefab = LoadedCar(GameData.Instance.GameDataBase.GetCarById(carId).NameId, carId);
            ProfileData.Instance.PlayerData.SetCurrentCarID(carId);
    }

    public IEnumerator SetInitCarAsync(int carId)
    {
        // This is the asynchronous form of SetInitCar. The coroutine resumes after the
        // ResourceRequest completes, and the prefab must exist at that path because a null asset
        // throws at the GetComponent call.
        ResourceRequest task = Resources.LoadAsync<GameObject>("Cars/TrafficCars/" + GameData.Instance.GameDataBase.GetCarById(carId).NameId);
        yield return task;

        GameObject car = task.asset as GameObject;
        car.GetComponent<Car>().CarId = carId;
        CurrentSpawnCarPrefab = car;
        ProfileData.Instance.PlayerData.SetCurrentCarID(carId);
    }

    public GameObject LoadedCar(string NameID, int carId)
    {
        GameObject gameobj = Resources.Load<GameObject>("Cars/TrafficCars/" + NameID);
        gameobj.GetComponent<Car>().CarId = carId;
        return gameobj;
    }
    public GameObject LoadedOther(string path)
    {
        return Resources.Load<GameObject>(path);
    }

    public void InitializeTutorial()
    {     
        // Steps are snapped into fixed ranges before the quest override. Saved 3 or 4 becomes 2, 6
        // through 9 becomes 10, and anything above 10 becomes 13 and also marks the tutorial
        // complete. For example, 7 becomes 10 and then fails the "> 10" test, so it stays at 10.
        // The values 2, 5 and 10 pass through unchanged.
        if(CurrentTutorial>2 && CurrentTutorial<5)
        {
            CurrentTutorial = 2;
        }
        if (CurrentTutorial > 5 && CurrentTutorial < 10)
        {
            CurrentTutorial = 10;
        }
        if(CurrentTutorial > 10)
        {
            GameManager.Instance.CurrentTutorial = 13;
            ProfileData.Instance.PlayerData.IsTutorialComplete = 2;
            IsActiveTutorial = false;
        }
        // A non-zero curQuest replaces whatever step the range checks produced.
        if (curQuest == 0) return;
        GameManager.Instance.CurrentTutorial = curQuest;

    }



    /// <summary>
    /// Initialization
    /// </summary>

    protected override void Awake()
    {
        // DontDestroyOnLoad keeps this manager alive across scene loads. Seeding prevOrientation
        // here stops the first Update from raising a spurious orientation event.
        DontDestroyOnLoad(this);
        setControlSettings();
        prevOrientation = Screen.orientation;

    }

    void Start()
    {

       

    }
    private void setControlSettings()
    {
    }

    private void setSmokeSettings()
    {
    }

    public void SwitchCar(int currentCarId, int newCarId)
    {
        // Choosing the already-current car does nothing, so it neither respawns nor saves.
        if(currentCarId == newCarId)
        {
            return;
        }
        // SetInitCar must run first because SpawnCurrentCar reads the newly assigned
        // CurrentSpawnCarPrefab. The serialize call that follows then persists the new current car
        // id.
        SetInitCar(newCarId);
        _spawnObject().SpawnCurrentCar(CurrentSpawnCarPrefab);
        JsonManager.Serialize(true);
    }

    private void OnEnable()
    {
        // On first run the volume defaults to 1.0 and is saved, and afterwards the stored level is
        // applied whenever the object is enabled.
        InitSound();
    }
    public void Purchase(int price, MoneyType typeMoney, MoneySource source = MoneySource.Unknown)
    {
        // Spends without checking the balance here, so callers use CheckMoney beforehand.
        ProfileData.Instance.PlayerData.SpendMoney(price, typeMoney, source);
    }

    public bool CheckMoney(int price, MoneyType typeMoney, bool showPopup = false)
    {
        var isEnough = ProfileData.Instance.PlayerData.CheckMoney(price, typeMoney);
        // The popup is shown only when funds are short and the caller asked for it, and the result
        // is returned either way.
        if (!isEnough && showPopup)
        {
            NotEnoughMoneyUI.Show(typeMoney);
        }

        return isEnough;
    }
    public bool CheckMoney(Price price, bool showPopup = false)
    {
        var isEnough = ProfileData.Instance.PlayerData.CheckMoney(price);
        if (!isEnough && showPopup)
        {
            NotEnoughMoneyUI.Show(price.MoneyType);
        }

        return isEnough;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (Instance.IsActiveTutorial && CurrentTutorial <= 12) return;

            var scene = SceneManager.GetActiveScene().name;
            var needReturn = false;
            switch (scene)
            {
                case "showroom_test":
                    // In the garage scene a registered CustomBack button takes precedence.
                    // Otherwise the main garage state quits the app, and other states go back
                    // through the campaign controller or the Back button.
                    if (UIPanelController.Instance.CustomBack != null)
                    {
                        UIPanelController.Instance.CustomBack.onClick.Invoke();
                    }
                    else
                    {
                        switch (UIPanelController.Instance.garageState)
                        {
                            case GarageState.MAIN:
                                Application.Quit();
                                break;
                            case GarageState.DONT_MAIN:

                                if (CampainManager.Instance.IsACampain)
                                {
                                    UICampainController uiCampainController = FindObjectOfType(typeof(UICampainController)) as UICampainController;
                                    uiCampainController.onClick_BackButton();
                                }
                                else
                                {
                                    UIPanelController.Instance.Back.onClick.Invoke();
                                }
                                break;
                        }
                    }

                    needReturn = true;
                    break;
                case "Initialization":
                case "Loading":
                    Application.Quit();
                    needReturn = true;
                    break;
            }

            // Any scene not matched above is treated as a race. Paused goes to the menu, unpaused
            // opens the pause, the finish animation is skipped if a CompainFinish exists, and the
            // finished state returns to the garage.
            if (!needReturn)
            {
                switch (TraceManager.Instance.InTraceMode)
                {
                    case InTraceMode.PAUSE:
                        TraceManager.Instance.InPauseToMenu();
                        break;
                    case InTraceMode.DONT_PAUSE:
                        TraceManager.Instance.EnablePause();
                        break;
                    case InTraceMode.FINISH_ANIM:
                        if (FindObjectOfType(typeof(CompainFinish)) as CompainFinish)
                        {
                            CompainFinish compainFinish = FindObjectOfType(typeof(CompainFinish)) as CompainFinish;
                            compainFinish.Skip();
                        }
                        break;
                    case InTraceMode.FINISH_OVER:
                        TraceManager.Instance.GoToGarage();
                        break;
                }
            }
        }
        // SecretTrigger needs more than four touches, so it fires only when a fifth finger lands.
        if (Input.touchCount == 5 && prevTouchCount != 5)
            SecretTrigger();
        prevTouchCount = Input.touchCount;
        // Compares against the previous frame's orientation, so the event fires once per change
        // rather than every frame.
        if (prevOrientation != Screen.orientation)
        {
            if (onChangeOrientation != null)
                onChangeOrientation();
        }
        prevOrientation = Screen.orientation;
    }
}
