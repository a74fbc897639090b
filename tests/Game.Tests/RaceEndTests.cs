/*
 * Plays races to their end and checks the pause menu, save-me offers, finish rewards, race
 * recording and the rating prompt. Race builds each race through RaceWorld's StartRace and adds
 * the scene objects those screens need in its scene callback, filling private fields by name. It
 * returns them in End. FinishShown waits for the finish screen and wires its ad button. Tests
 * drive with Drive, Crash and Escape and then check the profile, the server and Engine.Exceptions.
 * Finished chains a race, crash, declined save-me and finish screen for the reward tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RaceEndTests : RaceWorld
{
    /// <summary>What the race scene holds for the race's end, beside RaceWorld's objects.</summary>
    sealed class End
    {
        public Race Race;
        public RaceUIPauseButton PauseButton;
        public Finish_UI Finish;
        public FinalScoreController Score;
    }

    static GameObject Prefab(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Prefabs are registered as "prefab-of-" plus their name, a separate key per prefab.
        Resources.Register("prefab-of-" + name, go);
        return go;
    }

    /// <summary>
    /// Starts a race of this config in "TrafficTest" with the scene's pause button and pause menu, the
    /// loader, the save-me titles, and the finish screen and level-up panel prefabs.
    /// </summary>
    static End Race(GameType type = GameType.Endless, float timeLimit = 0, int lives = 1)
    {
        var end = new End();
        StartRace(new RaceConfig(type, TrafficMode.OneDirection, TrackType.Noonday, timeLimit, lives), scene: race =>
        {
            end.Race = race;
            Child(race.Hud, "Loader").AddComponent<Loader>();
            var menu = Prefab("PauseMenu");
            // The pause menu's type field is set to Menu, so the pause button opens the menu kind.
            Set(menu.AddComponent<PauseM>(), "type", PauseM.PauseType.Menu);
            end.PauseButton = Child(race.Hud, "PauseButton").AddComponent<RaceUIPauseButton>();
            end.PauseButton.pauseMenu = menu;
            // Save-me gets two title fields; the tests read the first to see why it was offered.
            Set(race.SaveMe, "titleFields", new[] { Child(race.Hud, "title0").AddComponent<Text>(), Child(race.Hud, "title1").AddComponent<Text>() });

            var finish = Prefab("FinishSingle");
            var score = Child(finish, "FinalScore").AddComponent<FinalScoreController>();
            Get<CanvasGroup>(score, "premButton").gameObject.AddComponent<Button>();
            Get<Button>(score, "showAdvButton").gameObject.AddComponent<CanvasGroup>();
            // The finish screen is wired to its score controller, then set as the single-mode
            // finish prefab along with the level reward prefab.
            Set(finish.AddComponent<Finish_UI>(), "finalScoreController", score);
            Set(race.Finish, "finishPrefabSingleMode", finish);
            var levelUp = Prefab("LevelUp");
            Set(race.Finish, "levelRewardPrefab", levelUp.AddComponent<LevelRewardsChecker>());
        });
        // The current scene is named as the track scene, so a restart reloads this track.
        GameManager.Instance.CurrentSceneName = Loader.TRACK1_SCENE;
        return end;
    }

    /// <summary>The finish screen shown over the race, once the fade has run.</summary>
    static void FinishShown(End end)
    {
        // The finish screen appears only after a fade, so the test polls for up to 5 seconds
        // rather than checking at once.
        RunUntil(() => Object.FindObjectOfType<Finish_UI>() != null, 5f);
        end.Finish = Object.FindObjectOfType<Finish_UI>();
        end.Score = end.Finish.GetComponentInChildren<FinalScoreController>();
        // The double-reward handler is added to showAdvButton here, as the scene wires it.
        Get<Button>(end.Score, "showAdvButton").onClick.AddListener(end.Score.onClick_doubleReward);
    }

    static void Escape()
    {
        // Escape is held for one frame and released for one, so it reads as a single press.
        Input.SetKey(KeyCode.Escape, true);
        Engine.Frames(1);
        Input.SetKey(KeyCode.Escape, false);
        Engine.Frames(1);
    }

    // ---- 24. Pause ----

    [Fact]
    public void PauseStopsTimeAndEscapeClosesIt()
    {
        var end = Race();
        InputManager.IsGo = true;
        // With gas held, pausing sets timeScale to 0 and the car's z stays the same over a second
        // of driving.
        Drive(2);

        Engine.Run(() => end.PauseButton.clickMyButton());
        Assert.Equal(0, Time.timeScale);
        Assert.NotNull(Object.FindObjectOfType<PauseM>());
        float z = end.Race.Player.transform.position.z;
        Drive(1);
        Assert.Equal(z, end.Race.Player.transform.position.z);

        Escape();
        Assert.Null(Object.FindObjectOfType<PauseM>());
        // Escape closes the menu, but timeScale is only checked back at 1 after 1.6 seconds. A
        // second Escape during the race opens the menu again.
        Drive(1.6f);
        Assert.Equal(1, Time.timeScale);
        Drive(1);
        Assert.True(end.Race.Player.transform.position.z > z);

        Escape();
        Assert.NotNull(Object.FindObjectOfType<PauseM>());
        Assert.Equal(0, Time.timeScale);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PauseRestartsTheRaceOrGoesToTheGarage()
    {
        var end = Race();
        Engine.Run(() => end.PauseButton.clickMyButton());
        // Restarting and going to the garage both set timeScale to 1 before their scene loads. The
        // restart is complete when the track scene is active and RaceManager is ready to play.
        Engine.Run(() => Object.FindObjectOfType<PauseM>().restartLvl());
        Assert.Equal(1, Time.timeScale);
        Engine.Frames(1);
        RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE && RaceManager.ReadyToPlay, 20f);
        Assert.Null(Object.FindObjectOfType<PauseM>());

        Engine.Run(() => Object.FindObjectOfType<RaceUIPauseButton>().clickMyButton());
        Engine.Run(() => Object.FindObjectOfType<PauseM>().goToGarage());
        Assert.Equal(1, Time.timeScale);
        RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Loader.GARAGE_SCENE, 20f);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- 25. Save-me ----

    static void Crash() => Engine.Run(() => RaceManager.OnPlayerCrash());

    [Fact]
    public void SaveMeForGoldAddsTimeInATimedRaceAndIsOfferedOnce()
    {
        // A 3-second timed race with no lives ends by time: save-me opens with the time_is_over
        // title and the race counts as finished.
        var end = Race(GameType.Time, timeLimit: 3, lives: 0);
        var saveMe = end.Race.SaveMe;
        InputManager.IsGo = true;
        RunUntil(() => saveMe.gameObject.activeSelf, 5f);
        Assert.True(RaceManager.RaceFinished);
        Assert.Equal(Localizator.Get("time_is_over"), Get<Text[]>(saveMe, "titleFields")[0].text);
        int gold = ProfileData.Instance.PlayerData.PlayerGold;

        Engine.Run(() => saveMe.onClick_saveGold());
        // Paying with gold charges SaveMePrice once and reopens the race. After 1.6 seconds the
        // timer is above SaveMeAddTime minus 2, so the added time was granted.
        Assert.Equal(gold - GameData.Instance.GameDataBase.SaveMePrice.PriceCount, ProfileData.Instance.PlayerData.PlayerGold);
        Assert.False(saveMe.gameObject.activeSelf);
        Drive(1.6f);
        Assert.False(RaceManager.RaceFinished);
        Assert.True(end.Race.Score.Timer > GameData.Instance.GameDataBase.SaveMeAddTime - 2);

        // When the added time runs out, save-me is not offered again, gold is charged only the
        // once, and the finish screen follows.
        RunUntil(() => RaceManager.RaceFinished, GameData.Instance.GameDataBase.SaveMeAddTime + 1);
        Drive(6);
        Assert.False(saveMe.gameObject.activeSelf);
        Assert.Equal(gold - GameData.Instance.GameDataBase.SaveMePrice.PriceCount, ProfileData.Instance.PlayerData.PlayerGold);
        FinishShown(end);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SaveMeByAdOrFreeForPremiumContinuesWithoutAddedTime()
    {
        var end = Race();
        var saveMe = end.Race.SaveMe;
        Crash();
        Assert.True(saveMe.gameObject.activeSelf);
        Assert.Equal(Localizator.Get("crash"), Get<Text[]>(saveMe, "titleFields")[0].text);
        // Without premium, only the non-premium buttons show.
        Assert.False(Get<GameObject>(saveMe, "premButtonsContainer").activeSelf);

        // The ad save plays a rewardedVideo, keeps time stopped until about 1.6 seconds later and
        // adds no time limit, as the race was endless.
        Engine.Run(() => saveMe.onClick_saveAdv());
        Assert.Equal(new[] { "rewardedVideo" }, UnityEngine.Advertisements.Advertisement.Shown);
        Assert.Equal(0, Time.timeScale);
        Drive(1.6f);
        Assert.Equal(1, Time.timeScale);
        Assert.False(RaceManager.RaceFinished);
        Assert.Equal(0f, (float)typeof(ScoreManager).GetField("raceTimeLimit", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

        // With three premium units active, the premium buttons replace the others and the free
        // save costs no gold.
        ProfileData.Instance.PlayerData.ActivatePremium(3);
        int gold = ProfileData.Instance.PlayerData.PlayerGold;
        end = Race();
        saveMe = end.Race.SaveMe;
        Crash();
        Assert.True(Get<GameObject>(saveMe, "premButtonsContainer").activeSelf);
        Assert.False(Get<GameObject>(saveMe, "nonPremButtonsContainer").activeSelf);
        Engine.Run(() => saveMe.onClick_saveFreePrem());
        Drive(1.6f);
        Assert.False(RaceManager.RaceFinished);
        Assert.Equal(gold, ProfileData.Instance.PlayerData.PlayerGold);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DecliningSaveMeOrLettingItRunOutGoesToTheFinish()
    {
        var end = Race();
        Crash();
        // Declining save-me hides it and goes straight to the finish screen.
        Engine.Run(() => end.Race.SaveMe.onClick_continue());
        Assert.False(end.Race.SaveMe.gameObject.activeSelf);
        FinishShown(end);

        end = Race();
        Crash();
        // Left alone, save-me brings no finish screen at 4.5 seconds, but by 5.5 seconds it has
        // closed and the finish follows.
        Drive(4.5f);
        Assert.Null(Object.FindObjectOfType<Finish_UI>());
        Drive(1);
        Assert.False(end.Race.SaveMe.gameObject.activeSelf);
        FinishShown(end);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SaveMeInACampaignCheckpointRaceShowsTheCheckpointsToTheNextCup()
    {
        var quest = CheckpointMission();
        var config = quest.Config;
        config.timeLimit = 3;
        var race = StartRace(config, quest.CheckPointConfig, scene: r => Set(r.SaveMe, "completeQuestColor", Color.green));
        RunUntil(() =>
        {
            // The player's speed is forced to 25 on each poll, so the score passes 3 before time
            // runs out, while the first checkpoint is still unreached.
            race.Player.speedMS = 25;
            return race.SaveMe.gameObject.activeSelf;
        }, 5f);
        Assert.True(ScoreManager.Score > 3 && ScoreManager.CurrentCheckpointIndex == 0);
        var progress = Get<Text>(race.SaveMe, "campainProgress");
        // The campaign progress reads 0/1 and is not coloured as complete, since no checkpoint was
        // reached.
        Assert.Equal("0/1", progress.text);
        Assert.NotEqual(Color.green, progress.color);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- 26. Finish and rewards ----

    static readonly string EndlessKey = "_" + (int)TrafficMode.OneDirection + "_" + (int)GameType.Endless;

    /// <summary>An endless race driven for some seconds, crashed, save-me declined, and its finish screen shown.</summary>
    static End Finished(float seconds = 5)
    {
        var end = Race();
        InputManager.IsGo = true;
        Drive(seconds);
        Crash();
        Engine.Run(() => end.Race.SaveMe.onClick_continue());
        FinishShown(end);
        return end;
    }

    [Fact]
    public void FinishPaysMoneyAndExpKeepsTheBestScoreAndUploadsIt()
    {
        // After the finish, silver and exp rise by exactly the user reward, and the race score
        // becomes the best score and the uploaded score.
        StartGame();
        var player = ProfileData.Instance.PlayerData;
        int silver = player.PlayerSilver, exp = player.PlayerExp;

        var end = Finished();

        var rewards = Get<RaceRewards>(end.Finish, "raceRewards");
        int score = ScoreManager.Score;
        Assert.True(score > 0 && rewards.UserMoney > 0 && rewards.UserExp > 0);
        Assert.Equal(silver + rewards.UserMoney, player.PlayerSilver);
        Assert.Equal(exp + rewards.UserExp, player.PlayerExp);
        Assert.Equal(score, player.GetBestScore(GameType.Endless, TrafficMode.OneDirection));
        Assert.Equal(score.ToString(), Get<Text>(end.Score, "scoreField").text);
        Assert.Equal(rewards.totalMoney.ToString(), Get<Text>(end.Score, "moneyField").text);
        var uploaded = Server("leaderboard/" + FirebaseController.PlayerID + "/" + EndlessKey).ToObject<LeaderboardScoreData>();
        Assert.Equal(score, uploaded.Score);
        Escape();
        RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Loader.GARAGE_SCENE, 20f);
        // Only after returning to the garage is a single finish analytics event checked: it
        // carries the car, the mode, the score, the exp, the money and a positive time.
        var finish = UnityEngine.Analytics.Analytics.Events.Single(e => e.Key == "finish").Value;
        Assert.Equal(ProfileData.CurrentCar.Id, finish["carName"]);
        Assert.Equal("Endless", finish["mode"]);
        Assert.Equal(new object[] { score, rewards.UserExp, rewards.UserMoney }, new[] { finish["score"], finish["exp"], finish["money"] });
        Assert.True((int)finish["time"] > 0);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DoubleByAdIsPaidOnceAndPremiumTopsUpTheRest()
    {
        var end = Finished();
        var player = ProfileData.Instance.PlayerData;
        var rewards = Get<RaceRewards>(end.Finish, "raceRewards");
        int silver = player.PlayerSilver, exp = player.PlayerExp;

        var adv = Get<Button>(end.Score, "showAdvButton");
        // Two clicks play one ad and pay once. The payment is max(totalMoney, 500): with 320
        // earned, 500 is paid and the field shows 820; with 800 earned, 800 is paid and the field
        // shows 1600.
        Click(adv);
        Click(adv);
        Engine.Frames(2);
        Assert.Single(UnityEngine.Advertisements.Advertisement.Shown);
        int doubled = Mathf.Max(rewards.totalMoney, 500);
        Assert.Equal(silver + doubled, player.PlayerSilver);
        Assert.Equal((doubled + rewards.totalMoney).ToString(), Get<Text>(end.Score, "moneyField").text);

        // Setting premium twice tops up only once, by the premium total minus the normal total for
        // money and exp, and the premium button becomes non-interactive.
        PremiumController.SetPremium(1);
        PremiumController.SetPremium(1);
        Assert.Equal(silver + doubled + rewards.totalMoneyPrem - rewards.totalMoney, player.PlayerSilver);
        Assert.Equal(exp + rewards.totalExpPrem - rewards.totalExp, player.PlayerExp);
        Assert.False(Get<CanvasGroup>(end.Score, "premButton").GetComponent<Button>().interactable);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ARaceThatEarnedNoMoneyOffersAndPaysTheAdsMinimumInMoney()
    {
        // A race driven for 0 seconds earns no money, so the ad offer shows the 500 minimum and
        // pays it.
        var end = Finished(0);
        Assert.Equal(0, Get<RaceRewards>(end.Finish, "raceRewards").totalMoney);
        Assert.Equal("500", Get<Text>(end.Score, "advCashField").text);
        int silver = Player.PlayerSilver;
        Click(Get<Button>(end.Score, "showAdvButton"));
        Engine.Frames(2);
        Assert.Equal(silver + 500, Player.PlayerSilver);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ALowerScoreKeepsTheBestAndALevelUpPaysItsRewards()
    {
        StartGame();
        var player = ProfileData.Instance.PlayerData;
        // A best score of 1000000 outranks this race and must be kept. Exp one below the next
        // level's need makes the race's exp cause a level-up.
        player.SetBestScore(GameType.Endless, TrafficMode.OneDirection, 1000000);
        var next = GameData.Instance.GameDataBase.Levels[player.PlayerLevel + 1];
        player.PlayerExp = next.ExpToLevel - 1;
        int level = player.PlayerLevel, silver = player.PlayerSilver, gold = player.PlayerGold;

        var end = Finished();

        Assert.Equal(1000000, player.GetBestScore(GameType.Endless, TrafficMode.OneDirection));
        Assert.Equal(level + 1, player.PlayerLevel);
        var rewards = Get<RaceRewards>(end.Finish, "raceRewards");
        // Level rewards are summed from the next level's Reward list by money type: InGame entries
        // count as silver and Gold entries as gold.
        int levelSilver = next.Reward.Where(r => r.Type == GiftType.Money && r.SubIndex == (int)MoneyType.InGame).Sum(r => r.Value);
        int levelGold = next.Reward.Where(r => r.Type == GiftType.Money && r.SubIndex == (int)MoneyType.Gold).Sum(r => r.Value);
        Assert.Equal(silver + rewards.UserMoney + levelSilver, player.PlayerSilver);
        Assert.Equal(gold + levelGold, player.PlayerGold);
        var panel = Object.FindObjectOfType<LevelRewardsChecker>();
        Assert.NotNull(panel);
        Assert.Equal(levelGold.ToString(), Get<Text>(panel, "goldValue").text);
        // The level reward panel shows the gold paid, and levelRewardFlag is false afterwards.
        Assert.False(player.levelRewardFlag);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- 27. Race recording ----

    [Fact]
    public void RaceInputsAndTrafficAreSavedAsCompressedJson()
    {
        var end = Race();
        InputManager.IsGo = true;
        // Five seconds of gas, a spawned cortege, half a second of left turn and one more second,
        // then a crash, give a recording with known inputs.
        Drive(5);
        bool cortege = false;
        Engine.Run(() => cortege = TrafficManager.TryToSpawnCortege());
        Assert.True(cortege);
        InputManager.IsLeft = true;
        Drive(0.5f);
        InputManager.IsLeft = false;
        Drive(1);
        Crash();
        Engine.Frames(2);

        var file = System.IO.Directory.GetFiles(DataPath, "trackrecord-*.json").Single();
        var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<GameRecord>(System.IO.File.ReadAllText(file));
        // The file keeps its data compressed: data stays null until OnAfterDeserialize expands it.
        Assert.Null(saved.data);
        Assert.Equal(ScoreManager.Score, saved.score);
        Assert.Equal(ProfileData.Instance.PlayerData.IdCurrentCar, saved.carId);
        saved.OnAfterDeserialize();
        // About five seconds of gas give 300 to 350 entries at consecutive frame numbers, and half
        // a second of left turn gives 20 to 30. No brake was pressed, so that list is empty.
        Assert.InRange(saved.data.gasInput.Count, 300, 350);
        Assert.InRange(saved.data.turnLeftInput.Count, 20, 30);
        Assert.Empty(saved.data.breakInput);
        Assert.True(saved.data.gasInput.Select(i => i.f).SequenceEqual(Enumerable.Range(saved.data.gasInput[0].f, saved.data.gasInput.Count)));
        // The traffic saved is the cortege in order, all within 200 units behind the player's
        // final position.
        Assert.Equal(end.Race.Cortege.Select(c => c.carId), saved.data.trafficData.Select(t => t.id));
        Assert.All(saved.data.trafficData, t => Assert.True(t.pz > end.Race.Player.transform.position.z - 200));
        Assert.Empty(Engine.Exceptions);
    }

    // ---- 28. Rating prompt ----

    /// <summary>The garage's rating panel, built inactive as the scene holds it, its stars and mask set.</summary>
    static AssessmentPanel RatingPanel()
    {
        // The panel is built inactive so its start-up runs only after the five stars and mask
        // target are in place.
        var go = new GameObject("AssessmentPanel", typeof(RectTransform));
        go.SetActive(false);
        var panel = go.AddComponent<AssessmentPanel>();
        Set(panel, "Star", Enumerable.Range(0, 5).Select(i => new GameObject("Star" + i).AddComponent<Button>()).ToArray());
        Get<UnityEngine.UI.Extensions.SoftMaskScript>(panel, "Mask").target = new List<Graphic> { new GameObject("masked").AddComponent<Image>() };
        go.SetActive(true);
        return panel;
    }

    [Fact]
    public void FiveStarsOpenTheStorePageAndStopAsking()
    {
        var panel = RatingPanel();
        Engine.Frames(1);
        Engine.Run(() => AssessmentPanel.ShowRateFast());

        // Yes, then five stars, then Rate opens the Play Store page and hides the panel.
        // Afterwards ShowRateFast no longer shows it, and the panel is destroyed a frame later.
        Click(Get<Button>(panel, "Yes"));
        Click(Get<Button[]>(panel, "Star")[4]);
        Click(Get<Button>(panel, "Rate"));

        Assert.Contains(Application.OpenedUrls, u => u.Contains("play.google.com/store/apps/details"));
        Assert.False(panel.gameObject.activeSelf);
        AssessmentPanel.IsShowing = false;
        Engine.Run(() => AssessmentPanel.ShowRateFast());
        Assert.False(AssessmentPanel.IsShowing);
        Engine.Frames(1);
        Assert.True(panel == null);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FewerStarsDelayTheNextTenAsks()
    {
        var panel = RatingPanel();
        Engine.Frames(1);
        Engine.Run(() => AssessmentPanel.ShowRateFast());
        Click(Get<Button>(panel, "Yes"));
        Click(Get<Button[]>(panel, "Star")[2]);
        Click(Get<Button>(panel, "Rate"));

        // Three stars open no page. The next ten asks are skipped and the eleventh shows the panel
        // again.
        Assert.Empty(Application.OpenedUrls);
        AssessmentPanel.IsShowing = false;
        for (int i = 0; i < 10; i++)
        {
            AssessmentPanel.ShowRateFast();
            Assert.False(AssessmentPanel.IsShowing);
        }
        AssessmentPanel.ShowRateFast();
        Assert.True(AssessmentPanel.IsShowing);
        Assert.True(panel.gameObject.activeSelf);

        // Asked again, it starts from Yes and No, and five stars then open the store page once.
        Assert.True(Get<Button>(panel, "Yes").gameObject.activeSelf && Get<Button>(panel, "No").gameObject.activeSelf);
        Click(Get<Button>(panel, "Yes"));
        Click(Get<Button[]>(panel, "Star")[4]);
        Click(Get<Button>(panel, "Rate"));
        Assert.Single(Application.OpenedUrls);
    }
}
