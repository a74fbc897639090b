/*
 * Each test starts the game through OpenTournament or StartGame and then acts as the player would:
 * clicks are invoked inside Engine.Run, and waits use RunUntil and Engine.Frames. OpenTournament
 * adds the tournament's objects to the garage by hand and routes later scene loads through Build.
 * Through Build, the loading and race scenes get the tournament screen, race manager and finish
 * panel. Static state set by the helpers (loadingScreen, finished,
 * TournamentRaceManager.RecordForReading) is read by the tests. A server clock moved by SetClock
 * is put back in Dispose.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TournamentLeaderboard;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs 31-34: the tournament, from the garage's tournament panel through the race against a recorded
/// opponent to its finish, its quests, its leaderboard and the server's gifts.
/// </summary>
public class TournamentTests : World
{
    /// <summary>
    /// A property rather than a field, so every read sees the player's current QuestData object.
    /// </summary>
    static TournamentQuestData Quests => Player.QuestData;

    // 31. Tournament race

    [Fact]
    public void GoRacesAServerRecordDrivenByTheAiWithItsScoreShown()
    {
        // The rival's recorded score of 3000 is high enough that the opponent is still short of it
        // when the score is read at the end.
        var panel = OpenTournament(Rival(3000));
        int fuel = Player.FuelCount;

        Engine.Run(() => panel.ButtonPanel.GoButton.onClick.Invoke());
        // loadingScreen is the static that Build fills when the loading scene is built.
        RunUntil(() => loadingScreen != null && loadingScreen.gameObject.activeSelf);
        var opponentName = Get<Text>(loadingScreen, "rightCarPlayerName");
        // A longer limit of 20 is allowed for the race scene to become ready to play.
        RunUntil(() => RaceManager.ReadyToPlay, 20f);
        var ai = Object.FindObjectOfType<PlayerAI>();
        float start = ai.transform.position.z;
        // 600 frames is about ten seconds at the 60 frames per second the other waits assume,
        // which is enough for the AI car to move more than 50 units along z.
        Engine.Frames(600);

        Assert.Equal(fuel - 1, Player.FuelCount);
        // The config is expected to be Noonday even though the rival's record says Night, so the
        // record's track type does not choose the track.
        Assert.Equal(new RaceConfig(GameType.Time, TrafficMode.OneDirection, TrackType.Noonday, 60, 0), RaceManager.Config);
        Assert.Equal("Rival", opponentName.text);
        // Car 2 is the carId from the rival's record, so the AI drives the recorded car.
        Assert.Equal(2, ai.GetComponent<Car>().CarId);
        Assert.Equal("Rival", Get<Text>(Object.FindObjectOfType<OpponentCarUI>(), "playerNameField").text);
        Assert.True(ai.transform.position.z > start + 50);
        // While the player's car waits to respawn after a crash, the opponent's car does not count for the player.
        float distance = ScoreManager.DistanceTraveled;
        Engine.Run(() => RaceManager.OnPlayerCrash());
        Engine.Frames(60);
        Assert.Equal(distance, ScoreManager.DistanceTraveled);
        // The opponent's shown score follows the linear curve that Build gives
        // TournamentRaceManager. Partway through the race it must lie strictly between 0 and the
        // rival's 3000.
        Assert.InRange(int.Parse(Get<Text>(Object.FindObjectOfType<RaceGoalUI>(), "opponentScoreField").text), 1, 2999);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WithoutFuelGoOpensTheFuelPanelInsteadOfARace()
    {
        var panel = OpenTournament(Rival(3000));
        Player.FuelCount = 0;

        // With FuelCount at 0, the click must open the fuel panel and start no race.
        Engine.Run(() => panel.ButtonPanel.GoButton.onClick.Invoke());
        Engine.Frames(2);

        Assert.True(Object.FindObjectOfType<FuelPanel>().IsShow);
        Assert.NotEqual(5, PlayerPrefs.GetInt("LastTraceType"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnotherServerAnswerKeepsOneGoAndALeagueBelowOneShowsTheFirstLeague()
    {
        var panel = OpenTournament(Rival(3000));
        int fuel = Player.FuelCount;
        // A second tournament answer with league 0, for the same season and start time.
        var answer = new TournamentCompleteGameResponse { status = "success", league = 0, currentSeason = Quests.CurrentSeason, startTournamentTime = TournamentManager.Instance.startTime };

        Engine.Run(() => TournamentController.Instance.GetTournamentData(answer));
        // League 0 is below the first league, so the text falls back to the first league's name.
        Assert.Equal("Rookie league", panel.LeaguePanel.LeagueText.text);
        Engine.Run(() => panel.ButtonPanel.GoButton.onClick.Invoke());
        // Exactly one fuel is spent, so the second answer did not leave the Go button with a
        // second click action.
        Assert.Equal(fuel - 1, Player.FuelCount);
        Assert.Empty(Engine.Exceptions);
    }

    // 32. Tournament finish and quests

    [Fact]
    public void AWonRaceIsSentAndItsQuestRewardPaidThenTheNextQuestWaitsFourHours()
    {
        // The rival's score of 100 is below the player's 500, so this race is a win.
        var panel = OpenTournament(Rival(100));
        long silver = Player.PlayerSilver;
        Engine.Run(() => panel.ButtonPanel.GoButton.onClick.Invoke());
        RunUntil(() => RaceManager.ReadyToPlay);

        Engine.Run(() => ScoreManager.AddScore(500));
        Engine.Run(() => RaceManager.RaceOver(GameOverType.TimeOver));
        // Waits for the server's answer to the finish, which is when TournamentScore gets its
        // value.
        RunUntil(() => TournamentController.Instance.TournamentScore > 0);
        var finish = Object.FindObjectOfType<FinishTournament>();

        Assert.True(finish.WinPallete.activeSelf);
        // The 500 race points count as a win, and a win is worth 30 tournament points, as the
        // other tests also expect. That 30 is also the score stored under the player's server
        // entry.
        Assert.Equal(30, TournamentController.Instance.TournamentScore);
        Assert.Equal(30, (int)Server("tournament/" + FirebaseController.PlayerID)["score"]);
        Assert.Equal(1, Quests.subQuest);
        Assert.Equal(silver + 1000, Player.PlayerSilver);
        // The first sub-quest is done, so its reward of 1000 silver is paid and the quest goes
        // into its delay.
        Assert.Equal(QuestState.QUEST_IN_DELAY, Quests.currentState);

        Engine.Run(() => finish.Next.onClick.Invoke());
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.GARAGE_SCENE && Quests.NextQuestTime > 0);
        // 14400 s is four hours. The 10-second range allows for time passing between setting
        // NextQuestTime and reading it.
        Assert.InRange(Quests.NextQuestTime - NetworkTime.NowCached, 14390, 14400);
        Assert.Equal(0, Quests.currentQuest);
        // About two seconds pass, so the countdown has dropped below four hours and shows 03:59.
        Engine.Frames(130);
        Assert.StartsWith("03:59:", UITournament.Instance.RewardPanel.CounterRewardText.text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OnlyAWinCountsTowardTheQuest()
    {
        OpenTournament();

        // The player has 0 points against 1, so this is a defeat: no sub-quest progress and no
        // tournament points.
        Finish(Rival(1));
        Assert.True(finished.DefeatPallete.activeSelf);
        Assert.Equal(0, Quests.subQuest);
        Assert.Equal(0, TournamentController.Instance.TournamentScore);

        // Against a rival with 0, the player's own 0 counts as a win.
        Finish(Rival(0));
        Assert.True(finished.WinPallete.activeSelf);
        Assert.Equal(1, Quests.subQuest);
        Assert.Equal(30, TournamentController.Instance.TournamentScore);
    }

    [Fact]
    public void ASeasonRewardIsPaidOnceAtItsQuestCount()
    {
        OpenTournament();
        // With the counter at 2, the next finished quest makes it 3, the count at which the season
        // pays 10000 silver.
        Quests.currentSeasonQuestCounter = 2;
        long silver = Player.PlayerSilver;

        Finish(Rival(0));
        Assert.Equal(3, Quests.currentSeasonQuestCounter);
        Assert.Equal(silver + 1000 + 10000, Player.PlayerSilver);

        // The counter is put back to 2 and the quest reopened, so the same count of 3 is reached a
        // second time.
        Quests.currentSeasonQuestCounter = 2;
        Quests.subQuest = 0;
        Quests.currentState = QuestState.QUEST_IN_PROGRESS;
        Finish(Rival(0));
        // The quest's reward again, the season's reward not.
        Assert.Equal(silver + 1000 + 10000 + 1000, Player.PlayerSilver);

        // The season's reward map stays as loaded: its reward at six quests.
        Quests.currentSeasonQuestCounter = 6;
        long gold = Player.PlayerGold;
        // At six quests the loaded season's reward is 50 gold.
        Engine.Run(() => TournamentQuestController.Instance.RewardSeason());
        Assert.Equal(gold + 50, Player.PlayerGold);
    }

    [Fact]
    public void TheNextQuestOpensAfterItsDelayAndTheChainRestartsNextDay()
    {
        OpenTournament();
        // After a won quest the chain waits out its four-hour delay.
        Finish(Rival(0));
        Reopen();
        // The delay has not passed, so the quest index stays at 0.
        Assert.Equal(0, Quests.currentQuest);

        // Moving NextQuestTime back by the full 14400 s ends the delay, so the next reopen moves
        // to quest 1 and puts it in progress.
        Quests.NextQuestTime -= 14400;
        Reopen();
        Assert.Equal(1, Quests.currentQuest);
        Assert.Equal(QuestState.QUEST_IN_PROGRESS, Quests.currentState);

        // A chain time already in the past restarts the chain at quest 0 and moves NextChainTime
        // into the future.
        Quests.NextChainTime = NetworkTime.NowCached - 1;
        Reopen();
        Assert.Equal(0, Quests.currentQuest);
        Assert.True(Quests.NextChainTime > NetworkTime.NowCached);
    }

    [Fact]
    public void AChainRestartedAtTheDayBoundaryKeepsItsFirstQuestAndShowsItsReward()
    {
        OpenTournament();
        // The second quest's reward is a car.
        TournamentManager.Instance.DB.Seasons[0].League[0].RandomQuestChain[0].QuestChain[1].Reward[0] = new Reward { Type = GiftType.Car, SubIndex = 2 };
        Finish(Rival(0));
        // The day ends in 2 s, the delay of the next quest in 5 s.
        Quests.NextChainTime = NetworkTime.NowCached + 2;
        Quests.NextQuestTime = NetworkTime.NowCached + 5;
        // On reopen, the delayed second quest's car reward is what the panel shows.
        Reopen();
        var reward = UITournament.Instance.RewardPanel;
        Assert.True(reward._RawImage.gameObject.activeSelf);

        // 420 frames is about seven seconds, long enough to pass both the 2 s day end and the 5 s
        // quest delay.
        Engine.Frames(60 * 7);
        // The day boundary wins: the chain starts over at quest 0 in progress instead of moving on
        // to quest 1, and the panel shows the first quest's reward in the Image, not the car.
        Assert.Equal(0, Quests.currentQuest);
        Assert.Equal(QuestState.QUEST_IN_PROGRESS, Quests.currentState);
        Assert.True(reward._Image.gameObject.activeSelf);
        Assert.False(reward._RawImage.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheQuestGoalShownIsTheLoadedSeasons()
    {
        OpenTournament();
        var db = TournamentManager.Instance.DB;
        // A JSON round trip gives an independent copy of the season, so changing its condition
        // leaves the loaded season untouched.
        var earlier = Newtonsoft.Json.JsonConvert.DeserializeObject<Season>(Newtonsoft.Json.JsonConvert.SerializeObject(db.Seasons[0]));
        earlier.League[0].RandomQuestChain[0].QuestChain[0].Condition.Value = 9;
        db.Seasons = new[] { earlier, db.Seasons[0] };
        // The copy with a goal of 9 sits at index 0, and index 1, the unchanged season, is the
        // loaded one.
        db.LoadedSeason = 1;

        Reopen();
        // The goal shown is 1, the loaded season's, and not the 9 of season 0.
        Assert.Equal("0 / 1", UITournament.Instance.RewardPanel.CounterRewardText.text);
    }

    [Fact]
    public void ThePartnershipScreenShowsSeasonRewardsAndSellsTheSkipAndTheRefresh()
    {
        OpenTournament();
        Finish(Rival(0));
        Reopen();
        var panel = UITournament.Instance;
        Player.PlayerGold = 100;

        // This is the Button that Garage adds to the reward panel's image. Clicking it opens the
        // partnership screen.
        Engine.Run(() => panel.RewardPanel.PanelImage.GetComponent<Button>().onClick.Invoke());
        var partnership = panel.Parthnership;
        Assert.True(partnership.gameObject.activeSelf);
        // "10000" is the season reward paid at three quests in the season-reward test.
        Assert.Equal("10000", partnership.TournamentSlider.Lines[0].TextReward.text);
        var skip = partnership.T_QuestPanel.T_ParthnershipFrame[1].SkipButtonParts;
        Assert.True(skip.SkipButton.gameObject.activeSelf);

        Engine.Run(() => skip.SkipButton.onClick.Invoke());
        Engine.Run(() => PurchasePanel.Instance.onClick_yes());
        // The skip costs 10 gold (100 to 90). It ends the delay and puts quest 1 in progress.
        Assert.Equal(90, Player.PlayerGold);
        Assert.Equal(1, Quests.currentQuest);
        Assert.Equal(QuestState.QUEST_IN_PROGRESS, Quests.currentState);

        Quests.currentQuest = 2;
        Quests.subQuest = 3;
        // Quest 2 with sub-quest 3 is set so that UIUpdate shows the refresh button.
        Engine.Run(() => partnership.UIUpdate());
        Assert.True(partnership.T_DailyStatus.ThisUpdateButton.gameObject.activeSelf);
        Engine.Run(() => partnership.T_DailyStatus.ThisUpdateButton.onClick.Invoke());
        Engine.Run(() => PurchasePanel.Instance.onClick_yes());
        // The refresh costs 12 gold (90 to 78) and restarts the chain at quest 0.
        Assert.Equal(78, Player.PlayerGold);
        Assert.Equal(0, Quests.currentQuest);
        Assert.Empty(Engine.Exceptions);
    }

    // 33. Tournament leaderboard

    [Fact]
    public void TheLeaderboardShowsEachLeagueBestFirstWithMyPlaceMyRewardsAndTheSeasonCountdown()
    {
        var panel = OpenTournament();
        // 2 days 12.5 hours into the season: both countdowns show days and hours.
        SetClock(TournamentManager.Instance.startTime + 217800);
        Player.PlayerName = "Me";
        // The win gives the player 30 points in their own league.
        Finish(Rival(0));
        int season = TournamentManager.Instance.DataOnServer.currentSeason;
        ServerHolds("tournament/ann", new { name = "Ann", score = 50, league = 1, season, carId = 2, carRating = 1.1 });
        ServerHolds("tournament/bob", new { name = "Bob", score = 10, league = 1, season, carId = 1, carRating = 1.0 });
        ServerHolds("tournament/cid", new { name = "Cid", score = 120, league = 2, season, carId = 1, carRating = 1.4 });
        // League 10 gets 55 players scoring 1000 to 1054, all of them above everyone in leagues 1
        // and 2.
        for (int i = 0; i < 55; i++)
            ServerHolds("tournament/p" + i, new { name = "P" + i, score = 1000 + i, league = 10, season, carId = 1, carRating = 1.0 });
        // The garage's tournament button, whose timer and season texts are checked at the end.
        var button = Add<TournamentGarageButton>();
        var board = panel.LeaderboardPanel.GetComponent<TournamentLeaderboardPanel>();
        // League 2's block has no rewards dropdown.
        Set(Get<LeagueTitle[]>(board, "leaguesViews")[1], "rewardsContainer", null);

        // Opening the leaderboard reads every entry of the current season from the server.
        Engine.Run(() => panel.onClick_leaderboard());
        RunUntil(() => Get<GameObject>(board, "leaderboardContainer").activeSelf);
        Engine.Frames(60);

        string Shown(Component c, string field) => Get<Text>(c, field).text;
        // Blocks come in the order Leaderboard creates them (leagues 1, 2 and 10), and each keeps
        // only its active rows.
        var rows = panel.LeaderboardPanel.GetComponentsInChildren<LeagueTitle>().Select(l => Get<LeaderboardTableRow[]>(l, "rows").Where(r => r.gameObject.activeSelf).ToArray()).ToArray();
        string[] Lines(LeaderboardTableRow[] shown) => shown.Select(r => Shown(r, "place") + " " + Shown(r, "username") + " " + Shown(r, "score")).ToArray();
        // Places are counted across all leagues by score. The 55 league-10 players take places 1
        // to 55, then come Cid (120) at 56, Ann (50) at 57, the player (30) at 58 and Bob (10) at
        // 59.
        Assert.Equal(new[] { "57 Ann 50", "58 Me 30", "59 Bob 10" }, Lines(rows[0]));
        Assert.Equal(new[] { "56 Cid 120" }, Lines(rows[1]));
        // League 10's bottom block: the 50th best of its 55 players and those below.
        Assert.Equal(new[] { "50 P5 1005", "51 P4 1004", "52 P3 1003", "53 P2 1002", "54 P1 1001" }, Lines(rows[2]));
        // Only the player's own row, the second in league 1, gets the active strip.
        Assert.Same(TournamentLeaderboardPanel.ActiveStrip, Get<Image>(rows[0][1], "background").overrideSprite);
        Assert.Null(Get<Image>(rows[0][0], "background").overrideSprite);
        Assert.Equal("Rookie league", Shown(board, "leagueField"));
        Assert.Equal("30", Shown(board, "myLeaguePoints"));
        Assert.Equal("1000", Get<RewardView[]>(board, "myRewardsViews")[1].textField.text);
        Assert.Equal("Season ends in 4d 11h", Shown(board, "seasonTimerField"));
        Assert.Equal("Season ends in 4d 11h", Shown(button, "Timer"));
        // The season label shows currentSeason plus one.
        Assert.Equal("Season " + (season + 1), Shown(button, "Week"));
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AFailedLoadClosesTheLeaderboardAndHidesTheOverlay(bool leaderboardFails)
    {
        var panel = OpenTournament();
        // The overlay object gets a RectTransform, CanvasGroup and Image before its LoadingOverlay
        // component is added.
        var overlay = new GameObject("LoadingOverlay", typeof(RectTransform), typeof(CanvasGroup), typeof(Image)).AddComponent<LoadingOverlay>();
        int season = TournamentManager.Instance.DataOnServer.currentSeason;
        // An entry without a league that the server cannot read: of this season in the leaderboard, of the
        // last one as the player's own.
        ServerHolds("tournament/" + (leaderboardFails ? "broken" : FirebaseController.PlayerID), new { season = leaderboardFails ? season : season - 1 });

        Engine.Run(() => panel.onClick_leaderboard());
        // In both cases the failed read closes the leaderboard panel, and the overlay must no
        // longer be shown.
        RunUntil(() => !panel.LeaderboardPanel.activeSelf);
        Assert.False(overlay.IsShow);
    }

    // 34. Server gifts

    [Fact]
    public void AServerGiftIsAppliedShownAndRemoved()
    {
        StartGame();
        long silver = Player.PlayerSilver;
        string gift = "usersDynamicData/" + FirebaseController.PlayerID;
        // A gift with id 7 of 500 Money, placed under the player's own usersDynamicData entry.
        ServerHolds(gift, new { id = 7, Rewards = new[] { new { Type = "Money", SubIndex = 0, Value = 500 } } });

        var popup = RewardsPopup();

        Assert.Equal(silver + 500, Player.PlayerSilver);
        Assert.True(popup.IsShow);
        Assert.Equal("500", Get<Text[]>(popup, "textValueField")[0].text);
        // After the gift is applied, its server entry is deleted.
        Assert.Null(Server(gift));

        // The same gift again (already taken): not applied, only removed.
        ServerHolds(gift, new { id = 7, Rewards = new[] { new { Type = "Money", SubIndex = 0, Value = 500 } } });
        popup = RewardsPopup();
        Assert.Equal(silver + 500, Player.PlayerSilver);
        // Gift id 7 was already taken, so the popup stays hidden and the silver does not change,
        // but the entry is still deleted.
        Assert.False(popup.IsShow);
        Assert.Null(Server(gift));
        Assert.Empty(Engine.Exceptions);
    }

    // ---- helpers ----

    static RaceRecord Rival(int score) => new RaceRecord { playerId = "rival", playerName = "Rival", carId = 2, carK = 1.25f, ms = 150, ac = 105, c = 105, score = score, gameType = GameType.Time, trafficMode = TrafficMode.OneDirection, trackType = TrackType.Night, trackId = 2 };

    /// <summary>
    /// Records that SetClock was called, so Dispose knows the server clock must be put back.
    /// </summary>
    bool clockSet;

    /// <summary>Sets the server's clock to <paramref name="unixSeconds"/> (then running on) and lets the game's clock follow it.</summary>
    void SetClock(long unixSeconds)
    {
        clockSet = true;
        // The offset between the wanted time and now, for example +1000 s. The clock then keeps
        // running 1000 s ahead instead of standing still.
        var shift = System.DateTimeOffset.FromUnixTimeSeconds(unixSeconds).UtcDateTime - System.DateTime.UtcNow;
        StandIn.Backend.Clock = () => System.DateTime.UtcNow + shift;
        // Passing true makes NetworkTime fetch the time again instead of keeping its cached value.
        Engine.Run(() => NetworkTime.GetCurrent(true));
        // Waits until the game's cached time is within 5 s of the wanted time.
        RunUntil(() => System.Math.Abs(NetworkTime.NowCached - unixSeconds) < 5);
    }

    public override void Dispose()
    {
        // The game's cached time is moved back to real time first. SetClock leaves Clock with an
        // offset near zero, and the next line then makes Clock exactly UtcNow.
        if (clockSet)
            SetClock(System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        StandIn.Backend.Clock = () => System.DateTime.UtcNow;
        base.Dispose();
    }

    /// <summary>
    /// Holds the last panel that Finish created, which the tests read after Finish returns.
    /// </summary>
    static FinishTournament finished;

    /// <summary>The finish of a tournament race against <paramref name="rival"/> with no points of the player's own, until the server answers.</summary>
    static void Finish(RaceRecord rival)
    {
        // The finish panel compares against this record, so it must be set before the panel is
        // created.
        TournamentRaceManager.RecordForReading = rival;
        // FinishPrefab builds and registers a new prefab on each call, and this instantiates it.
        Engine.Run(() => finished = Object.Instantiate(FinishPrefab()).GetComponent<FinishTournament>());
        // IsWin decides which palette must become active, and it does so only after the server's
        // answer.
        RunUntil(() => Get<bool>(finished, "IsWin") ? finished.WinPallete.activeSelf : finished.DefeatPallete.activeSelf);
        // The panel is destroyed so that the next call to Finish starts from a new one.
        Object.Destroy(finished.gameObject);
    }

    /// <summary>
    /// The garage's rewards popup, as a new run of the program first shows it (its check is made once a run),
    /// until the server's gift has been checked.
    /// </summary>
    static TournamentRewardsPanel RewardsPopup()
    {
        // The popup checks the server gift only once per run. Clearing the private static flag
        // lets each call check again.
        typeof(TournamentRewardsPanel).GetField("alreadyChecked", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        var go = new GameObject("TournamentRewardsPanel", typeof(RectTransform));
        // The object stays inactive while the component's fields are set. Unity runs the
        // component's start-up code only when the object becomes active on SetActive(true).
        go.SetActive(false);
        var popup = go.AddComponent<TournamentRewardsPanel>();
        // Two slots, each with a "Value" text and an "Icon" image, filling the popup's value and
        // image arrays.
        var slots = Enumerable.Range(0, 2).Select(i => new GameObject("Slot" + i, typeof(RectTransform))).ToArray();
        foreach (var slot in slots) slot.transform.SetParent(go.transform, false);
        Set(popup, "textValueField", slots.Select(s => Child<Text>(s, "Value")).ToArray());
        Set(popup, "imageValueField", slots.Select(s => Child<Image>(s, "Icon")).ToArray());
        string gift = "usersDynamicData/" + FirebaseController.PlayerID;
        go.SetActive(true);
        // Waits up to 5 for the gift entry to disappear from the server. Both outcomes, applied or
        // already taken, delete it.
        RunUntil(() => Server(gift) == null, 5f);
        // Two more frames let the popup finish showing or stay hidden.
        Engine.Frames(2);
        return popup;
    }

    /// <summary>Back to the garage's main screen and into the tournament again.</summary>
    static void Reopen()
    {
        // The Back button returns to the garage's main screen.
        Engine.Run(() => UIPanelController.Instance.Back.onClick.Invoke());
        // The click's frame ends, and the panel with it.
        Engine.Frames(1);
        // The tournament is chosen again, and the wait ends once the controller reports it active.
        Engine.Run(() => MapSelectionUI.ChooseTournament());
        RunUntil(() => TournamentController.Instance.IsActiveTournament);
    }

    // ---- the scenes (the tournament's parts of the garage, loading and race scenes) ----

    /// <summary>
    /// Starts the game to the garage of a level-4 player with the tournament's parts, the server holding a rival's
    /// record, and opens the tournament as its mode button does.
    /// </summary>
    static UITournament OpenTournament(RaceRecord rival = null)
    {
        ServerHolds("currentVersionAndroid", Application.version);
        // The rival's record is stored only when one is given. Tests that call Finish set
        // TournamentRaceManager.RecordForReading directly.
        if (rival != null) ServerHolds("records/rival", rival);
        StartGame();
        RaceWorld.RegisterPrefabs();
        // StartGame has already built the first garage, so Build only affects later loads: the
        // return to the garage, the loading scene and the race scene.
        SceneManager.Builder = Build;
        // The GameManager object, kept across scenes, holds the tournament's controller and quest data.
        var managers = GameManager.Instance.gameObject;
        // The checks keep a second controller or TempPlayerDB from being added if the object
        // already has one.
        if (managers.GetComponent<TournamentController>() == null) managers.AddComponent<TournamentController>();
        if (managers.GetComponent<TempPlayerDB>() == null) managers.AddComponent<TempPlayerDB>();
        // The player's level is set to the level that MapSelectionUI uses to unlock the
        // tournament.
        Player.PlayerLevel = MapSelectionUI.leagueLevelLock;
        // What a new run of the program starts with.
        RaceManager.ReadyToPlay = false;
        UIPanelController.StartState = GarageStartState.Main;
        // Adds the tournament's parts to the garage that is already loaded.
        Garage();
        // Two frames let the new garage objects start before the tournament is chosen.
        Engine.Frames(2);
        Engine.Run(() => MapSelectionUI.ChooseTournament());
        RunUntil(() => TournamentController.Instance.IsActiveTournament);
        return UITournament.Instance;
    }

    /// <summary>
    /// Creates a named child under parent, keeping its local position (SetParent with false), and
    /// returns the new component of the given type.
    /// </summary>
    static Component Part(GameObject parent, string name, System.Type type)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent(type);
    }

    /// <summary>
    /// The elements of a list the scene fills: each a group of its own holding a part for each of its fields
    /// (a nested [Serializable] class filled the same way).
    /// </summary>
    static T[] Parts<T>(GameObject parent, int count) => Enumerable.Range(0, count).Select(i => (T)Filled(typeof(T), Child<RectTransform>(parent, typeof(T).Name + i).gameObject)).ToArray();

    /// <summary>
    /// Creates an instance of type and gives its public fields objects under group. A GameObject
    /// field gets a child named after the field. A Component field gets a child holding that
    /// component. A nested [Serializable] class is filled from the same group, so its parts become
    /// siblings of the outer ones. An array gets an empty array. Other fields keep their defaults.
    /// The type needs a parameterless constructor for Activator.CreateInstance.
    /// </summary>
    static object Filled(System.Type type, GameObject group)
    {
        object o = System.Activator.CreateInstance(type);
        foreach (var f in type.GetFields())
            if (f.FieldType == typeof(GameObject))
                f.SetValue(o, Child<RectTransform>(group, f.Name).gameObject);
            else if (typeof(Component).IsAssignableFrom(f.FieldType))
                f.SetValue(o, Part(group, f.Name, f.FieldType));
            else if (f.FieldType.IsClass && f.FieldType.IsDefined(typeof(System.SerializableAttribute), false))
                f.SetValue(o, Filled(f.FieldType, group));
            else if (f.FieldType.IsArray)
                f.SetValue(o, System.Array.CreateInstance(f.FieldType.GetElementType(), 0));
        return o;
    }

    /// <summary>The garage: the car podium, the main panel, its popups, and the tournament panel's prefab.</summary>
    static void Garage()
    {
        Object.FindObjectOfType<AudioController>().music = new[] { new AudioClip(), new AudioClip() };
        // Registered as "UI/Panel[Tournament]" so that loading that resource returns this object
        // with its UITournament.
        var panel = new GameObject("Panel[Tournament]", typeof(RectTransform));
        Resources.Register("UI/Panel[Tournament]", panel);
        var ui = panel.AddComponent<UITournament>();
        // The partnership test clicks this Button to open the partnership screen.
        ui.RewardPanel.PanelImage.gameObject.AddComponent<Button>();
        var parth = new GameObject("Parthnership", typeof(RectTransform));
        parth.transform.SetParent(panel.transform, false);
        // The partnership screen starts hidden until the reward panel's image is clicked.
        parth.SetActive(false);
        ui.Parthnership = parth.AddComponent<UIParthnership>();
        ui.Parthnership.TournamentSlider.Slider = Child<CustomSlider>(parth, "Slider");
        ui.Parthnership.TournamentSlider.Lines = Parts<UIParthnership.T_Slider.Line>(parth, 4);
        ui.Parthnership.T_QuestPanel.T_ParthnershipFrame = Parts<UIParthnership.QuestPanel.ParthnershipFrame>(parth, 3);
        ui.LeaderboardPanel = Leaderboard(panel);

        new GameObject("TournamentCamera") { tag = "TournamentCamera" }.AddComponent<Camera>();
        new GameObject("Loader").AddComponent<Loader>();
        new GameObject("Spawn").AddComponent<Spawn>();
        // The garage controller stays inactive until every garage counter has a Text body, so it
        // starts up with them filled.
        var garage = new GameObject("UIPanelController", typeof(RectTransform));
        garage.SetActive(false);
        garage.AddComponent<Canvas>();
        var controller = garage.AddComponent<UIPanelController>();
        foreach (var counter in controller.GarageCounters)
            counter.body = new GameObject(counter.ID).AddComponent<Text>();
        garage.SetActive(true);
        // The purchase panel is used by the skip and refresh purchases, and the fuel panel by the
        // no-fuel test.
        Ui<PurchasePanel>();
        Ui<FuelPanel>();
    }

    /// <summary>
    /// The tournament panel's leaderboard (inactive until opened): a scrolled list of league blocks (leagues 1 and 2),
    /// each with its rewards and rows, and the player's own league, points and rewards.
    /// </summary>
    static GameObject Leaderboard(GameObject panel)
    {
        var go = new GameObject("Leaderboard", typeof(RectTransform));
        go.transform.SetParent(panel.transform, false);
        // Inactive until opened. The leaderboard test waits for its container to become active.
        go.SetActive(false);
        var board = go.AddComponent<TournamentLeaderboardPanel>();
        Set(board, "myRewardsViews", Parts<RewardView>(go, 3));
        var container = Get<GameObject>(board, "leaderboardContainer");
        var scroll = Child<ScrollRect>(container, "Scroll");
        var list = Child<CustomLayoutImproved>(scroll.gameObject, "Content");
        // Three league blocks in the order 1, 2, 10. The leaderboard test reads its row arrays in
        // this same order.
        Set(board, "leaguesViews", new[] { 1, 2, 10 }.Select(id =>
        {
            var block = new GameObject("League" + id, typeof(RectTransform));
            block.transform.SetParent(list.transform, false);
            block.AddComponent<CustomLayoutImproved>();
            var rewards = Child<RewardsContainer>(block, "Rewards");
            Set(rewards, "rewardViews", Parts<RewardView>(rewards.gameObject, 3));
            var body = Child<CustomLayoutImproved>(block, "Body");
            var league = block.AddComponent<LeagueTitle>();
            league.leagueId = id;
            Set(league, "rewardsContainer", rewards);
            // Five rows per block, which is why league 10 shows only five of its players.
            Set(league, "rows", Enumerable.Range(0, 5).Select(i => Child<LeaderboardTableRow>(body.gameObject, "Row" + i)).ToArray());
            return league;
        }).ToArray());
        return go;
    }

    /// <summary>
    /// Set when Build makes the loading scene, and read by the race test to check the opponent's
    /// name.
    /// </summary>
    static TournamentLoadingScreen loadingScreen;

    /// <summary>The tournament's finish panel as its prefab holds it: the two players' palettes and the league slider.</summary>
    static GameObject FinishPrefab()
    {
        var go = new GameObject("FinishTournament", typeof(RectTransform));
        // Each call registers the new object under "UI/FinishTournament", replacing any earlier
        // one.
        Resources.Register("UI/FinishTournament", go);
        var finish = go.AddComponent<FinishTournament>();
        // Two palettes, matching the two players of a finish.
        finish.Palletes = Parts<FinishTournament.PlayerPallete>(go, 2);
        finish.tournamentSlider._tournamentSlider = Child<CustomSlider>(go, "Slider");
        return go;
    }

    /// <summary>The garage; the loading scene with its tournament screen; the race scene with its tournament race manager and finish panel.</summary>
    static void Build(string scene)
    {
        if (scene == Loader.GARAGE_SCENE)
        {
            // The garage needs only the tournament's parts. Nothing from RaceWorld is built for
            // it.
            Garage();
            return;
        }
        if (scene == Loader.TRACK1_SCENE)
            RaceWorld.Current = null;
        RaceWorld.Build(scene);
        if (scene == Loader.LOADING_SCENE)
        {
            var screen = new GameObject("TournamentLoadingScreen", typeof(RectTransform));
            // The screen stays inactive while its arrays are set: three detail images and four
            // car-number texts for each side.
            screen.SetActive(false);
            var s = loadingScreen = screen.AddComponent<TournamentLoadingScreen>();
            foreach (var name in new[] { "leftDetails", "rightDetails" })
                Set(s, name, Enumerable.Range(0, 3).Select(i => Child<Image>(screen, name + i)).ToArray());
            foreach (var name in new[] { "leftCarNumbers", "rightCarNumbers" })
                Set(s, name, Enumerable.Range(0, 4).Select(i => Child<Text>(screen, name + i)).ToArray());
            // The Loader uses this screen for tournament races.
            Set(Loader.Instance, "tournamentScreen", s);
        }
        else if (scene == Loader.TRACK1_SCENE)
        {
            var manager = new GameObject("TournamentRaceManager");
            // The manager is inactive until its opponentScoreCurve is set, so it becomes active
            // with the linear 0-to-1 curve already in place.
            manager.SetActive(false);
            var m = manager.AddComponent<TournamentRaceManager>();
            Set(m, "opponentScoreCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            manager.SetActive(true);
            // The race scene's FinishUICreator gets the tournament finish prefab built by
            // FinishPrefab.
            Set(Object.FindObjectOfType<FinishUICreator>(), "finishPrefabTournamentMode", FinishPrefab());
        }
    }
}
