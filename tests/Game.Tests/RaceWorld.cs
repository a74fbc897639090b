using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The race scene ("TrafficTest") and its track scenes as the scene files hold them, built from the game's own
/// components, for the race jobs (18-28). API (stable; later versions only add):
///   StartRace(type, mode, track, scene)  starts the game to the garage, sets the config as Loader.SetType does
///       (Checkpoint and Cards take the first campaign quest's config of that type), loads "TrafficTest" and runs
///       until the countdown ends (RaceManager.ReadyToPlay).
///   StartRace(config, checkpoints, cards, scene, untilPlay)  the same with the test's own config; <c>scene</c>
///       runs once the scene's objects exist, before they wake (to wire more objects).
///   Race (returned; also RaceWorld.Current)  the scene's objects, Player and Car once spawned.
///   Build(scene)  a SceneManager.Builder for "TrafficTest" and the track scenes, else Scenes.Build.
///   EmptyRoad  a <c>scene</c> action: no traffic cars (events still run).
///   Drive(seconds), Send(receiver, other, message) (a trigger message as the physics engine sends it),
///   Shown(owner, field) (the Text under that serialized field's name), Child(parent, name) (a plain child object).
/// Bot bodies are triggers on layer "Bot" (17) tagged "Bot" (police: "Police", 18); plain and cortege bots carry an
/// overtake zone on layer 13; the player car is tagged "Player", with BodyPivot/Chassis/collider and its overtake
/// trigger BodyPivot/OvertakePlayer (layer 12). As in the project's collision matrix, 12 and 13 touch only each other,
/// and the truck's ramp (TruckTrigger, layer 14) touches only the player.
/// </summary>
public abstract class RaceWorld : World
{
    public const int OvertakeLayer = 13, PlayerOvertakeLayer = 12, RampLayer = 14;
    public static Race Current { get; set; }

    public sealed class Race
    {
        public CarController Player => CarController.Player;
        public Car Car => Player == null ? null : Player.GetComponent<Car>();
        public RaceManager Manager;
        public RoadManager Road;
        public RoadPiece[] Pieces = new RoadPiece[0];
        public TrafficManager Traffic;
        public BotController[] Bots;
        public CortegeBotController[] Cortege;
        public TruckBotController Truck;
        public PoliceBotController Police;
        public PoliceAI PoliceAI;
        public GameEventsManager Events;
        public FlasherController Flasher;
        public ScoreManager Score;
        public InGameUI UI;
        public InGameBonusesManager Bonuses;
        public InGameEventsUI EventsUI;
        public RaceGoalUI Goal;
        public OpponentCarArrow Arrow;
        public InputManager Input;
        public Steer Steer;
        public GameRecorder Recorder;
        public SaveMePopup SaveMe;
        public FinishUICreator Finish;
        public ExplosionAnimationsManager Explosions;
        public CameraController Camera;
        public TraceManager Trace;
        public GameObject Hud;
        internal Action<Race> Extra;
    }

    protected static Race StartRace(GameType type = GameType.Endless, TrafficMode mode = TrafficMode.OneDirection, TrackType track = TrackType.Noonday, Action<Race> scene = null)
    {
        var config = new RaceConfig(type, mode, track, type == GameType.Time ? 60 : 0, type == GameType.Endless ? 1 : 0);
        if (type != GameType.Checkpoint && type != GameType.Cards) return StartRace(config, scene: scene);
        StartGame();
        var quest = GameData.Instance.GameDataBase.ChaptersCampain.SelectMany(c => c.QuestCampain).First(q => q.Config.GameType == type);
        config = quest.Config;
        config.Mode = mode;
        config.Track = track;
        return StartRace(config, quest.CheckPointConfig, quest.CardConfig, scene);
    }

    protected static Race StartRace(RaceConfig config, CheckPointConfig checkpoints = default, CardConfig[] cards = null, Action<Race> scene = null, bool untilPlay = true)
    {
        UnityEngine.Random.InitState(11);
        if (GameManager.Instance == null) StartGame();
        RegisterPrefabs();
        // The music the Initialization scene gives the audio controller: the garage's, then the race's.
        var audio = UnityEngine.Object.FindObjectOfType<AudioController>();
        if (audio != null && audio.music.Length < 2) audio.music = new[] { new AudioClip { name = "garage" }, new AudioClip { name = "race" } };
        // The garage holds the tournament controller; the race reads its flag.
        if (TournamentController.Instance == null) new GameObject("TournamentController").AddComponent<TournamentController>();
        InputManager.IsLeft = InputManager.IsRight = InputManager.IsGo = InputManager.IsBreak = InputManager.IsSignal = false;
        InputManager._steeringInput = 0;
        RaceManager.SetGameMode(config);
        RaceManager.SetCheckPointData(checkpoints);
        RaceManager.SetCardConfig(cards ?? new CardConfig[0]);
        Current = new Race { Extra = scene };
        SceneManager.Builder = Build;
        SceneManager.LoadScene(Loader.TRACK1_SCENE);
        if (untilPlay) RunUntil(() => RaceManager.ReadyToPlay, 10f);
        return Current;
    }

    /// <summary>Starts the game with the campaign's checkpoint mission (chapter 1, mission 2) chosen, as the map chooses it.</summary>
    protected static QuestCampain CheckpointMission()
    {
        StartGame();
        CampainManager.Instance.IsACampain = true;
        CampainManager.Instance.CurrentQuest = 1;
        return GameData.Instance.GameDataBase.ChaptersCampain[0].QuestCampain[1];
    }

    protected static readonly Action<Race> EmptyRoad = race => { foreach (var bot in race.Bots) bot.gameObject.SetActive(false); };

    protected static void Drive(float seconds) => Engine.Frames(Mathf.RoundToInt(seconds * 60f));

    protected static void Send(Component receiver, Collider other, string message = "OnTriggerEnter") => Engine.Run(() =>
    {
        receiver.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        var body = receiver.GetComponentInParent<Rigidbody>();
        if (body != null && body.gameObject != receiver.gameObject) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
    });

    protected static Text Shown(Component owner, string field) => owner.transform.Find(field).GetComponent<Text>();

    static readonly string[] TrackScenes = { "Patterns", "Patterns_Evening", "Patterns_Night", "Patterns_Rain", "Patterns_AfterRain", "Desert_Road", "Desert_Road_Storm" };

    public static void Build(string scene)
    {
        if (scene == Loader.TRACK1_SCENE) BuildRace(Current ?? (Current = new Race()));
        else if (TrackScenes.Contains(scene)) BuildTrack(Current ?? (Current = new Race()));
        else Scenes.Build(scene);
    }

    // ---- the asset folder ----

    public static void RegisterPrefabs()
    {
        // The road's textures: one road material, swapped to the plain or lined road by the traffic mode.
        var textures = ScriptableObject.CreateInstance<RoadTexturesContainer>();
        textures.road01_empty = new Texture2D { name = "road01_empty" };
        textures.road01_black_empty = new Texture2D { name = "road01_black_empty" };
        textures.road01_withline = new Texture2D { name = "road01_withline" };
        textures.road01_black_withline = new Texture2D { name = "road01_black_withline" };
        var roadMaterial = new Material { name = "road01" };
        roadMaterial.SetTexture("_MainTex", textures.road01_black_empty);
        textures.road01_materials = new[] { roadMaterial };
        Resources.Register("RoadTexturesContainer", textures);

        foreach (var auto in GameData.Instance.GameDataBase.Automobile)
            Resources.Register("Cars/TrafficCars/" + auto.NameId, PlayerCarPrefab(auto.Id, auto.NameId));

        Asset("Modes/CheckPointMode/CheckPointManager").AddComponent<CheckpointMode>();
        Trigger(Asset("Modes/CheckPointMode/CheckPoint"), new Vector3(14, 4, 1)).gameObject.AddComponent<CheckPoint>();
        Asset("Modes/CardMode/CardManager").AddComponent<CardMode>();
        var zone = Asset("Modes/CardMode/Card");
        Trigger(zone, new Vector3(14, 4, 1));
        zone.AddComponent<DistanceInspector>();
        var card = Child(zone, "Card");
        card.AddComponent<MeshRenderer>();
        Trigger(card, Vector3.one);
        card.AddComponent<Card>();
    }

    /// <summary>A prefab: an object outside every scene (its scripts do not wake), registered under its path.</summary>
    static GameObject Asset(string path)
    {
        var go = new GameObject(path.Split('/').Last());
        Resources.Register(path, go);
        return go;
    }

    protected static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static BoxCollider Trigger(GameObject go, Vector3 size)
    {
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        return box;
    }

    /// <summary>Body pivot and four wheels, as CarController, BotController and Car find them.</summary>
    static void Body(GameObject car)
    {
        Child(car, "BodyPivot");
        var wheels = Child(car, "WheelsPivot");
        for (int i = 0; i < 4; i++) Child(wheels, "wheel" + i).transform.localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.3f, i < 2 ? 1.3f : -1.3f);
    }

    static GameObject PlayerCarPrefab(int carId, string nameId)
    {
        var car = Asset("Cars/TrafficCars/" + nameId);
        car.tag = "Player";
        car.layer = LayerMask.NameToLayer("Player");
        Body(car);
        var body = car.transform.Find("BodyPivot").gameObject;
        var chassis = Child(Child(body, "Chassis"), "collider");
        chassis.layer = car.layer;
        chassis.AddComponent<BoxCollider>().size = new Vector3(1.9f, 1.4f, 4.4f);
        var overtake = Child(body, "OvertakePlayer");
        overtake.layer = PlayerOvertakeLayer;
        Trigger(overtake, new Vector3(5.6f, 1.4f, 4.4f));
        Child(body, "migalca_police_body (1)").SetActive(false);
        car.AddComponent<Rigidbody>().useGravity = false;
        car.AddComponent<AudioSource>();
        car.AddComponent<CarLighting>();
        car.AddComponent<CarOvertakeController>();
        var c = car.AddComponent<Car>();
        c.CarId = carId;
        c.BodyMaterial = new[] { new Material { name = "body" } };
        car.AddComponent<CarController>();
        return car;
    }

    /// <summary>A traffic car: a trigger body on the Bot layer, and (for plain and cortege cars) an overtake zone.</summary>
    static T Bot<T>(Transform parent, string name, int carId, bool overtakeZone = true) where T : BotController
    {
        var bot = new GameObject(name);
        bot.transform.SetParent(parent, false);
        bot.tag = "Bot";
        bot.layer = LayerMask.NameToLayer(typeof(T) == typeof(PoliceBotController) ? "Police" : "Bot");
        Body(bot);
        Trigger(bot, new Vector3(1.9f, 1.5f, 4.4f));
        bot.AddComponent<Rigidbody>().useGravity = false;
        bot.AddComponent<AudioSource>();
        bot.AddComponent<CarLighting>();
        if (overtakeZone)
        {
            var zone = Child(bot, "Overtake");
            zone.layer = OvertakeLayer;
            Trigger(zone, new Vector3(1.9f, 1.5f, 4.4f));
        }
        var c = bot.AddComponent<T>();
        c.carId = carId;
        return c;
    }

    // ---- the scenes ----

    /// <summary>A track scene: its road pieces, each 60 m from its start to its finish point.</summary>
    static void BuildTrack(Race race)
    {
        race.Pieces = Enumerable.Range(0, 5).Select(i =>
        {
            var piece = new GameObject("RoadPiece" + i);
            piece.SetActive(false);
            Child(piece, "start");
            Child(piece, "finish").transform.localPosition = new Vector3(0, 0, 60);
            Child(piece, "Road").AddComponent<MeshRenderer>();
            var p = piece.AddComponent<RoadPiece>();
            piece.SetActive(true);
            return p;
        }).ToArray();
    }

    /// <summary>"TrafficTest": each root is created inactive and woken once the whole scene exists, as a scene loads.</summary>
    static void BuildRace(Race race)
    {
        for (int layer = 0; layer < 32; layer++)
        {
            Physics.IgnoreLayerCollision(OvertakeLayer, layer, layer != PlayerOvertakeLayer);
            Physics.IgnoreLayerCollision(PlayerOvertakeLayer, layer, layer != OvertakeLayer);
            Physics.IgnoreLayerCollision(RampLayer, layer, layer != LayerMask.NameToLayer("Player"));
        }
        var roots = new System.Collections.Generic.List<GameObject>();
        GameObject Root(string name) { var g = new GameObject(name); g.SetActive(false); roots.Add(g); return g; }

        race.Manager = Root("RaceManager").AddComponent<RaceManager>();
        var cam = Root("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        race.Camera = cam.AddComponent<CameraController>();
        Set(race.Camera, "cameraOffset", new Vector3(0, 3, -6));
        race.Road = Root("RoadManager").AddComponent<RoadManager>();
        Set(race.Road, "camTransform", cam.transform);

        var traffic = Root("TrafficManager");
        race.Bots = Enumerable.Range(0, 12).Select(i => Bot<BotController>(traffic.transform, "Bot" + i, 101 + i % 4)).ToArray();
        race.Cortege = Enumerable.Range(0, 3).Select(i => { var b = Bot<CortegeBotController>(traffic.transform, "Cortege" + i, 120); b.cortegeIndex = i; return b; }).ToArray();
        race.Truck = Bot<TruckBotController>(traffic.transform, "Truck", 130, false);
        Child(race.Truck.transform.Find("BodyPivot").gameObject, "TruckPivot");
        Child(race.Truck.transform.Find("BodyPivot").gameObject, "TruckColaPivot");
        var ramp = Child(race.Truck.gameObject, "TruckTrigger");
        ramp.tag = "TruckTrigger";
        ramp.layer = RampLayer;
        ramp.transform.localPosition = new Vector3(0, 0, -3);
        Trigger(ramp, Vector3.one);
        race.Police = Bot<PoliceBotController>(traffic.transform, "Police", 140, false);
        Child(race.Police.transform.Find("BodyPivot").gameObject, "Police_Strob");
        race.Traffic = traffic.AddComponent<TrafficManager>();

        // The police AI waits inactive in the scene until traffic calls it (TrafficManager.GeneratePoliceTime).
        var police = new GameObject("PoliceAI");
        police.SetActive(false);
        police.tag = "Bot";
        police.layer = LayerMask.NameToLayer("Police");
        Body(police);
        Trigger(police, new Vector3(1.9f, 1.5f, 4.4f));
        police.AddComponent<Rigidbody>().useGravity = false;
        police.AddComponent<CarLighting>();
        police.AddComponent<Dreamteck.Splines.SplineFollower>();
        var ai = race.PoliceAI = race.Traffic.PoliceAI = police.AddComponent<PoliceAI>();
        ai.carId = 141;
        // Its splines ride on SplinePoint, the anchor it keeps by the player: the back ones run from 20 m behind to
        // beside the player, one lane (3.5 m) to the right or left; the forward ones on to 20 m ahead.
        var anchor = new GameObject("SplinePoint");
        ai.SplinePoint = anchor.transform;
        Dreamteck.Splines.SplineComputer Spline(string name, float x, float from)
        {
            var spline = Child(anchor, name).AddComponent<Dreamteck.Splines.SplineComputer>();
            spline.space = Dreamteck.Splines.SplineComputer.Space.Local;
            spline.SetPoints(new[] { new Dreamteck.Splines.SplinePoint(new Vector3(x, 0, from)), new Dreamteck.Splines.SplinePoint(new Vector3(x, 0, from + 20)) });
            return spline;
        }
        ai.RightBack = Spline("RightBack", 3.5f, -20);
        ai.LeftBack = Spline("LeftBack", -3.5f, -20);
        ai.RightForward = Spline("RightForward", 3.5f, 0);
        ai.LeftForward = Spline("LeftForward", -3.5f, 0);
        ai.Scanner = Child(police, "Scanner").AddComponent<PoliceScanner>();

        race.Events = Root("GameEventsManager").AddComponent<GameEventsManager>();
        var flasher = Root("Flasher");
        flasher.tag = "Flasher";
        Trigger(flasher, Vector3.one);
        Child(flasher, "Mesh").AddComponent<MeshRenderer>();
        race.Flasher = flasher.AddComponent<FlasherController>();
        var explosions = Root("ExplosionAnimationsManager");
        for (int i = 0; i < 2; i++)
        {
            var controller = Child(explosions, "Explosion" + i);
            Child(controller, "Pivot").AddComponent<Animator>();
            controller.AddComponent<ExplosionAnimationController>();
        }
        race.Explosions = explosions.AddComponent<ExplosionAnimationsManager>();

        Root("Spawn").AddComponent<Spawn>();
        race.Score = Root("ScoreManager").AddComponent<ScoreManager>();
        race.Recorder = Root("GameRecorder").AddComponent<GameRecorder>();
        var trace = Root("TraceManager");
        trace.AddComponent<AudioSource>();
        race.Trace = trace.AddComponent<TraceManager>();
        race.Trace.clips = new[] { new AudioClip { name = "race_music" } };

        // The HUD: InGameUI's controls and alert panels, the bonus pop-ups, event timers, goal, arrow and popups.
        var hud = race.Hud = Root("Canvas");
        hud.AddComponent<RectTransform>();
        race.UI = hud.AddComponent<InGameUI>();
        hud.transform.Find("raceTimeLeftBottomPanel").SetParent(Child(hud, "TimePanel").transform, false);
        foreach (var panel in new[] { "comboNameContainer", "comboValueContainer", "timeSpeedContainer", "timeOppositeContainer" })
            hud.transform.Find(panel).gameObject.AddComponent<Animator>();
        Set(race.UI, "comboSlider", Child(hud, "comboSlider").AddComponent<SimpleSlider>());
        race.Steer = hud.transform.Find("Steering").gameObject.AddComponent<Steer>();
        race.Input = Child(hud, "Controls").AddComponent<InputManager>();

        var bonuses = Child(hud, "Bonuses");
        bonuses.AddComponent<RectTransform>();
        race.Bonuses = bonuses.AddComponent<InGameBonusesManager>();
        Set(race.Bonuses, "itemsPool", Enumerable.Range(0, 3).Select(i =>
        {
            var item = Child(bonuses, "Bonus" + i);
            item.AddComponent<CanvasGroup>();
            Child(item, "Text").AddComponent<Text>();
            return item.AddComponent<RectTransform>();
        }).ToArray());

        race.EventsUI = Child(hud, "InGameEventsUI").AddComponent<InGameEventsUI>();
        var goal = Child(hud, "RaceGoalUI");
        race.Goal = goal.AddComponent<RaceGoalUI>();
        // The campaign goal: three cup icons with their animators, and the three cup sprites.
        Set(race.Goal, "cupTopImages", Enumerable.Range(0, 3).Select(i => Child(goal, "Cup" + i).AddComponent<Image>()).ToArray());
        Set(race.Goal, "cupAnimators", Enumerable.Range(0, 3).Select(i => goal.transform.Find("Cup" + i).gameObject.AddComponent<Animator>()).ToArray());
        Set(race.Goal, "cupTopImagesCheckpoints", Enumerable.Range(0, 3).Select(i => Child(goal, "CheckpointCup" + i).AddComponent<Image>()).ToArray());
        Set(race.Goal, "careerCupsSprites", Enumerable.Range(0, 3).Select(i => new Sprite { name = "cup" + i }).ToArray());
        race.Arrow = Child(hud, "OpponentCarArrow").AddComponent<OpponentCarArrow>();
        race.SaveMe = Child(hud, "SaveMePopup").AddComponent<SaveMePopup>();
        Set(race.SaveMe, "titleFields", new[] { Child(race.SaveMe.gameObject, "Title").AddComponent<Text>(), Child(race.SaveMe.gameObject, "TitleShadow").AddComponent<Text>() });
        race.Finish = Child(hud, "FinishUICreator").AddComponent<FinishUICreator>();
        Set(race.Finish, "inGameBankPrefab", Asset("scene-prefabs/InGameBank").AddComponent<InGameBank>());

        race.Extra?.Invoke(race);
        foreach (var root in roots) root.SetActive(true);
    }
}
