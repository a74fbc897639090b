/*
 * Tests that drive a started game to the garage and check how rewards reach the player's profile.
 * They cover ad rewards with their doubling, wait interval and daily limit, every gift type passed
 * through TakeReward, chest cards that are free, priced or refused, rented cars counting down
 * their races, and fuel restored by timer, by ad or by a gold purchase. Each test builds only the
 * objects it needs on top of Garage, then advances the game with Engine.Run, Engine.Frames or
 * RunUntil before asserting. Most tests end by checking that no exception was thrown during the
 * frames they ran.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 42-46: rewards for ads, the reward engine, chests, rent and fuel, on a started game in the garage.
/// </summary>
public class RewardsTests : World
{
    /// <summary>Starts the game to the garage, its clock answered by the server, the current car on its podium.</summary>
    static void Garage()
    {
        // The server is made to hold this build's own version before StartGame runs, so the
        // version the server holds and Application.version agree.
        ServerHolds("currentVersionAndroid", Application.version);
        StartGame();
        // Waits for the network clock, because the ad-reward test below writes reward times from
        // NetworkTime.NowCached.
        RunUntil(() => NetworkTime.Initialized);
        // A car prefab is registered for every automobile in the database, so whichever car is
        // current can be placed on the podium by Spawn.
        foreach (var auto in GameData.Instance.GameDataBase.Automobile)
            CarPrefab(auto.NameId);
        // The audio controller gets one clip so it has music to pick from.
        UnityEngine.Object.FindObjectOfType<AudioController>().music = new[] { new AudioClip() };
        Add<Spawn>();
        // One frame lets Spawn and the started scene run their start-up; clearing the exceptions
        // afterwards leaves each test's final Assert.Empty to see only what the test itself
        // caused.
        Engine.Frames(1);
        Engine.Exceptions.Clear();
    }

    /// <summary>
    /// Finds a child by a path relative to the component's transform; a wrong path makes Find
    /// return null and the GetComponent call throw, failing the test at that line.
    /// </summary>
    static Text TextOf(Component c, string path) => c.transform.Find(path).GetComponent<Text>();

    // ---- 42. Free reward for an ad ----

    [Fact]
    public void AdButtonGivesTheVideoRewardAndThePanelDoublesIt()
    {
        Garage();
        // The tournament controller is added before the panel, since the last step of this test
        // sets TournamentController.Instance.
        Add<TournamentController>();
        var panel = Ui<RewardPanel>();
        Engine.Frames(1);
        var button = Add<AdvRewardButton>();
        int silver = Player.PlayerSilver;

        Engine.Run(button.onClick);
        RunUntil(() => RewardPanel.IsShowing);

        // On this data the ad reward is 1000 silver; the panel shows the same value and the ad
        // button hides itself after its use.
        Assert.Equal(silver + 1000, Player.PlayerSilver);
        Assert.Equal("1000", TextOf(panel, "textValueField").text);
        Assert.False(button.gameObject.activeSelf);

        // Doubling watches a second ad (two entries in Advertisement.Shown) and adds the same 1000
        // again, so silver rises by 2000 in all and the panel shows 2000; its ad button then stops
        // being interactable.
        Engine.Run(panel.onClick_doubleReward);
        RunUntil(() => Player.PlayerSilver != silver + 1000);

        Assert.Equal(silver + 2000, Player.PlayerSilver);
        Assert.Equal("2000", TextOf(panel, "textValueField").text);
        Assert.Equal(2, Advertisement.Shown.Count);
        Assert.False(panel.showAdvButton.interactable);
        // A later money reward, during a tournament, can be doubled again.
        TournamentController.Instance.IsActiveTournament = true;
        // Showing a fresh money reward while a tournament is active makes the double button
        // interactable again.
        RewardPanel.Show(new Reward { Type = GiftType.Money, SubIndex = 0, Value = 10 });
        Assert.True(panel.showAdvButton.interactable);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>A reward waits out the interval after the last one; the sixth of a day gives nothing.</summary>
    [Fact]
    public void AdRewardsWaitForTheIntervalAndStopAtFiveADay()
    {
        Garage();
        Add<TournamentController>();
        Ui<RewardPanel>();
        Engine.Frames(1);
        // The interval is in seconds: the clicks below place the last reward 60 seconds either
        // side of it.
        int interval = GameData.Instance.GameDataBase.AdvRewardInterval;
        var button = Add<AdvRewardButton>();
        var btn = button.transform.Find("btn").GetComponent<Button>();
        // The child Button's click is wired to the reward button's handler, so OnPointerClick
        // below goes through the same path as a tap.
        btn.onClick.AddListener(button.onClick);

        // A returning player's saved rewards: the last one secondsAgo, and today's count. The promo
        // slot shows the button when it is enabled, as OffersButtonsController does.
        bool Click(int secondsAgo, int today)
        {
            long now = NetworkTime.NowCached;
            // The last reward time is saved as a string of seconds on the network clock,
            // secondsAgo before now.
            PlayerPrefs.SetString("lastFreeRewardTime", (now - secondsAgo).ToString());
            // Today's rewards are saved as a JSON array with one entry per reward, each equal to
            // now; with today = 4 the array holds four copies of now.
            PlayerPrefs.SetString("allRewards", "{\"all\":[" + string.Join(",", Enumerable.Repeat(now, today)) + "]}");
            // Silver and gold are summed so a reward in either currency counts as given.
            int money = Player.PlayerSilver + Player.PlayerGold;
            // The button is shown only when IsEnable allows it, the same test the promo slot
            // applies.
            if (button.IsEnable) button.gameObject.SetActive(true);
            btn.OnPointerClick(null);
            // Two frames let the ad play out and the reward be added before the money is compared.
            Engine.Frames(2);
            return Player.PlayerSilver + Player.PlayerGold > money;
        }

        // Last reward 60 seconds short of the interval: refused.
        Assert.False(Click(interval - 60, 1));
        // Past the interval with four rewards today: the fifth is given.
        Assert.True(Click(interval + 60, 4));
        // Past the interval but five already today: the sixth is refused.
        Assert.False(Click(interval + 60, 5));
        // Only the accepted click played an ad; refused clicks show none.
        Assert.Single(Advertisement.Shown);
    }

    // ---- 43. Reward engine ----

    [Fact]
    public void EachGiftTypeLandsInTheProfile()
    {
        Garage();
        // Four units of fuel are spent first so the Fuel gift's effect is visible: after it the
        // tank is back at its maximum.
        Player.SpendFuel(4);
        int silver = Player.PlayerSilver, gold = Player.PlayerGold, exp = Player.PlayerExp, contractFuel = Player.ContractFuel, keys = Player.PlayerKeys;
        // Builds a Reward from its four fields; Value2 defaults to 0 and only the car upgrade
        // below sets it.
        Reward Gift(GiftType type, int subIndex, int value, int value2 = 0) => new Reward { Type = type, SubIndex = subIndex, Value = value, Value2 = value2 };

        // Every gift is taken in turn with MoneySource.Unknown; the assertions below check one
        // profile field for each gift in the same order.
        foreach (var gift in new[]
        {
            Gift(GiftType.Money, 0, 100), Gift(GiftType.Money, 1, 7), Gift(GiftType.Money, 4, 3), Gift(GiftType.Money, 5, 2),
            Gift(GiftType.Car, 3, 5), Gift(GiftType.Car, 34, 0), Gift(GiftType.Exp, 0, 40), Gift(GiftType.Track, 0, 4),
            Gift(GiftType.CarUpgrade, 2, (int)TypeDetail.Turbo, 1), Gift(GiftType.Unlockcar, 4, 0), Gift(GiftType.Fuel, 0, 1),
            Gift(GiftType.Premium, 1, 24), Gift(GiftType.Detail, 4, 5), Gift(GiftType.Chest, (int)ChestType.Premium, 2), Gift(GiftType.NoAds, 0, 1),
        })
            gift.TakeReward(MoneySource.Unknown);

        // Money with SubIndex 0 adds silver, 1 adds gold, 4 adds contract fuel and 5 adds keys,
        // each by the gift's Value.
        Assert.Equal(silver + 100, Player.PlayerSilver);
        Assert.Equal(gold + 7, Player.PlayerGold);
        Assert.Equal(contractFuel + 3, Player.ContractFuel);
        Assert.Equal(keys + 2, Player.PlayerKeys);
        // A Car gift with a Value rents that car for Value races, while a Car gift with Value 0
        // buys car 34 outright and unlocks it; the tuple compares both rent fields in one
        // assertion.
        Assert.Equal((RentType.RENT, 5), (Player.GetCarById(3).RentType, Player.GetCarById(3).MaxIndexRent));
        Assert.True(Player.GetCarById(34).IsPurchased && Player.UnlockedCars["Cola_Van"]);
        Assert.Equal(exp + 40, Player.PlayerExp);
        Assert.Contains(4, Player.purchasedTraces);
        Assert.Equal(2, Player.GetCarById(1).IndexLevelTurbo);
        Assert.True(Player.UnlockedCars["Rally_X"]);
        Assert.Equal(GameData.Instance.GameDataBase.FuelData.MaxCount, Player.FuelCount);
        Assert.True(Player.IsPremiumActive(1));
        Assert.Equal(5, Player.GetDetailByCar(4));
        Assert.Equal(2, Player.GetChestsNumber(ChestType.Premium));
        Assert.True(Player.IsNoAds);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- 44. Chests ----

    /// <summary>A chest model as Resources/Chests holds it: three card slots with their animators, a card prefab of each colour.</summary>
    static void ChestPrefab(string name)
    {
        // The chest root is registered under Chests/ plus its name, the place this scene's chest
        // lookup reads from.
        var box = new GameObject(name);
        Resources.Register("Chests/" + name, box);
        // Three slots, each with its own Animator, become both the chest's card anchors and its
        // card animators; slot i matches popup card i, which is how Model finds a card.
        var slots = Enumerable.Range(0, 3).Select(i =>
        {
            var slot = new GameObject("Slot" + i);
            slot.transform.SetParent(box.transform);
            return slot.AddComponent<Animator>();
        }).ToArray();
        var chest = box.AddComponent<ChestModelController>();
        Set(chest, "CardsDummy", slots.Select(s => s.transform).ToArray());
        Set(chest, "cardsAnimators", slots);
        // One card prefab per colour is registered under Chests/Cards/ and also set on the chest's
        // field of that colour.
        foreach (var colour in new[] { "blue", "cyan", "green", "orange", "red", "violet" })
        {
            var card = new GameObject(colour + "Card");
            Resources.Register("Chests/Cards/" + colour, card);
            // Two empty material slots are given to each card's renderer.
            card.AddComponent<MeshRenderer>().materials = new Material[2];
            var model = card.AddComponent<CardModelController>();
            // The price text sits under a Price child of the card; the chest tests read
            // openPrice.text to see what the next card costs.
            var price = new GameObject("Price");
            price.transform.SetParent(card.transform);
            model.openPrice = new GameObject("PriceText").AddComponent<Text>();
            model.openPrice.transform.SetParent(price.transform);
            Set(chest, colour + "Card", model);
        }
    }

    /// <summary>The chests popup with its three cards, the confirmation and the not-enough-money popups.</summary>
    static ChestRewardItemUI[] ChestsScene(out PurchasePanel purchase, out NotEnoughMoneyUI notEnough)
    {
        // Two chest models are registered before the popup is built.
        ChestPrefab("Box01");
        ChestPrefab("Box04");
        // The popup holds three UI cards, handed to ChestsPopup through its cards field; the
        // confirmation and not-enough-money popups come back through the out parameters.
        var popup = new GameObject("ChestsPopup", typeof(RectTransform));
        var cards = Enumerable.Range(0, 3).Select(i =>
        {
            var card = new GameObject("Card" + i, typeof(RectTransform));
            card.transform.SetParent(popup.transform);
            return card.AddComponent<ChestRewardItemUI>();
        }).ToArray();
        Set(popup.AddComponent<ChestsPopup>(), "cards", cards);
        purchase = Ui<PurchasePanel>();
        notEnough = Ui<NotEnoughMoneyUI>();
        // One frame lets the popup and both panels run their start-up before a chest is shown.
        Engine.Frames(1);
        return cards;
    }

    /// <summary>The 3D card that a popup card turns over, in the chest shown.</summary>
    static CardModelController Model(int card) => UnityEngine.Object.FindObjectsOfType<ChestModelController>()
        .Single().transform.Find("Slot" + card).GetComponentInChildren<CardModelController>();

    [Fact]
    public void ChestGivesAFreeCardThenCardsAtTheirPrices()
    {
        Garage();
        // The General chest's rewards are cut down to its silver money reward, so every card
        // opened gives the same known value.
        var general = GameData.Instance.GameDataBase.GetChestByType(ChestType.General);
        general.Rewards = new[] { general.Rewards.First(r => r.Type == GiftType.Money && r.SubIndex == 0) };
        int value = general.Rewards[0].Value;
        Player.AddChests(ChestType.General, 1);
        var cards = ChestsScene(out var purchase, out _);
        int silver = Player.PlayerSilver, gold = Player.PlayerGold;

        // Showing the chest makes all three UI cards active and puts a 3D card in each slot.
        Engine.Run(ChestsPopup.Show);
        Assert.All(cards, c => Assert.True(c.gameObject.activeInHierarchy));
        Assert.All(Enumerable.Range(0, 3), i => Assert.NotNull(Model(i)));
        RunUntil(() => ChestsPopup.CanTakeCards);

        // The first pick is free: silver rises by the reward value, gold is unchanged, the chest
        // is used up and no confirmation opens.
        Engine.Run(cards[0].onClick);
        Assert.Equal(silver + value, Player.PlayerSilver);
        Assert.Equal(gold, Player.PlayerGold);
        Assert.Equal(0, Player.GetChestsNumber(ChestType.General));
        Assert.False(purchase.IsShow);
        RunUntil(() => ChestsPopup.CanTakeCards);
        // The next card then shows the first entry of CardsPrices; the nth paid pick costs
        // CardsPrices[n - 1].
        Assert.Equal(general.CardsPrices[0].PriceCount.ToString(), Model(1).openPrice.text);

        // The second pick asks for confirmation; saying yes takes CardsPrices[0] in gold and gives
        // a second reward of the same value.
        Engine.Run(cards[1].onClick);
        Assert.True(purchase.IsShow);
        Engine.Run(purchase.onClick_yes);
        Assert.Equal(silver + 2 * value, Player.PlayerSilver);
        Assert.Equal(gold - general.CardsPrices[0].PriceCount, Player.PlayerGold);
        RunUntil(() => ChestsPopup.CanTakeCards);
        Assert.Equal(general.CardsPrices[1].PriceCount.ToString(), Model(2).openPrice.text);

        // The next chest opened over the shown one keeps its own cards.
        Player.AddChests(ChestType.General, 1);
        Engine.Run(ChestsPopup.Show);
        Engine.Frames(2);
        Assert.All(Enumerable.Range(0, 3), i => Assert.NotNull(Model(i)));
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>A red card (a car) is built and given; a later pick the player cannot pay for is refused.</summary>
    [Fact]
    public void LaterChestPickWithoutMoneyIsRefused()
    {
        Garage();
        var super = GameData.Instance.GameDataBase.GetChestByType(ChestType.SuperPremium);
        // Only red-card rewards are left in the chest, and the first of them is a car checked
        // below.
        super.Rewards = super.Rewards.Where(r => r.CardType == CardType.Red).ToArray();
        Player.AddChests(ChestType.SuperPremium, 1);
        // All gold is spent beforehand, so every pick after the free one is unaffordable.
        Player.SpendMoney(Player.PlayerGold, MoneyType.Gold);
        var cards = ChestsScene(out var purchase, out var notEnough);

        Engine.Run(ChestsPopup.Show);
        RunUntil(() => ChestsPopup.CanTakeCards);
        Engine.Run(cards[2].onClick);
        Assert.True(Player.IsCarPurchased(super.Rewards[0].SubIndex));
        RunUntil(() => ChestsPopup.CanTakeCards);
        // The second pick costs gold the player lacks: no confirmation opens, the not-enough-money
        // popup does, gold stays 0 and the card's slot animator never receives the Open trigger.
        Engine.Run(cards[0].onClick);

        Assert.False(purchase.IsShow);
        Assert.True(notEnough.IsShow);
        Assert.Equal(0, Player.PlayerGold);
        Assert.DoesNotContain("Open", Model(0).transform.parent.GetComponent<Animator>().Triggers);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>Every reward of a chest with a weight can be drawn, the lightest one too.</summary>
    [Fact]
    public void ChestDrawReachesEveryWeightedReward()
    {
        // Only the game data is needed here, with no started game.
        var db = Add<GameData>().GameDataBase;
        // A fixed seed makes the draw repeat the same way on each run.
        UnityEngine.Random.InitState(7);
        var chest = new ChestData { Type = ChestType.General };
        // After GenerateChest with 300, the chest's taken rewards must include every reward listed
        // for the General chest in the database.
        db.GenerateChest(chest, 300);
        Assert.All(db.GetChestByType(ChestType.General).Rewards, r => Assert.Contains(r, chest.TakenRewards));
    }

    // ---- 45. Rent ----

    [Fact]
    public void RentedCarCountsDownItsRacesAndIsReturnedAfterTheLast()
    {
        Garage();
        // The rent info is added before the car is rented so it can react to the rental.
        var info = Add<RentInfoUI>();
        // A Car gift with Value 2 rents car 3 for two races; making it the current car shows
        // "races_left" filled with 2.
        new Reward { Type = GiftType.Car, SubIndex = 3, Value = 2 }.TakeReward();
        GameManager.Instance.SetInitCar(3);
        Assert.Equal(string.Format(Localizator.Get("races_left"), 2), TextOf(info, "info").text);

        // A campaign quest is set so the finish screen treats the race as a campaign race.
        CampainManager.Instance.CurrentQuest = 1;
        // The race's score keeper holds the result the finish reads; the race HUD it updates each frame is not built here.
        Add<ScoreManager>().enabled = false;
        // The first finish counts one race: one race is left and the Next button stays active.
        var finish = Add<CompainFinish>();
        Engine.Frames(1);
        var rent = Player.GetCarById(3);
        Assert.Equal(1, rent.MaxIndexRent - rent.CurrentIndexRent);
        Assert.True(finish.Next.gameObject.activeSelf);

        // The second finish uses the last race: Next is hidden, the current car falls back to
        // FirstCarId, car 3 is no longer owned and the rent info hides.
        UnityEngine.Object.Destroy(finish.gameObject);
        finish = Add<CompainFinish>();
        Engine.Frames(1);
        Assert.False(finish.Next.gameObject.activeSelf);
        Assert.Equal(GameData.Instance.GameDataBase.FirstCarId, Player.IdCurrentCar);
        Assert.False(Player.IsCarPurchased(3));
        Assert.False(info.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>A car rented again keeps its driven races counted: 2 rented, 1 driven, 2 more leave 3.</summary>
    [Fact]
    public void RentingAgainAddsToTheRacesLeft()
    {
        Garage();
        // Rented for 2, one race driven through OnFinishTrack, then rented for 2 more: 2 - 1 + 2 =
        // 3 races left, so the driven race is kept in the count.
        new Reward { Type = GiftType.Car, SubIndex = 3, Value = 2 }.TakeReward();
        GameManager.Instance.SetInitCar(3);
        ProfileData.Instance.OnFinishTrack();
        new Reward { Type = GiftType.Car, SubIndex = 3, Value = 2 }.TakeReward();
        var rent = Player.GetCarById(3);
        Assert.Equal(3, rent.MaxIndexRent - rent.CurrentIndexRent);
    }

    // ---- 46. Fuel ----

    [Fact]
    public void FuelComesByAdOrAFullTankAndItsTimerShows()
    {
        Garage();
        var fuel = GameData.Instance.GameDataBase.FuelData;
        var purchase = Ui<PurchasePanel>();
        var panel = Ui<FuelPanel>();
        // The panel's timer is moved under a new TimerBlock object, so the path TimerBlock/timer
        // exists for the comparison below.
        var block = new GameObject("TimerBlock", typeof(RectTransform));
        block.transform.SetParent(panel.transform);
        panel.transform.Find("timer").SetParent(block.transform);
        Engine.Frames(1);
        // Spending the whole tank starts the restore timer.
        Assert.True(Player.SpendFuel(fuel.MaxCount));
        var ui = Add<FuelUI>();
        Engine.Frames(2);
        // The pattern accepts the full ten minutes or a few seconds less, since frames have passed
        // by the time the text is read.
        Assert.Matches(@"^(10:00|09:5\d)$", TextOf(ui, "timer").text);
        // The garage fuel display and the fuel panel show the same countdown.
        Assert.Equal(TextOf(ui, "timer").text, TextOf(panel, "TimerBlock/timer").text);
        // Moving the last restore time back by one restore period makes the next frame restore
        // exactly one unit.
        Player.LastFuelRestore -= TimeSpan.FromSeconds(fuel.SecondsToRestore1).Ticks;
        Engine.Frames(1);
        Assert.Equal(1, Player.FuelCount);
        Assert.True(Player.SpendFuel(1));

        // With the tank empty again, the get button opens the panel, whose count ends in 0 out of
        // the maximum.
        Engine.Run(ui.onClick_get);
        Assert.True(panel.IsShow);
        Assert.EndsWith("0/" + fuel.MaxCount, TextOf(panel, "fuelCount").text);
        // The one-unit button gives one fuel through an ad, then the panel closes and the garage
        // fuel display hides because the tank is no longer empty.
        Engine.Run(panel.onClick_getOne);
        RunUntil(() => Player.FuelCount == 1);
        Assert.False(panel.IsShow);
        Assert.False(ui.gameObject.activeSelf);

        int gold = Player.PlayerGold;
        FuelPanel.Show();
        // Buying a full tank, once confirmed, fills it and takes RestoreFullPrice in gold.
        Engine.Run(panel.onClick_buyFull);
        Engine.Run(purchase.onClick_yes);
        Assert.Equal(fuel.MaxCount, Player.FuelCount);
        Assert.Equal(gold - fuel.RestoreFullPrice.PriceCount, Player.PlayerGold);
        Assert.Empty(Engine.Exceptions);
    }
}
