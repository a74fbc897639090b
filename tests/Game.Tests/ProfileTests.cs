/*
 * Checks that the profile is saved locally and to the user's server copy with a rising version,
 * and that old V1 saves are migrated at start-up. It also checks that a newer server copy wins at
 * start-up, that levelling stops at the last level, and how the Google Play and Firebase sign-in
 * behaves when granted or refused. Each test sets the server version key in the constructor.
 * Dispose restores successful sign-in, since one test turns it off.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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
        // GPSConnect.Connect is run once the components have had a frame, and the wait ends when
        // Firebase reports it is initialised or after 10 seconds.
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

        // A save raises the version by one in the local copy and in users/<PlayerID> on the
        // server; 40 frames let the upload finish.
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

        // A profile that holds no cars writes nothing and keeps version 0.
        JsonManager.Serialize(false);

        Assert.False(PlayerPrefs.HasKey("ProfileDataV2"));
        Assert.Equal(0, profile.PlayerData.version);
    }

    [Fact]
    public void AV1SaveIsMigratedOnceAtStartUp()
    {
        // A V1 save sits under the old ProfileData key, holding level 3, 1000 silver, one season
        // quest done and one car.
        PlayerPrefs.SetString("ProfileData",
            "{\"PlayerLevel\":3,\"PlayerSilver\":1000,\"IsSeasonQuestComplete\":[true,false,false,false],\"Cars\":{\"0\":{\"Id\":\"Nissan_370Z\",\"RentType\":2,\"Config\":{\"K\":1.0}}}}");

        StartGame();

        var player = ProfileData.Instance.PlayerData;
        Assert.Equal(Loader.GARAGE_SCENE, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(1, player.IdCurrentCar);
        Assert.True(player.IsCarPurchased(1));
        // The migrated silver is 1000 + 2000 * 16 + 3000 = 36000, and the old key is deleted once
        // it has been read.
        Assert.Equal(1000 + 2000 * 16 + 3000, player.PlayerSilver);
        Assert.False(PlayerPrefs.HasKey("ProfileData"));
        Assert.Equal(36000, LocalSave().PlayerSilver);
        Assert.True(player.QuestData.IsSeasonQuestComplete[0]);
        Assert.Equal(new[] { GameData.Instance.GameDataBase.DefaultTraceId }, player.purchasedTraces);

        // Starting again from the FIREBASE state replays start-up. With the old key gone, no
        // second migration adds silver, so 36000 stays.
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
        // The server copy is ten versions ahead and carries different money, so the test can tell
        // which copy won.
        remote.version += 10;
        remote.PlayerSilver = 777;
        remote.PlayerGold = 3;
        ServerHolds("users/" + FirebaseController.PlayerID, remote);

        Engine.Reset();
        InitializationManager.currentState = InitializationManager.InitializationState.FIREBASE;
        // Initialized is cleared so the restart runs Firebase set-up again and fetches the server
        // copy.
        FirebaseController.Initialized = false;
        StartGame();

        Assert.Equal(777, ProfileData.Instance.PlayerData.PlayerSilver);
        Assert.Equal(3, LocalSave().PlayerGold);
        // The local save ends above the server's version, since the version is raised again when
        // the taken copy is saved.
        Assert.True(LocalSave().version > remote.version);
    }

    [Fact]
    public void AGainPastTheLastLevelStopsThere()
    {
        StartGame();
        int last = GameData.Instance.GameDataBase.Levels.Count - 1;
        Player.PlayerLevel = last - 1;

        // Twice the last level's requirement, gained one level below the last, stops at the last
        // level with exp held at that level's ExpToLevel.
        Engine.Run(() => Player.AddExp(GameData.Instance.GameDataBase.Levels[last].ExpToLevel * 2));

        Assert.Equal(last, Player.PlayerLevel);
        Assert.Equal(GameData.Instance.GameDataBase.Levels[last].ExpToLevel, Player.PlayerExp);
    }

    [Fact]
    public void AProfileLoadAfterOneThatTimedOutAnswersOnTheMainThreadWithTheServerCopy()
    {
        SignIn();
        FirebaseController.SaveProfileData(new PlayerData { version = 5 });
        var answers = new List<PlayerData>();
        int answeredOn = 0;
        // A four-second frame: the server's answer comes after the three-second wait, which answers null.
        Engine.Run(() => FirebaseController.LoadProfileData(answers.Add));
        Engine.Frames(1, 4f);

        // Called as on a device, whose main thread runs in no task: a plain ContinueWith there runs on a worker thread.
        Engine.Run(() => new Task(() => FirebaseController.LoadProfileData(p => { answers.Add(p); answeredOn = Environment.CurrentManagedThreadId; }),
            TaskCreationOptions.HideScheduler).RunSynchronously());
        RunUntil(() => answers.Count == 2, 5f);
        // The extra 300 frames would catch a late third answer; the count must stay at two.
        Engine.Frames(300);

        Assert.Null(answers[0]);
        Assert.Equal(5, answers[1].version);
        Assert.Equal(Environment.CurrentManagedThreadId, answeredOn);
        Assert.Equal(2, answers.Count);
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

        // A refused sign-in retries once after a wait, so at least 2 seconds pass. The player then
        // stays unauthorised with an empty PlayerID. Saves write nothing to the server, and loads
        // answer null.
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
