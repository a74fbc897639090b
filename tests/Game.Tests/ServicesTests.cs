/*
 * Tests of the services around the game: texts translated by key with a live language change,
 * music and sound volumes read from PlayerPrefs, analytics events sent to both Unity Analytics and
 * AppsFlyer, scheduled local notifications, scene loading through the loading scene, and reads and
 * watches on the rooms database. Most tests start the game or add just the managers they touch,
 * then run frames through Engine. Dispose puts the language back to English after each test, so a
 * change made by one test does not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using Firebase.Database;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 5 to 10: localisation, audio and settings, analytics, notifications, scene loading, rooms gateway.</summary>
public class ServicesTests : World
{
    /// <summary>
    /// Creates a Text named after its key with a TranslateByKey component whose key field is set
    /// directly; the text is filled when the component runs its start-up.
    /// </summary>
    static Text Translated(string key)
    {
        var text = Add<Text>(key);
        Set(text.gameObject.AddComponent<TranslateByKey>(), "key", key);
        return text;
    }

    public override void Dispose()
    {
        // The language is reset before the base cleanup, since both localisation tests change it.
        Localizator.SetLanguage(Language.en);
        base.Dispose();
    }

    // 5. Localisation

    [Fact]
    public void TextsComeFromTheLanguageFileShowMissingKeysAndFollowALanguageChange()
    {
        // The game data is added before the localizer, which reads the language files through it.
        Add<GameData>();
        Add<Localizator>();
        var garage = Translated("garage");
        var missing = Translated("no_such_key");
        var tip = Add<Text>("tip");
        tip.gameObject.AddComponent<TipsLoader>();
        // One frame lets the translated texts and the tip loader fill themselves.
        Engine.Frames(1);

        Assert.Equal("Garage", garage.text);
        // A key with no entry is shown as the key itself.
        Assert.Equal("no_such_key", missing.text);
        // The tip loader shows one of the two tips.
        Assert.Contains(tip.text, new[] { Localizator.Get("tip_1"), Localizator.Get("tip_2") });
        Assert.StartsWith("Pass", Localizator.Get("tip_1"));

        // A language change updates texts already on screen at once, without running a frame, and
        // saves the language under "Language" as its enum number.
        Localizator.SetLanguage(Language.ru);

        Assert.Equal("Гараж", garage.text);
        Assert.Equal("no_such_key", missing.text);
        Assert.Equal((int)Language.ru, PlayerPrefs.GetInt("Language"));
    }

    [Fact]
    public void TheFirstStartTakesTheDeviceLanguageAndLaterStartsKeepIt()
    {
        // The device language is German only for the first start; switching it to English
        // afterwards shows that a later localizer keeps the saved German rather than the device's
        // language.
        Application.systemLanguage = SystemLanguage.German;
        StartGame();
        Assert.Equal(Loader.GARAGE_SCENE, SceneManager.GetActiveScene().name);
        Application.systemLanguage = SystemLanguage.English;
        Add<Localizator>();

        Assert.Equal(Language.de, Localizator.language);
        Assert.Equal("Wird geladen", Localizator.Get("loading"));
    }

    // 6. Audio and settings

    [Fact]
    public void MusicPlaysPerSceneAtTheSavedVolumeAndButtonsClick()
    {
        // The music volume is saved before the audio controller exists, so it must be read from
        // PlayerPrefs at start.
        PlayerPrefs.SetFloat("MusicVolume", 0.5f);
        var garageMusic = new AudioClip { name = "garage", length = 100f };
        var raceMusic = new AudioClip { name = "race", length = 100f };
        var audio = Add<AudioController>();
        // The clips are indexed by scene: the first plays in the garage, the second on a track.
        audio.music = new[] { garageMusic, raceMusic };

        SceneManager.LoadScene(Loader.GARAGE_SCENE);
        var button = Add<Button>();
        button.gameObject.AddComponent<Sound_Button>();
        Engine.Frames(1);
        // In the first frame neither music nor the button's click sound has played yet.
        button.OnPointerClick(null);
        Assert.Empty(AudioSource.Played);
        // After 60 frames the garage clip plays at the saved 0.5, and a click then plays one more
        // clip that is not the music.
        Engine.Frames(60);

        Assert.Same(garageMusic, AudioSource.Played.Last().Value);
        Assert.Equal(0.5f, AudioSource.Played.Last().Key.volume);
        int played = AudioSource.Played.Count;
        button.OnPointerClick(null);
        Assert.Equal(played + 1, AudioSource.Played.Count);
        Assert.NotSame(garageMusic, AudioSource.Played.Last().Value);

        // Loading the track scene switches the music to the race clip within 61 frames.
        SceneManager.LoadScene(Loader.TRACK1_SCENE);
        Engine.Frames(61);
        Assert.Same(raceMusic, AudioSource.Played.Last().Value);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void QualityFrameRateAndVolumesAreReadFromPrefs()
    {
        PlayerPrefs.SetInt("indexQuality", 2);
        PlayerPrefs.SetInt("30FPSSetting", 1);
        PlayerPrefs.SetFloat("MusicVolume", 0f);
        PlayerPrefs.SetFloat("SoundsVolume", 0f);
        PlayerPrefs.SetFloat("VolumeLevel", 0.3f);

        // The quality manager applies quality level 2, the game manager caps the frame rate at 30,
        // and the listener takes the saved VolumeLevel of 0.3.
        Add<QualityManager>();
        Add<GameManager>();
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(0.3f, AudioListener.volume);

        Add<AudioController>();
        // Loading the garage with the audio controller present sets the listener to the saved
        // sound volume of 0.
        SceneManager.LoadScene(Loader.GARAGE_SCENE);
        Assert.Equal(0f, AudioListener.volume);
        // Setting the sound volume to 0.8 saves 0.8 but sets the listener to 1.
        AudioController.SoundVolume = 0.8f;
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("SoundsVolume"));

        AudioSource sceneMusic = null;
        // The track scene is built with one tagged music source at volume 0.8.
        SceneManager.Builder = scene =>
        {
            sceneMusic = Add<AudioSource>("scene music");
            sceneMusic.tag = AudioController.MusicAudioSourceTag;
            sceneMusic.volume = 0.8f;
        };
        SceneManager.LoadScene(Loader.TRACK1_SCENE);
        // With music volume saved at 0 the scene's music source is muted; setting 0.5 gives 0.4,
        // the source's 0.8 times 0.5.
        Assert.Equal(0f, sceneMusic.volume);
        AudioController.MusicVolume = 0.5f;
        Assert.Equal(0.4f, sceneMusic.volume);
    }

    // 7. Analytics

    [Fact]
    public void TheFpsMetricSendsItsAverageOncePerInstall()
    {
        AppsFlyer.Events.Clear();
        var metric = Add<FpsMetric>();
        // Eight frames of 0.25 seconds each average 4 frames per second; destroying the metric
        // sends it.
        Engine.Frames(8, 0.25f);
        UnityEngine.Object.Destroy(metric.gameObject);
        Engine.Frames(1);

        var fps = Analytics.Events.Single(e => e.Key == "fps").Value;
        Assert.Equal(4, fps["fps"]);
        Assert.Equal(QualitySettings.GetQualityLevel(), fps["qualityLevel"]);
        // AppsFlyer receives the same average as a string.
        Assert.Equal("4", AppsFlyer.Events.Single(e => e.Name == "fps").Values["fps"]);

        // A second metric in the same install sends no second fps event.
        var again = Add<FpsMetric>();
        Engine.Frames(8, 0.25f);
        UnityEngine.Object.Destroy(again.gameObject);
        Engine.Frames(1);
        Assert.Single(Analytics.Events, e => e.Key == "fps");
    }

    [Fact]
    public void SpendingMoneySendsAMoneyEventAndPlaysThePurchaseSound()
    {
        StartGame();
        AppsFlyer.Events.Clear();
        var coin = new AudioClip { name = "coin" };
        // The sound system's only clip is the purchase sound, so it is the one expected last.
        var sounds = Add<SoundSystem>();
        sounds.Clips = new[] { coin };

        // Spending 300 sends a money event with the amount negated, its type and its source, and
        // AppsFlyer gets the amount as the string "-300".
        Assert.True(ProfileData.Instance.PlayerData.SpendMoney(300, MoneyType.InGame, MoneySource.Track));

        var money = Analytics.Events.Last(e => e.Key == "money").Value;
        Assert.Equal(-300, money["moneyCount"]);
        Assert.Equal("InGame", money["moneyType"]);
        Assert.Equal("Track", money["source"]);
        Assert.Equal("-300", AppsFlyer.Events.Last(e => e.Name == "money").Values["moneyCount"]);
        Assert.Same(coin, AudioSource.Played.Last().Value);
    }

    // 8. Local notifications

    [Fact]
    public void ComebackAndFuelFullNotificationsAreScheduled()
    {
        StartGame();

        // After start two comeback notifications are scheduled and none for a full tank.
        var messages = NotificationManager.Scheduled.Select(n => n.Message).ToList();
        Assert.Contains(Localizator.Get("notification_first_comeback"), messages);
        Assert.Contains(Localizator.Get("notification_second_comeback"), messages);
        Assert.DoesNotContain(Localizator.Get("notification_full_fuel_tank"), messages);

        var player = ProfileData.Instance.PlayerData;
        // With 7 fuel, restoring one unit schedules the full-tank notification, due at least 1209
        // seconds later; three notifications are then scheduled in all.
        player.FuelCount = 7;
        player.RestoreFuel(1, DateTime.UtcNow);

        var fuel = NotificationManager.Scheduled.Single(n => n.Message == Localizator.Get("notification_full_fuel_tank"));
        Assert.Equal("Traffic racing", fuel.Title);
        Assert.True(fuel.Delay >= TimeSpan.FromSeconds(2 * 600 + 9));
        Assert.Equal(3, NotificationManager.Scheduled.Count);
    }

    [Fact]
    public void TheDailyBonusNotificationIsMovedOutOfTheNight()
    {
        Add<GameData>();
        Add<Localizator>();
        Add<ProfileData>();
        Add<FirebaseController>();
        // The network clock is fetched through Firebase, waiting up to 10 seconds, since the bonus
        // time is set in network seconds.
        Engine.Run(() => NetworkTime.GetCurrent(true));
        RunUntil(() => NetworkTime.Initialized, 10f);
        DateTime tomorrow = DateTime.Now.Date.AddDays(1);

        // Sets the next daily-bonus time so the bonus is ready at the given local time,
        // reschedules, and returns when the bonus notification fires.
        Func<DateTime, DateTime> dailyAt = ready =>
        {
            ProfileData.Instance.PlayerData.PlayerNextUnixTime = NetworkTime.NowCached + (long)(ready - DateTime.Now).TotalSeconds;
            NotificationsManager.UpdateNotifications();
            return NotificationManager.Scheduled.Single(n => n.Message == Localizator.Get("notification_daily_bonus_is_ready")).FireTime;
        };

        // Ready at 03:00 fires at 09:00 the same day; ready at 23:00 fires at 09:00 the next day;
        // ready at 15:00 fires at 15:00; each allows three seconds either way.
        Assert.InRange(dailyAt(tomorrow.AddHours(3)), tomorrow.AddHours(9).AddSeconds(-3), tomorrow.AddHours(9).AddSeconds(3));
        Assert.InRange(dailyAt(tomorrow.AddHours(23)), tomorrow.AddHours(33).AddSeconds(-3), tomorrow.AddHours(33).AddSeconds(3));
        Assert.InRange(dailyAt(tomorrow.AddHours(15)), tomorrow.AddHours(15).AddSeconds(-3), tomorrow.AddHours(15).AddSeconds(3));
    }

    // 9. Scene loading

    /// <summary>The scenes as their files hold them for loading: each has its Loader.</summary>
    static void ScenesWithLoaders(string scene)
    {
        // The loading and initialization scenes are built with their real contents; any other
        // scene gets only a Loader object.
        if (scene == Loader.LOADING_SCENE || scene == Loader.INITIALIZATION) Scenes.Build(scene);
        else new GameObject("Loader").AddComponent<Loader>();
    }

    void GarageWithLoader()
    {
        StartGame();
        // Scene builds are routed through ScenesWithLoaders only after the game has started, so
        // the start itself loads scenes as usual.
        SceneManager.Builder = ScenesWithLoaders;
        Add<Loader>();
        Add<TournamentController>();
        Engine.Frames(1);
    }

    [Fact]
    public void ARaceGoesThroughLoadingToTheTrackWithTheModesConfig()
    {
        GarageWithLoader();

        Engine.Run(() =>
        {
            Loader.Instance.SetType(GameType.Endless, TrafficMode.TwoDirections, TrackType.Night);
            // Starting a load of track 2 goes first to the loading scene, which records the race
            // name for a night track.
            Loader.Instance.startLoading(2);
        });
        Engine.Frames(1);

        Assert.Equal(Loader.LOADING_SCENE, SceneManager.GetActiveScene().name);
        Assert.Equal("track_night", GameManager.Instance.LoadingRaceName);
        // The track scene arrives within 5 seconds with the race config built from the chosen
        // type, traffic and track, two-way traffic turned on and the track id kept.
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE, 5f);
        Assert.Equal(new RaceConfig(GameType.Endless, TrafficMode.TwoDirections, TrackType.Night, 0, 1), RaceManager.Config);
        Assert.True(TrafficManager.WithTwoDirections);
        Assert.Equal(2, GameManager.Instance.CurrentTraceId);
    }

    [Fact]
    public void ARaceRestartsAndReturnsToTheGarageThroughLoading()
    {
        GarageWithLoader();
        var record = new RaceRecord { trackId = 3, gameType = GameType.Time, trafficMode = TrafficMode.OneDirection, trackType = TrackType.Rain };
        // A tournament record loads its own track; a timed race gets 60 in its config and one-way
        // traffic.
        Engine.Run(() => Loader.Instance.loadTournamentTrack(record));
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE, 5f);
        Assert.Equal(new RaceConfig(GameType.Time, TrafficMode.OneDirection, TrackType.Rain, 60, 0), RaceManager.Config);
        Assert.False(TrafficManager.WithTwoDirections);

        // A restart passes through the loading scene again before the track returns.
        Engine.Run(() => Loader.Instance.RestartScene());
        Engine.Frames(1);
        Assert.Equal(Loader.LOADING_SCENE, SceneManager.GetActiveScene().name);
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE, 5f);

        // Going back to the garage carries the Upgrade start state and sets the play type to menu.
        Engine.Run(() => Loader.Instance.LoadGarage(GarageStartState.Upgrade));
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.GARAGE_SCENE, 5f);
        Assert.Equal(GarageStartState.Upgrade, UIPanelController.StartState);
        Assert.Equal(TypePlay.MENU, GameManager.Instance.GetTypePlay());

        // Choosing a new type in the garage leaves RaceManager.Config on the last race until
        // another race loads.
        Loader.Instance.SetType(GameType.Cards, TrafficMode.OneDirection, TrackType.Rain);
        Assert.Equal(GameType.Time, RaceManager.Config.GameType);
    }

    // 10. Multiplayer rooms gateway

    [Fact]
    public void TheGatewayReadsServersAndWatchesARoom()
    {
        // The server holds one region, eu, with room 1 waiting (state 1, one user) and room 2 in
        // state 2.
        ServerHolds("servers", new Dictionary<string, object>
        {
            ["eu"] = new { data = new { rooms = new Dictionary<string, object> { ["1"] = new { state = 1, users = new { u1 = "Racer001" } }, ["2"] = new { state = 2 } } } }
        });
        Dictionary<string, object> servers = null;
        DataSnapshot waiting = null;
        var states = new List<object>();
        var users = new List<string>();
        EventHandler<ValueChangedEventArgs> onState = (s, e) => states.Add(e.Snapshot.Value);
        EventHandler<ValueChangedEventArgs> onUsers = (s, e) => users.Add(e.Snapshot.GetRawJsonValue());

        Engine.Run(() =>
        {
            // All calls are made inside one Engine.Run, after Init, and their callbacks arrive on
            // later frames.
            DatabaseGateway.Init("https://game-database.example/");
            DatabaseGateway.LoadServers(result => servers = result);
            // Loading rooms filtered on state equal to 1 returns room 1 only.
            DatabaseGateway.Load("servers/eu/data/rooms", new KeyValuePair<string, double>("state", 1), result => waiting = result);
            DatabaseGateway.WatchRoom("eu", 1, onState, onUsers);
        });
        Engine.Frames(2);
        // Changing room 1's state to 2 fires the state watcher a second time; numbers arrive as
        // long values.
        ServerHolds("servers/eu/data/rooms/1/state", 2);
        Engine.Frames(2);
        // After unwatching, the watchers added here are detached; the users watcher fired once
        // with the raw JSON of the users.
        DatabaseGateway.UnWatchRoom("eu", 1, onState, onUsers);

        Assert.Equal(new[] { "eu" }, servers.Keys);
        Assert.Equal(new[] { "1" }, waiting.Children.Select(room => room.Key));
        Assert.Equal(new object[] { 1L, 2L }, states);
        Assert.Equal(new[] { "{\"u1\":\"Racer001\"}" }, users);

        // A read that fails (the database answers what cannot be read) still answers.
        System.IO.File.WriteAllText(Environment.GetEnvironmentVariable("FIREBASE_DB_FILE"), "{");
        bool answered = false;
        Engine.Run(() => DatabaseGateway.Load("servers", result => answered = result == null));
        Engine.Frames(2);
        Assert.True(answered);
    }
}
