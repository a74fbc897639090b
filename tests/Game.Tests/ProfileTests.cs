using DataBase;
using GooglePlayGames;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>Jobs 3 (profile save and load) and 4 (sign-in), and the start-up's V1 and merge branches.</summary>
public class ProfileTests : World
{
    public ProfileTests()
    {
        ServerHolds("currentVersionAndroid", Application.version);
    }

    public override void Dispose()
    {
        PlayGamesPlatform.StandInSignInSucceeds = true;
        base.Dispose();
    }

    /// <summary>The sign-in as the Initialization scene starts it, run until Firebase is ready.</summary>
    static void SignIn()
    {
        Add<FirebaseController>();
        Add<GPSConnect>();
        Engine.Frames(1);
        Engine.Run(GPSConnect.Connect);
        RunUntil(() => FirebaseController.Initialized, 10f);
    }

    static PlayerData LocalSave()
    {
        return JsonConvert.DeserializeObject<PlayerData>(PlayerPrefs.GetString("ProfileDataV2"));
    }

    [Fact]
    public void SaveWritesTheNextVersionLocallyAndSendsItToTheUsersCopy()
    {
        StartGame();
        var player = ProfileData.Instance.PlayerData;
        long version = player.version;
        player.PlayerSilver = 4321;

        JsonManager.Serialize();
        Engine.Frames(40);

        Assert.Equal(version + 1, LocalSave().version);
        var remote = Server("users/" + FirebaseController.PlayerID).ToObject<PlayerData>();
        Assert.Equal(version + 1, remote.version);
        Assert.Equal(4321, remote.PlayerSilver);
    }

    [Fact]
    public void AProfileWithoutCarsIsNotSaved()
    {
        var profile = Add<ProfileData>();

        JsonManager.Serialize(false);

        Assert.False(PlayerPrefs.HasKey("ProfileDataV2"));
        Assert.Equal(0, profile.PlayerData.version);
    }

    [Fact]
    public void AV1SaveIsMigratedOnceAtStartUp()
    {
        PlayerPrefs.SetString("ProfileData",
            "{\"PlayerLevel\":3,\"PlayerSilver\":1000,\"Cars\":{\"0\":{\"Id\":\"Nissan_370Z\",\"RentType\":2,\"Config\":{\"K\":1.0}}}}");

        StartGame();

        var player = ProfileData.Instance.PlayerData;
        Assert.Equal(Loader.GARAGE_SCENE, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(1, player.IdCurrentCar);
        Assert.True(player.IsCarPurchased(1));
        Assert.Equal(1000 + 2000 * 16 + 3000, player.PlayerSilver);
        Assert.False(PlayerPrefs.HasKey("ProfileData"));
        Assert.Equal(36000, LocalSave().PlayerSilver);

        Engine.Reset();
        InitializationManager.currentState = InitializationManager.InitializationState.FIREBASE;
        StartGame();

        Assert.Equal(36000, ProfileData.Instance.PlayerData.PlayerSilver);
    }

    [Fact]
    public void ANewerServerCopyReplacesTheLocalProfileAtStartUp()
    {
        StartGame();
        var remote = JsonConvert.DeserializeObject<PlayerData>(PlayerPrefs.GetString("ProfileDataV2"));
        remote.version += 10;
        remote.PlayerSilver = 777;
        remote.PlayerGold = 3;
        ServerHolds("users/" + FirebaseController.PlayerID, remote);

        Engine.Reset();
        InitializationManager.currentState = InitializationManager.InitializationState.FIREBASE;
        FirebaseController.Initialized = false;
        StartGame();

        Assert.Equal(777, ProfileData.Instance.PlayerData.PlayerSilver);
        Assert.Equal(3, LocalSave().PlayerGold);
        Assert.True(LocalSave().version > remote.version);
    }

    [Fact]
    public void GooglePlaySignInGivesAFirebaseUserWhoseSavesReachTheServer()
    {
        SignIn();

        Assert.True(FirebaseController.Authorized);
        Assert.NotEmpty(FirebaseController.PlayerID);
        FirebaseController.SaveProfileData(new PlayerData { version = 5 });
        Assert.Equal(5, (long)Server("users/" + FirebaseController.PlayerID)["version"]);
    }

    [Fact]
    public void ARefusedGooglePlaySignInRetriesOnceThenGoesAnonymousWithRemoteSaveOff()
    {
        PlayGamesPlatform.StandInSignInSucceeds = false;
        SignIn();

        Assert.True(Time.time >= 2f);
        Assert.False(FirebaseController.Authorized);
        Assert.Equal(string.Empty, FirebaseController.PlayerID);
        FirebaseController.SaveProfileData(new PlayerData { version = 5 });
        Assert.Null(Server("users"));
        PlayerData loaded = new PlayerData();
        FirebaseController.LoadProfileData(p => loaded = p);
        Assert.Null(loaded);
    }
}
