using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 35 (classic leaderboard) and 36 (contracts).</summary>
public class ContractsLeaderboardTests : World
{
    // The leaderboard screen's default (third) mode button: two-way Time.
    const string Board = "_1_0";

    [Fact]
    public void LeaderboardShowsTheTop100BestFirstWithCupsAndMyRow()
    {
        StartGame();
        // Player i is named "p" + i and scores 10 * (i + 1), so p0 has 10 and p119 has 1200.
        ServerHolds("leaderboard", Enumerable.Range(0, 120).ToDictionary(i => "p" + i, i => Row("p" + i, 10 * (i + 1))));
        // 1185 falls between p118 (1190) and p117 (1180), so the local player should rank third.
        SaveScore(1185);

        var screen = Leaderboard();

        var rows = Rows(screen);
        Assert.Equal(100, rows.Count(r => r.gameObject.activeSelf));
        // The expected order is p119 (1200), p118 (1190), Player (1185), p117 (1180).
        Assert.Equal(new[] { "p119", "p118", "Player", "p117" }, rows.Take(4).Select(r => Text(r, "username")));
        // First place shows a cup instead of its place number, while place 4 shows "4" and no cup.
        Assert.True(Get<Image>(rows[0], "cup").gameObject.activeSelf);
        Assert.False(Get<Text>(rows[0], "place").gameObject.activeSelf);
        Assert.Equal("4", Text(rows[3], "place"));
        Assert.False(Get<Image>(rows[3], "cup").gameObject.activeSelf);
        // Only the local player's row at index 2 gets the activeStrip background, and its
        // neighbours keep no override sprite.
        Assert.Equal(screen.activeStrip, Get<Image>(rows[2], "background").overrideSprite);
        Assert.Null(Get<Image>(rows[1], "background").overrideSprite);
        // Row index 99 is the 99th other player from the top, counting from p119, which is p21,
        // and p21 scores 10 * 22 = 220.
        Assert.Equal("220", Text(rows[99], "score"));
        // The separate row below the table stays hidden while the local player is inside the top
        // 100.
        Assert.False(Get<LeaderboardTableRow>(Get<LeaderboardTable>(screen, "table"), "playerRow").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MyPlacePast100IsShownBelowTheTable()
    {
        StartGame();
        ServerHolds("leaderboard", Enumerable.Range(0, 120).ToDictionary(i => "p" + i, i => Row("p" + i, 10 * (i + 1))));
        // The board's count is set to 1000 entries, which lets the screen compute a place far
        // beyond the table.
        ServerHolds("leaderboard_counts/" + Board, 1000);
        // 15 beats only p0's 10, so the local player ranks below the top 100.
        SaveScore(15);

        var screen = Leaderboard();

        var mine = Get<LeaderboardTableRow>(Get<LeaderboardTable>(screen, "table"), "playerRow");
        Assert.True(mine.gameObject.activeSelf);
        Assert.Equal("Player", Text(mine, "username"));
        Assert.True(int.Parse(Text(mine, "place")) > 100);
        // The local player must appear only in the row below the table, never among the 100 rows.
        Assert.DoesNotContain(Rows(screen).Where(r => r.gameObject.activeSelf), r => Text(r, "username") == "Player");
    }

    [Fact]
    public void ALowerScoreDoesNotReplaceTheBest()
    {
        StartGame();
        SaveScore(500);
        // 300 is lower than the stored 500, so the stored best must stay 500.
        SaveScore(300);
        Assert.Equal(500, (int)Server("leaderboard/" + FirebaseController.PlayerID + "/" + Board)["Score"]);
        // 800 beats the best and replaces it, and the username is written along with the score.
        SaveScore(800);
        Assert.Equal(800, (int)Server("leaderboard/" + FirebaseController.PlayerID + "/" + Board)["Score"]);
        Assert.Equal("Player", (string)Server("leaderboard/" + FirebaseController.PlayerID + "/" + Board)["Username"]);
    }

    [Fact]
    public void ContractStartsWithTheChosenCarAndItsFuel()
    {
        StartGame();
        // One unit of contract fuel is enough, because every contract from Contract costs
        // ContractFuel = 1.
        OwnsTwoCars(contractFuel: 1);
        ServerBoard(Contract("a", 1, "Available"), Contract("b", 2, "Available"), Contract("c", 6, "Available"));

        var farm = ContractsScreen();
        Assert.Equal(new[] { "a", "b", "c" }, farm.Quests.Keys.OrderBy(k => k));
        // Each of the three contracts must get its own board slot.
        Assert.Equal(3, Player.ContractPlaces.Values.Distinct().Count());
        // Each card is parented to the DummyQuests child whose index is that contract's slot in
        // ContractPlaces.
        Assert.All(farm.Quests, q => Assert.Same(farm.DummyQuests.GetChild(Player.ContractPlaces[q.Key]), q.Value.transform.parent));

        var selector = Briefing(farm, "a");
        Assert.True(farm.PanelBriefing.Panel.activeSelf);
        // Choosing car 3 is possible because OwnsTwoCars rented it.
        Click(Frame(selector, 3));
        // The expected chance is round(100 * stars / 2), where 2 matches the TargetRating that
        // Contract sets.
        Assert.Equal(string.Format(Localizator.Get("contract_chanse") + "%", Mathf.RoundToInt(100 * Player.CarsFixed["car_3"].Stars / 2)), selector.Selector.ChanceText.text);
        Click(selector.Selector.StartButton);
        // The skip button appears once the contract is running, so the test waits for it.
        RunUntil(() => selector.Selector.SkipButton.gameObject.activeSelf);

        // Starting spends the single unit of fuel, leaving 1 - 1 = 0.
        Assert.Equal(0, Player.ContractFuel);
        Assert.True(Player.CarsFixed["car_3"].IsContract);
        Assert.False(Player.CarsFixed["car_1"].IsContract);
        // Cars in progress are keyed by the contract's numeric Id ("1"), not by its board key
        // ("a").
        Assert.Equal(new[] { 3 }, Player.ContractInProgressCars["1"]);
        Assert.Equal("InProgress", (string)Server("contracts/" + FirebaseController.PlayerID + "/a/_state"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AContractCannotStartWithoutItsFuel()
    {
        StartGame();
        OwnsTwoCars(contractFuel: 0);
        ServerBoard(Contract("a", 1, "Available"), Contract("b", 2, "Available"), Contract("c", 6, "Available"));
        var selector = Briefing(ContractsScreen(), "a");
        Click(Frame(selector, 3));

        // With zero fuel the start button is disabled, and a forced click must leave the server
        // state and the car untouched.
        Assert.False(selector.Selector.StartButton.interactable);
        Click(selector.Selector.StartButton);
        Engine.Frames(60);
        Assert.Equal("Available", (string)Server("contracts/" + FirebaseController.PlayerID + "/a/_state"));
        Assert.False(Player.CarsFixed["car_3"].IsContract);
    }

    [Fact]
    public void AStartTheBackEndRefusesGivesTheScreenBack()
    {
        StartGame();
        OwnsTwoCars(contractFuel: 1);
        ServerBoard(Contract("a", 1, "Available"), Contract("b", 2, "Available"), Contract("c", 6, "Available"));
        var selector = Briefing(ContractsScreen(), "a");
        Click(Frame(selector, 3));

        // Started meanwhile on another device.
        ServerHolds("contracts/" + FirebaseController.PlayerID + "/a/_state", "InProgress");
        Click(selector.Selector.StartButton);
        Engine.Frames(60);
        // A refused start must take down the loading overlay and leave fuel and car as they were.
        Assert.False(Overlay);
        Assert.Equal(1, Player.ContractFuel);
        Assert.False(Player.CarsFixed["car_3"].IsContract);
    }

    [Fact]
    public void TheBriefingListsACarBoughtSinceAndClosesForACompletedContract()
    {
        StartGame();
        OwnsTwoCars(contractFuel: 0);
        ServerBoard(Contract("a", 1, "Available"), Contract("b", 2, "Available"), Contract("c", 6, "Available"));
        var farm = ContractsScreen();
        var selector = Briefing(farm, "a");
        // The panel is hidden by hand so that the next Briefing call opens it again.
        farm.PanelBriefing.Panel.SetActive(false);

        // car_4 is rented only after the first briefing, so the reopened briefing must rebuild its
        // car list.
        Player.CarsFixed["car_4"].UpdateRentData(RentType.FULL);
        // The returned selector is ignored because Briefing always returns the same shared
        // CarSelector that selector already points to.
        Briefing(farm, "b");
        // The new car gets a usable frame, and the scroll now lists three cars.
        Assert.True(Frame(selector, 4).interactable);
        Assert.Equal(3, selector.AllCarsScroll.content.childCount);

        // Feeding the selector a Completed state for its contract must close it.
        Engine.Run(() => selector.UpdateBriefing(Contract("b", 2, "Completed").ToObject<ContractQuest>()));
        Engine.Frames(30);
        Assert.False(selector.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SkippedContractIsPaidAndItsCarFreed()
    {
        StartGame();
        OwnsTwoCars(contractFuel: 0);
        // Contract Id 1 is recorded as running with car 3, which matches the InProgress contract
        // "a" seeded next.
        Player.ContractInProgressCars = new Dictionary<string, int[]> { ["1"] = new[] { 3 } };
        // Passing car 3 gives the contract a launch time of now, and TimeToComplete 5400 s is
        // 1:30:00.
        ServerBoard(Contract("a", 1, "InProgress", 3), Contract("b", 2, "Available"), Contract("c", 6, "Available"));
        int silver = Player.PlayerSilver, gold = Player.PlayerGold;

        var farm = ContractsScreen();
        Assert.True(Player.CarsFixed["car_3"].IsContract);
        var selector = Briefing(farm, "a");
        Engine.Frames(30);
        // A moment after launch, 1:30:00 has counted down into 01:29:xx on both the briefing and
        // the card.
        Assert.StartsWith("01:29:", selector.Selector.TimeInProgress.text);
        Assert.StartsWith("01:29:", farm.Quests["a"]._quest.TimeText.text);

        Click(selector.Selector.SkipButton);
        // Confirms the purchase popup that the skip button opens.
        Engine.Run(PurchasePanel.Instance.onClick_yes);
        RunUntil(() => RewardPanel.Instance.IsShow);

        // Skipping costs PriceToSkip (5 gold) and pays the Reward Value (2000 silver).
        Assert.Equal(gold - 5, Player.PlayerGold);
        Assert.Equal(silver + 2000, Player.PlayerSilver);
        Assert.False(Player.CarsFixed["car_3"].IsContract);
        Assert.False(Player.ContractInProgressCars.ContainsKey("1"));
        Assert.False(Player.ContractPlaces.ContainsKey("a"));
        // A skipped contract is removed from the server, from the slots and from the cars in
        // progress, and its car is freed.
        Assert.Null(Server("contracts/" + FirebaseController.PlayerID + "/a"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SwitchIsChargedOnlyWithTheMoneyAndTheBackEndsSuccess()
    {
        StartGame();
        OwnsTwoCars(contractFuel: 0);
        ServerBoard(Contract("a", 1, "Available"), Contract("b", 2, "Available"), Contract("c", 6, "Available"));
        var farm = ContractsScreen();
        int slot = Player.ContractPlaces["a"];
        var selector = Briefing(farm, "a");

        // 4 gold is one short of the 5-gold price, so the switch must charge nothing and leave the
        // contract on the server.
        Player.PlayerGold = 4;
        Switch(selector);
        Assert.Equal(4, Player.PlayerGold);
        Assert.NotNull(Server("contracts/" + FirebaseController.PlayerID + "/a"));

        Player.PlayerGold = 20;
        Switch(selector);
        // Waits until "a" is gone, the board has been refilled to three and the selector shows
        // another contract.
        RunUntil(() => !farm.Quests.ContainsKey("a") && farm.Quests.Count == 3 && selector.contract?._id != "a");
        // The successful switch costs 20 - 15 = 5 gold.
        Assert.Equal(15, Player.PlayerGold);
        Assert.Null(Server("contracts/" + FirebaseController.PlayerID + "/a"));
        string next = selector.contract._id;
        // The replacement contract takes over the slot that "a" held.
        Assert.Equal(slot, Player.ContractPlaces[next]);

        // Started meanwhile on another device: the back-end refuses the switch.
        ServerHolds("contracts/" + FirebaseController.PlayerID + "/" + next + "/_state", "InProgress");
        Switch(selector);
        // A refused switch keeps the gold and the contract and must not leave the overlay up.
        Assert.Equal(15, Player.PlayerGold);
        Assert.True(farm.Quests.ContainsKey(next));
        Assert.False(Overlay);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASwitchWhoseReloadBringsTwoNewContractsOpensThem()
    {
        StartGame();
        OwnsTwoCars(contractFuel: 0);
        ServerBoard(Contract("a", 1, "Available"), Contract("b", 2, "Available"), Contract("c", 6, "Available"));
        var farm = ContractsScreen();
        var selector = Briefing(farm, "a");

        // Taken off the board meanwhile, so the reload after the switch fills two places.
        ServerHolds("contracts/" + FirebaseController.PlayerID + "/c", null);
        Switch(selector);
        RunUntil(() => !farm.Quests.ContainsKey("a") && selector.contract?._id != "a");
        Engine.Frames(30);
        Assert.Equal(3, farm.Quests.Count);
        // Once both new contracts are in, the selector must have left its switching state.
        Assert.False(selector.IsSwitch);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// True while any LoadingOverlay object exists in the scene.
    /// </summary>
    static bool Overlay => UnityEngine.Object.FindObjectOfType<LoadingOverlay>() != null;

    static void OwnsTwoCars(int contractFuel)
    {
        // Level 4 and a fully rented car_3 give the player a second car next to car_1, the current
        // car that ContractsScreen sets.
        Player.PlayerLevel = 4;
        Player.CarsFixed["car_3"].UpdateRentData(RentType.FULL);
        Player.ContractFuel = contractFuel;
    }

    static void Switch(ContractCarSelector selector)
    {
        // Clicks switch and confirms the purchase popup, then runs 30 frames; it does not wait for
        // the back-end, so callers wait or assert as they need.
        Click(selector.Selector.SwitchButton);
        Engine.Run(PurchasePanel.Instance.onClick_yes);
        Engine.Frames(30);
    }

    /// <summary>
    /// Milliseconds since the Unix epoch, taken once when the class loads, which is the unit the
    /// contract times use.
    /// </summary>
    static readonly long Now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

    /// <summary>A contract as the back-end keeps it on a player's board (1.5 hours to complete; a running one started now).</summary>
    static JObject Contract(string key, int id, string state, params int[] cars) => JObject.FromObject(new
    {
        Id = id, CarsForContract = 1, TargetRating = 2, ContractFuel = 1, PriceToSkip = new { MoneyType = "Gold", PriceCount = 5 },
        ContractLifeTime = 86400, TimeToComplete = 5400, ContractCondition = new { minLevel = 0, minBestCar = 0, minCountCars = 1 },
        Reward = new { Type = "Money", SubIndex = 0, Value = 2000 },
        _id = key, _state = state, _startTime = Now, _launchTime = cars.Length > 0 ? (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds : 0,
        _won = 0, _carsIds = cars, _carsRatings = cars.Select(c => 5f)
    });

    /// <summary>
    /// Replaces the player's whole board with the given contracts, each keyed by its _id.
    /// </summary>
    static void ServerBoard(params JObject[] contracts) => ServerHolds("contracts/" + FirebaseController.PlayerID, contracts.ToDictionary(c => (string)c["_id"], c => (object)c));

    /// <summary>Taps the contract's card and runs until its briefing is shown.</summary>
    static ContractCarSelector Briefing(Farm.Code.FarmController farm, string contract)
    {
        Click(farm.Quests[contract]._quest.ContractButton);
        // Waits until the shared selector holds this contract; a second call on the same farm
        // reuses the same object.
        RunUntil(() => farm.CarSelector.contract != null && farm.CarSelector.contract._id == contract);
        return farm.CarSelector;
    }

    /// <summary>
    /// Reads the selector's private frames map keyed by car id; a car without a frame throws.
    /// </summary>
    static Button Frame(ContractCarSelector selector, int carId) => Get<Dictionary<int, ContractCarFrame>>(selector, "frames")[carId].GetComponent<Button>();

    /// <summary>
    /// The garage with what the contracts screen calls (overlay, reward and confirm popups, current car 1, the prefabs of
    /// cars 1 and 3), the screen's prefab (six board slots, briefing with its car selector) and the contract card's prefab;
    /// the garage's Contracts button opens the screen, which is run until the board is built.
    /// </summary>
    static Farm.Code.FarmController ContractsScreen()
    {
        // Car 1 is handled last, so it ends up as GameManager's current car.
        foreach (var id in new[] { 3, 1 })
        {
            var car = new GameObject("car" + id);
            Resources.Register("Cars/TrafficCars/" + GameData.Instance.GameDataBase.GetCarById(id).NameId, car);
            GameManager.Instance.CurrentCar = car.AddComponent<Car>();
            GameManager.Instance.CurrentCar.CarId = id;
        }
        // The card and car-frame prefabs are registered under the resource paths the screen loads
        // them from.
        var card = new GameObject("Quest[Farm]", typeof(RectTransform));
        Resources.Register("UI/Quest[Farm]", card);
        card.AddComponent<Farm.Code.FarmQuest>();
        var frame = new GameObject("ContractCarFrame", typeof(RectTransform));
        Resources.Register("test/ContractCarFrame", frame);
        frame.AddComponent<Button>();
        frame.AddComponent<ContractCarFrame>();

        var root = new GameObject("Panel[Contracts]", typeof(RectTransform));
        Resources.Register("UI/Panel[Contracts]", root);
        var farm = root.AddComponent<Farm.Code.FarmController>();
        // Six empty slots, one for each board place; the indices in ContractPlaces point into
        // them.
        for (int i = 0; i < 6; i++) Child<RectTransform>(farm.DummyQuests.gameObject);
        var mask = Child<Animator>(root);
        farm.MaskTransformer = mask.gameObject.AddComponent<MenuMaskTransformer>();
        farm.MaskTransformer.MaskScript = mask.gameObject.AddComponent<UnityEngine.UI.Extensions.SoftMaskScript>();
        farm.MaskTransformer.MaskScript.target = new List<Graphic> { Child<Image>(mask.gameObject) };
        farm.PanelBriefing.Panel.SetActive(false);
        var selector = farm.CarSelector = Child<ContractCarSelector>(farm.PanelBriefing.Panel);
        selector.Controller = farm;
        selector.PanelCarPrefab = frame;
        // Three choice buttons, each with an image and a rating text in a nested child.
        for (int i = 0; i < 3; i++)
        {
            var choice = Child<Image>(selector.gameObject);
            selector.Selector.ChoiseCarButtons.Add(choice.gameObject.AddComponent<Button>());
            selector.Selector.ChoiseCarImages.Add(Child<Image>(choice.gameObject));
            selector.Selector.ChooseCarRatings.Add(Child<Text>(Child<RectTransform>(choice.gameObject).gameObject));
        }

        Add<TournamentController>();
        new GameObject("LoadingOverlay", typeof(RectTransform), typeof(CanvasGroup), typeof(Image)).AddComponent<LoadingOverlay>();
        Set(Ui<RewardPanel>(), "OkButton", Add<ButtonColor>());
        Ui<PurchasePanel>();
        // The garage stays inactive until its counters and bars are assigned, then it is
        // activated.
        var garage = Inactive<UIPanelController>();
        foreach (var counter in garage.GarageCounters) counter.body = Add<Text>(counter.ID);
        garage.PanelBars = Add<RectTransform>("PanelBars");
        garage.gameObject.SetActive(true);
        Engine.Frames(2);

        Click(garage.Contracts);
        // The board is ready once the screen's instance exists and holds three cards.
        RunUntil(() => Farm.Code.FarmController.Instance != null && Farm.Code.FarmController.Instance.Quests?.Count == 3);
        return Farm.Code.FarmController.Instance;
    }

    /// <summary>
    /// One player's entry, holding a score only under the Board key.
    /// </summary>
    static object Row(string name, int score) => new Dictionary<string, object> { [Board] = new LeaderboardScoreData(name, score, 1, 1f) };

    static void SaveScore(int score)
    {
        // Saves under two-way Time, the mode that Board names, with an empty username.
        Engine.Run(() => FirebaseController.SaveScoreToLeaderboard((int)TrafficMode.TwoDirections, (int)GameType.Time, new LeaderboardScoreData(string.Empty, score, 1, 1f)));
        Engine.Frames(3);
    }

    /// <summary>The leaderboard screen as its prefab holds it: three mode buttons, a scrolled table of 100 rows and my row.</summary>
    static LeaderboardController Leaderboard()
    {
        // The table stays inactive until its private fields are set.
        var table = Inactive<LeaderboardTable>();
        table.gameObject.AddComponent<RectTransform>();
        var scroll = table.gameObject.AddComponent<ScrollRect>();
        var layout = scroll.content.gameObject.AddComponent<CustomLayout>();
        Set(table, "scroll", scroll);
        Set(table, "layout", layout);
        // A pool of 100 rows plus the player row, all children of the same layout, so Rows has to
        // filter out the player row.
        Set(table, "rowsPool", Enumerable.Range(0, 100).Select(i => Child<LeaderboardTableRow>(layout.gameObject)).ToArray());
        Set(table, "playerRow", Child<LeaderboardTableRow>(layout.gameObject));
        table.gameObject.SetActive(true);

        var screen = Inactive<LeaderboardController>();
        Set(screen, "table", table);
        // The third mode, two-way Time, is the default that Board names.
        var modes = new[] { (TrafficMode.OneDirection, GameType.Endless), (TrafficMode.TwoDirections, GameType.Endless), (TrafficMode.TwoDirections, GameType.Time) };
        Set(screen, "modeButtons", modes.Select(m =>
        {
            var button = Add<CanvasGroup>();
            var config = button.gameObject.AddComponent<RaceConfigUI>();
            (config.trafficMode, config.gameType) = m;
            return button;
        }).ToArray());
        screen.gameObject.SetActive(true);
        // Waits until all 100 pooled rows are shown, then lets three more frames settle the
        // layout.
        RunUntil(() => Rows(screen).Count(r => r.gameObject.activeSelf) >= 100);
        Engine.Frames(3);
        return screen;
    }

    /// <summary>The table's rows in their order on screen.</summary>
    static List<LeaderboardTableRow> Rows(LeaderboardController screen)
    {
        var layout = Get<CustomLayout>(Get<LeaderboardTable>(screen, "table"), "layout").transform;
        // Child order is the on-screen order; the player row is left out of the list.
        return Enumerable.Range(0, layout.childCount).Select(i => layout.GetChild(i).GetComponent<LeaderboardTableRow>())
            .Where(r => r != Get<LeaderboardTableRow>(Get<LeaderboardTable>(screen, "table"), "playerRow")).ToList();
    }

    /// <summary>
    /// Reads the text of a private Text field of the component.
    /// </summary>
    static string Text(Component o, string field) => Get<Text>(o, field).text;
}
