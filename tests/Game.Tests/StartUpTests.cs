/*
 * Runs start-up from the initialization scene with a chosen server value for
 * "currentVersionAndroid" and checks where it ends. When that value matches Application.version,
 * start-up reaches the garage with the default profile saved. A late version answer does not send
 * loading back to an earlier state. A higher server version stops start-up in the initialization
 * scene with the update view shown.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartUpTests : World
{
    [Fact]
    public void NewPlayerStartsWithTheDefaultProfileAndReachesTheGarage()
    {
        // A server version equal to the app's own means no update is required, so start-up can run
        // through to the garage.
        ServerHolds("currentVersionAndroid", Application.version);

        // Later scene loads are built by Scenes.Build. It has to be set before the first
        // LoadScene.
        SceneManager.Builder = Scenes.Build;
        SceneManager.LoadScene(Loader.INITIALIZATION);
        // The progress text is fetched while the initialization scene is active, so its final
        // value can be read after the garage has loaded.
        var percentage = Object.FindObjectOfType<InitializationManager>().transform.Find("loadingPercentage").GetComponent<UnityEngine.UI.Text>();
        StartGame();

        Assert.Equal(Loader.GARAGE_SCENE, SceneManager.GetActiveScene().name);
        Assert.Equal("100%", percentage.text);
        Assert.True(FirebaseController.Initialized);
        var player = ProfileData.Instance.PlayerData;
        Assert.Equal(1, player.IdCurrentCar);
        Assert.True(player.IsCarPurchased(1));
        Assert.True(player.version > 0);
        // The version read back from the saved "ProfileDataV2" JSON must equal the in-memory one,
        // which shows that the profile was written to PlayerPrefs during start-up.
        Assert.Equal(player.version, JsonConvert.DeserializeObject<DataBase.PlayerData>(PlayerPrefs.GetString("ProfileDataV2")).version);
    }

    [Fact]
    public void AVersionAnswerAfterTheWaitDoesNotLoadTheProfileAgain()
    {
        ServerHolds("currentVersionAndroid", Application.version);
        SceneManager.Builder = Scenes.Build;
        SceneManager.LoadScene(Loader.INITIALIZATION);
        // Waits until loading has gone past the version step to CONTRACTDATA before the late
        // answer is delivered.
        RunUntil(() => InitializationManager.currentState == InitializationManager.InitializationState.CONTRACTDATA);

        // The version answer that a slow network brings after the 5-second wait moved loading on.
        Engine.Run(() => typeof(InitializationManager).GetMethod("onLoadVersion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(Object.FindObjectOfType<InitializationManager>(), new object[] { Application.version }));

        // The state is still CONTRACTDATA, so the late call did not restart loading or load the
        // profile a second time.
        Assert.Equal(InitializationManager.InitializationState.CONTRACTDATA, InitializationManager.currentState);
    }

    [Fact]
    public void NewerStoreVersionStopsAtTheUpdateView()
    {
        // A server version of "99.0" is higher than the app's own, which makes start-up stop.
        ServerHolds("currentVersionAndroid", "99.0");

        StartGame();

        Assert.Equal(InitializationManager.InitializationState.FAILED, InitializationManager.currentState);
        Assert.Equal(Loader.INITIALIZATION, SceneManager.GetActiveScene().name);
        var manager = Object.FindObjectOfType<InitializationManager>();
        Assert.True(manager.transform.Find("updateIsRequiredView").gameObject.activeSelf);
    }
}
