using UnityEngine;

/// <summary>
/// What the game's scene files hold, created as the engine would create them when a scene loads:
/// scenes are not written here, so their objects are built from the game's own components.
/// </summary>
public static class Scenes
{
    public const string First = "First";

    public static void Build(string scene)
    {
        switch (scene)
        {
            case First:
                new GameObject("FirstSceneManager").AddComponent<FirstSceneManager>();
                break;
            case Loader.INITIALIZATION:
                Managers();
                new GameObject("Loader").AddComponent<Loader>();
                new GameObject("GPSConnect").AddComponent<GPSConnect>();
                new GameObject("InitializationManager").AddComponent<InitializationManager>();
                break;
            case Loader.LOADING_SCENE:
                new GameObject("Loader").AddComponent<Loader>();
                break;
        }
    }

    /// <summary>
    /// The managers that start-up creates and keeps across scenes: the GameManager object with the
    /// data managers, and the services.
    /// </summary>
    static void Managers()
    {
        var manager = new GameObject("GameManager");
        manager.AddComponent<GameData>();
        manager.AddComponent<ProfileData>();
        manager.AddComponent<GameManager>();
        manager.AddComponent<CampainManager>();
        manager.AddComponent<TournamentManager>();
        manager.AddComponent<TournamentQuestController>();
        manager.AddComponent<ContractManager>();
        manager.AddComponent<Localizator>();
        new GameObject("FirebaseController").AddComponent<FirebaseController>();
        // The scene gives the music list: the garage's track first, then the race tracks.
        new GameObject("AudioController").AddComponent<AudioController>().music = new[] { new AudioClip { name = "garage" }, new AudioClip { name = "race" } };
        // The purchase validation rides on the store's object, which stays for the whole session.
        var store = new GameObject("In_app_purchasing");
        store.AddComponent<In_app_purchasing>();
        store.AddComponent<AppsFlyer_Analytics>();
        new GameObject("AppsFlyerTrackerCallbacks").AddComponent<AppsFlyerTrackerCallbacks>();
        new GameObject("UpgrateTimersManager").AddComponent<UpgrateTimersManager>();
        new GameObject("NotificationsManager").AddComponent<NotificationsManager>();
        new GameObject("FuelController").AddComponent<FuelController>();
        new GameObject("PremiumController").AddComponent<PremiumController>();
        new GameObject("QualityManager").AddComponent<QualityManager>();
    }
}
