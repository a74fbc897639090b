/*
 * Moves the game between scenes by way of a Loading scene. LoadScene, LoadGameScene, LoadGarage
 * and the tournament helpers store the target name in GameManager.Instance.CurrentSceneName and
 * switch to the Loading scene. The Loader in that scene then starts AsyncLoad from Start;
 * AsyncLoad shows the garage, race or tournament screen and loads the stored scene in the
 * background. Each time the Loading scene wakes, the Loader also moves to the next background, and
 * in tutorial mode it starts a delayed dialogue in the garage or track scene.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using QuestSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public class Loader : MonoBehaviour
{
    /// <summary>
    /// Overwritten in every Awake, so it points to the Loader that woke most recently.
    /// </summary>
    public static Loader Instance;
    public const string INITIALIZATION = "Initialization";
    public const string LOADING_SCENE = "Loading";

    public const string GARAGE_SCENE = "showroom_test";
    /// <summary>
    /// Every race load in this class targets this one scene; the track itself is chosen through
    /// CurrentTraceId.
    /// </summary>
    public const string TRACK1_SCENE = "TrafficTest";

    [SerializeField] private GameObject garageLoadingScreen;
    [SerializeField] private GameObject raceLoadingScreen;
    [SerializeField] private TournamentLoadingScreen tournamentScreen;
    [SerializeField] private Text gameModeField;
    [SerializeField] private Text gameModeDescField;
    [SerializeField] private Text trackName;
    [SerializeField] private Text trackDir;
    [SerializeField] private Image[] dynamicBackgrounds;
    [SerializeField] private Sprite[] loadingScreens;
    [SerializeField] private Sprite multiplayerLoadingScreen;
    /// <summary>
    /// Static, so it keeps its value across scene loads. Each visit to the Loading scene moves it
    /// forward by one and wraps at the end: with 3 sprites, visits show index 1, 2, 0, 1, and so
    /// on.
    /// </summary>
    static private int currentBackgroundIndex = 0;

    void Awake()
    {
        Instance = this;
        
        if (SceneManager.GetActiveScene().name == LOADING_SCENE && loadingScreens != null)
        {
            currentBackgroundIndex++;
            if (currentBackgroundIndex >= loadingScreens.Length)
            {
                currentBackgroundIndex = 0;
            }

            // Every dynamic background gets the same sprite.
            foreach (var bg in dynamicBackgrounds)
            {
                bg.sprite = loadingScreens[currentBackgroundIndex];
                Debug.Log(bg.sprite.name);
                // Only the sprite named "Mustang_2" is mirrored, by setting the x scale to -1.
                // Every other sprite gets a normal scale, which undoes any earlier mirroring.
                if (bg.sprite.name == "Mustang_2")
                {
                    bg.transform.localScale = new Vector3(-1, 1, 1);
                }
                else
                {
                    bg.transform.localScale = new Vector3(1, 1, 1);
                }
            }
        }
    }

    // Use this for initialization
    void Start()
    {

        // Unused assets are released and the garbage collector runs on every scene start that has
        // a Loader.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        if (SceneManager.GetActiveScene().name == LOADING_SCENE)
        {
            if (GameManager.Instance.IsActiveTutorial)
            {
                // During loading in tutorial mode, the quest brief panel is hidden.
                QuestManager.Instance.QuestBriefPanel.Panel.SetActive(false);
            }

            StartCoroutine(AsyncLoad());
        }
        
        // In tutorial mode the dialogue always starts in the garage scene, but starts in the track
        // scene only while the trace tutorial is on.
        if (GameManager.Instance.IsActiveTutorial)
        {
            switch (SceneManager.GetActiveScene().name)
            {
                case TRACK1_SCENE:
                    if (QuestManager.Instance.IsTraceTutorial)
                    {
                        StartCoroutine(StartDialogue());
                    }
                    break;
                case GARAGE_SCENE:
                    StartCoroutine(StartDialogue());
                    break;
            }
        }
    }

    private IEnumerator StartDialogue()
    {
        yield return new WaitForSeconds(1.0f);
        // Checked again after the one-second wait, because the tutorial may have ended in the
        // meantime.
        if (GameManager.Instance.IsActiveTutorial)
        {
            QuestManager.Instance.ActivateDialogue();
        }
    }

    /// <summary>
    /// Starts the garage load straight from the current scene, without going through the Loading
    /// scene first.
    /// </summary>
    public void AsyncLoadFirstGameScene()
    {
        GameManager.Instance.CurrentSceneName = GARAGE_SCENE;
        StartCoroutine(AsyncLoad());
    }

    private IEnumerator AsyncLoad()
    {
        Debug.Log(GameManager.Instance.CurrentSceneName);
        switch (GameManager.Instance.CurrentSceneName)
        {
            case TRACK1_SCENE:
                garageLoadingScreen.SetActive(false);
                if (TournamentController.Instance.IsActiveTournament)
                {
                    // When a tournament is active, the tournament screen is reset to 0 and shown;
                    // otherwise the race screen is shown.
                    tournamentScreen.setLoadingProgress(0.0f);
                    tournamentScreen.show();
                }
                else
                {
                    raceLoadingScreen.SetActive(true);
                }

                break;
            case GARAGE_SCENE:
            // Any scene name other than the track ends up here.
            default:
                if (garageLoadingScreen != null)
                {
                    garageLoadingScreen.SetActive(true);
                }

                if (raceLoadingScreen != null)
                {
                    raceLoadingScreen.SetActive(false);
                }

                // When the trace tutorial is on, a garage load is turned into a track load. It
                // uses the first tutorial quest's car and trace 1, and SetType makes it a
                // 60-second Time race.
                if (GameData.Instance.GameDataBase.TutorialQuests != null && QuestManager.Instance != null &&
                    QuestManager.Instance.IsTraceTutorial)
                {
                    Debug.Log("GameManager.Instance.IsActiveTutorial" + GameManager.Instance.IsActiveTutorial);

                    GameManager.Instance.CurrentSceneName = TRACK1_SCENE;
                    GameManager.Instance.SetInitCar(GameData.Instance.GameDataBase.TutorialQuests[0].CarId);
                    GameManager.Instance.CurrentTraceId = 1;

                    SetType(GameType.Time, TrafficMode.OneDirection, TrackType.Noonday);
                }

                break;
        }

        // A short wait before the load starts, so the screen that was just activated can appear.
        yield return new WaitForSeconds(.25f);

        AsyncOperation scene = SceneManager.LoadSceneAsync(GameManager.Instance.CurrentSceneName);

        // With activation held back, Unity stops progress at 0.9. The loop passes progress in the
        // range 0 to 0.9 to the tournament screen each frame, then the screen is set to full.
        scene.allowSceneActivation = false;

        while (scene.progress < 0.9f)
        {
            if (tournamentScreen != null)
            {
                tournamentScreen.setLoadingProgress(scene.progress);
            }

            yield return null;
        }

        if (tournamentScreen != null)
        {
            tournamentScreen.setLoadingProgress(1.0f);
        }

        // Full progress stays on screen for one second before the new scene is switched in.
        yield return new WaitForSeconds(1f);

        scene.allowSceneActivation = true;
    }

    public void LoadScene(string sceneName)
    {
        // Stops any pending dialogue or load coroutine on this Loader before leaving the scene.
        StopAllCoroutines();
        GameManager.Instance.CurrentSceneName = sceneName;
        SceneManager.LoadScene(LOADING_SCENE);
    }
    public void LoadGameScene(string traceSceneName)
    {
        Debug.Log(traceSceneName);
        StopAllCoroutines();
        GameManager.Instance.CurrentSceneName = traceSceneName;
        // CurrentTraceId must be set before this call, as the tournament helpers and startLoading
        // do, because the trace name shown on the loading screen is read from it.
        var info = GameData.Instance.GameDataBase.GetTraceById(GameManager.Instance.CurrentTraceId);
        GameManager.Instance.LoadingRaceName = info.Name;
        SceneManager.LoadScene(LOADING_SCENE);
    }

    public void LoadGarage(GarageStartState startState)
    {
        // A static value that the garage reads after it has loaded.
        UIPanelController.StartState = startState;
        GameManager.Instance.SetTypePlay(TypePlay.MENU);
        LoadScene(GARAGE_SCENE);
    }

    public void LoadGarage()
    {
        LoadGarage(GarageStartState.Main);
    }

    public void RestartScene()
    {
        LoadScene(GameManager.Instance.CurrentSceneName);
    }

    /// <summary>
    /// Endless gets no time limit and 1 life, Time gets 60 seconds and 0 lives, and Checkpoint
    /// keeps the 0/0 from the constructor. Any other game type only sets the menu play type and
    /// never reaches RaceManager.
    /// </summary>
    public void SetType(GameType gameType, TrafficMode mode, TrackType track)
    {
        Debug.Log(track);
        RaceConfig raceConfig = new RaceConfig(gameType, mode, track, 0, 0);
        switch (gameType)
        {
            case GameType.Endless:
                raceConfig.timeLimit = 0;
                raceConfig.lives = 1;
                break;
            case GameType.Time:
                raceConfig.timeLimit = 60;
                raceConfig.lives = 0;
                break;
            case GameType.Checkpoint:
                break;
            default:
                SetMenuType();
                return;
        }

        RaceManager.SetGameMode(raceConfig);
    }

    public void SetMenuType()
    {
        GameManager.Instance.SetTypePlay(TypePlay.MENU);
    }

    public void loadTournamentTrack(GameRecord record)
    {
        // Sets the trace, sets the race mode from the record, then loads the track.
        GameManager.Instance.CurrentTraceId = record.trackId;

        string sceneName = TRACK1_SCENE;
        SetType(record.gameType, record.trafficMode, record.trackType);
        LoadGameScene(sceneName);
    }

    public void loadTournamentTrack(RaceRecord record)
    {
        // Does the same as the GameRecord overload, reading the same fields from a RaceRecord.
        GameManager.Instance.CurrentTraceId = record.trackId;

        string sceneName = TRACK1_SCENE;
        SetType(record.gameType, record.trafficMode, record.trackType);
        LoadGameScene(sceneName);
    }

    /// <summary>
    /// Does not touch the race config, so whatever mode was set before is kept.
    /// </summary>
    public void startLoading(int traceId)
    {
        GameManager.Instance.CurrentTraceId = traceId;
        string sceneName = TRACK1_SCENE;
        LoadGameScene(sceneName);
    }
}
