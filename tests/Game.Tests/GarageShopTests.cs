/*
 * Tests the garage's upgrades, unlocks, and mode and track choice, each test calling Garage first.
 * Upgrades builds an upgrade screen of three rows, motor, turbo and wheels, by creating every
 * child node a row reads. Map builds a track panel with one mode card and a track card for each
 * id, and Track finds a card by its id. The tests drive the public onClick handlers and the
 * confirm and unlock popups, then check money, levels, timers and the loaded race config.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 14, 15 and 17: upgrades, unlocks, and the mode and track choice (the garage is built in GarageTests.cs).</summary>
public partial class GarageTests
{
    /// <summary>The upgrades screen with its motor, turbo and wheels rows, each laid out as the row prefab is.</summary>
    static UpgradeUINew Upgrades()
    {
        // The screen stays inactive until its items are assigned, then it is activated.
        var screen = new GameObject("Panel-Upgrades", typeof(RectTransform));
        screen.SetActive(false);
        var rows = new UpgradeItemUI[3];
        for (int i = 0; i < 3; i++)
        {
            var row = new GameObject("Upgrade" + i, typeof(RectTransform)).transform;
            row.SetParent(screen.transform);
            foreach (var text in new[] { "Text-title", "Text-status", "Container-upgrade time/Text-timer", "Container-fade group/Text-value", "Container-fade group/Text-upgrade",
                "Container-fade group/Text-rating value", "Container-fade group/Text-rating upgrade", "Button-purchase/Text-money value", "Text-skip time", "Button-watch adv/Text-time", "Text-max" })
                Node<Text>(row, text);
            foreach (var image in new[] { "Container-stars/Star", "Button-purchase/Image-money icon", "Image-background-colored", "Container-fade group/Image-icon 1", "UpgradeAnimation/Image-arrow 1" })
                Node<Image>(row, image);
            Node<CountdownUI>(row, "Container-progress timer/Countdown");
            Node<ButtonColor>(row, "Button-purchase");
            Node<Button>(row, "Button-watch adv");
            Node<CanvasGroup>(row, "Container-fade group");
            Node<CanvasGroup>(row, "UpgradeAnimation");
            // The row component is added after all its child nodes exist.
            rows[i] = row.gameObject.AddComponent<UpgradeItemUI>();
        }
        var ui = screen.AddComponent<UpgradeUINew>();
        Set(ui, "items", rows);
        screen.SetActive(true);
        Engine.Frames(2);
        return ui;
    }

    /// <summary>
    /// Finds a Text at a path under the row; a missing path throws.
    /// </summary>
    static Text Field(UpgradeItemUI row, string path) => row.transform.Find(path).GetComponent<Text>();

    [Fact]
    public void UpgradeSpendsMoneyAndRaisesTheLevelWhenItsTimerEnds()
    {
        Garage();
        var motor = Upgrades().GetComponentsInChildren<UpgradeItemUI>()[0];
        // The first motor upgrade costs 1000 silver.
        Assert.Equal("1000", Field(motor, "Button-purchase/Text-money value").text);

        motor.onClick_purchase();

        // Silver drops from 5000 to 4000.
        Assert.Equal(4000, Player.PlayerSilver);
        Assert.True(ProfileData.CurrentCar.UpgradeIsRunning(TypeDetail.Motor));
        // The five-minute timer may already have ticked, so either 05:00 or 04:5x is accepted.
        Assert.Matches(@"00:0(5:00|4:5\d)$", Field(motor, "Container-progress timer/Countdown/timerField").text);
        Assert.Equal(0, ProfileData.CurrentCar.IndexLevelMotor);

        // Watching an ad ends the timer at once, raising the motor to level 1 with a speed of 164.
        motor.onClick_adv();
        Engine.Frames(3);

        Assert.Equal(1, ProfileData.CurrentCar.IndexLevelMotor);
        Assert.Equal(164, ProfileData.CurrentCar.Config.ms);
        Assert.False(ProfileData.CurrentCar.UpgradeIsRunning(TypeDetail.Motor));
        Assert.Equal("164", Field(motor, "Container-fade group/Text-value").text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void UpgradeTimersFromASaveEndOrAreSkippedForTheTimeLeft()
    {
        Garage();
        var rows = Upgrades().GetComponentsInChildren<UpgradeItemUI>();
        rows[0].onClick_purchase();
        rows[1].onClick_purchase();
        // The motor timer is moved one second into the past and the turbo timer 150 seconds ahead
        // before saving.
        ProfileData.CurrentCar.UpgradeTimers[TypeDetail.Motor].upgradeTimeTicks = System.DateTime.UtcNow.AddSeconds(-1).Ticks;
        ProfileData.CurrentCar.UpgradeTimers[TypeDetail.Turbo].upgradeTimeTicks = System.DateTime.UtcNow.AddSeconds(150).Ticks;
        JsonManager.Serialize(false);

        // After the reset and reload, the expired motor timer has finished while the turbo is
        // still running.
        Engine.Reset();
        InitializationManager.currentState = InitializationManager.InitializationState.FIREBASE;
        Garage();
        Assert.Equal(1, ProfileData.CurrentCar.IndexLevelMotor);
        Assert.Equal(0, ProfileData.CurrentCar.IndexLevelTurbo);

        var turbo = Upgrades().GetComponentsInChildren<UpgradeItemUI>()[1];
        // Skipping the remaining 150 s of the turbo costs 3 gold.
        Assert.Equal("3", Field(turbo, "Button-purchase/Text-money value").text);
        turbo.onClick_purchase();
        confirm.onClick_yes();
        Engine.Frames(2);

        // Gold goes from 20 to 17.
        Assert.Equal(20 - 3, Player.PlayerGold);
        Assert.Equal(1, ProfileData.CurrentCar.IndexLevelTurbo);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void UpgradeRefusesWithoutMoneyAndStopsAtTheLastLevel()
    {
        Garage();
        // 500 silver is below the motor's 1000, so the not-enough popup shows and nothing runs or
        // is spent.
        Player.PlayerSilver = 500;
        ProfileData.CurrentCar.IndexLevelWheels = 2;
        var rows = Upgrades().GetComponentsInChildren<UpgradeItemUI>();

        rows[0].onClick_purchase();
        Assert.True(notEnough.IsShow);
        Assert.False(ProfileData.CurrentCar.UpgradeIsRunning(TypeDetail.Motor));
        Assert.Equal(500, Player.PlayerSilver);

        // With the wheels at level 2 the row shows its max text instead of the purchase button.
        Assert.True(rows[2].transform.Find("Text-max").gameObject.activeSelf);
        Assert.False(rows[2].transform.Find("Button-purchase").gameObject.activeSelf);
    }

    static Price Gold(int count) => new Price { MoneyType = MoneyType.Gold, PriceCount = count };

    [Fact]
    public void UnlockSpendsAKeyAndThePriceOrOffersTheMoneyLot()
    {
        Garage();
        Player.PlayerKeys = 1;
        bool unlocked = false;

        // With one key but 150 gold needed, the popup asks for 150 - 20 = 130 more.
        UnlockManager.ShowUnlockUI(UnlockManager.LockedContentType.car, () => unlocked = true, Gold(150));
        Assert.True(unlock.IsShow);
        Assert.Equal("You need 130 more gold", unlock.GetComponentsInChildren<Text>(true)[1].text);
        Assert.False(unlocked);
        Assert.Equal(1, Player.PlayerKeys);
        unlock.onClick_no();

        Player.PlayerGold = 200;
        // With 200 gold the unlock happens at once, spending the key and 150 gold, which leaves
        // 50.
        UnlockManager.ShowUnlockUI(UnlockManager.LockedContentType.car, () => unlocked = true, Gold(150));
        Assert.True(unlocked);
        Assert.Equal(0, Player.PlayerKeys);
        Assert.Equal(50, Player.PlayerGold);
        Assert.False(unlock.IsShow);
    }

    [Fact]
    public void UnlockOffersTheKeyLotAndUnlocksOnlyOnceItIsPaid()
    {
        // A weekday: no weekend offer that a paid purchase would also grant.
        StandIn.Backend.Clock = () => System.DateTime.UtcNow.Date.AddDays(3 - (int)System.DateTime.UtcNow.DayOfWeek).AddHours(12);
        OffersButtonsController.WeekendOfferData = null;
        Garage();
        // Waits up to 5 s for the store to load the key product's price.
        RunUntil(() => !string.IsNullOrEmpty(GameData.GetKeyGoogleProduct().Price), 5f);
        Player.PlayerGold = 200;
        int unlocked = 0;

        UnlockManager.ShowUnlockUI(UnlockManager.LockedContentType.car, () => unlocked++, Gold(150));
        Assert.True(unlock.IsShow);
        // Without a queued payment the purchase fails, so nothing unlocks and no gold is spent.
        Engine.Run(unlock.onClick_yes);
        Engine.Frames(30);
        Assert.Equal(0, unlocked);
        Assert.Equal(200, Player.PlayerGold);

        // A paid key_pack that passes validation buys a key, which is then spent, so the unlock
        // fires once.
        UnityEngine.Purchasing.StandInStore.PayNext("key_pack");
        AppsFlyer.StandInValidNext = true;
        Engine.Run(unlock.onClick_yes);
        Engine.Frames(30);

        Assert.Equal(1, unlocked);
        Assert.Equal(0, Player.PlayerKeys);
        Assert.Equal(50, Player.PlayerGold);
        Assert.False(unlock.IsShow);
    }

    /// <summary>The track choice panel with a mode card for the given mode and a track card for each track id.</summary>
    static MapSelectionUI Map(GameType type, TrafficMode mode, out ModeContainerUI modeCard, params int[] tracks)
    {
        Add<Loader>();
        // Four best-score fields are assigned to the panel before it starts.
        var map = Ui<MapSelectionUI>(m => Set(m, "bestScoreFields", new[] { Add<Text>(), Add<Text>(), Add<Text>(), Add<Text>() }));
        modeCard = Ui<ModeContainerUI>(c => { Set(c, "trafficMode", mode); Set(c, "gameType", type); });
        foreach (var id in tracks)
            Ui<TraceContainerUI>(t =>
            {
                // The fuel image and text sit at the paths a track card reads.
                Node<Image>(t.transform, "Container/ContainerForDisabledObjects/Image-fuel");
                Node<Text>(t.transform, "Container/ContainerForDisabledObjects/Text-fuel");
                t.gameObject.AddComponent<LayoutElement>();
                t.traceId = id;
            }).transform.SetParent(map.ScrollViewLevel.transform);
        Engine.Frames(3);
        return map;
    }

    /// <summary>
    /// Single throws unless exactly one card has the id.
    /// </summary>
    static TraceContainerUI Track(MapSelectionUI map, int id) => map.ScrollViewLevel.GetComponentsInChildren<TraceContainerUI>(true).Single(t => t.traceId == id);

    [Fact]
    public void ModeAndOwnedTrackSpendFuelAndLoadTheRace()
    {
        Garage();
        var map = Map(GameType.Time, TrafficMode.OneDirection, out var mode, 1);

        // The mode card opens the track list, and track 1 is already owned.
        mode.onClick();
        Assert.True(map.ScrollViewLevel.activeSelf);
        Track(map, 1).onClick();
        RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE, 10f);

        // The race spends one fuel, 10 - 1 = 9, and records the mode, the track and LastTraceType.
        Assert.Equal(9, Player.FuelCount);
        Assert.Equal(GameType.Time, RaceManager.Config.GameType);
        Assert.Equal(TrafficMode.OneDirection, RaceManager.Config.Mode);
        Assert.Equal(TrackType.Noonday, RaceManager.Config.Track);
        Assert.Equal(3, PlayerPrefs.GetInt("LastTraceType"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TrackIsBoughtOnceAtItsLevelAndGoesToUnlockBelowIt()
    {
        Garage();
        Player.PlayerLevel = 1;
        var map = Map(GameType.Endless, TrafficMode.OneDirection, out var mode, 2, 3);
        mode.onClick();

        // At level 1, track 3 is too high to buy and goes to the unlock popup.
        Track(map, 3).onClick();
        Assert.True(unlock.IsShow);
        Assert.DoesNotContain(3, Player.purchasedTraces);

        // Track 2 is bought for all the silver after confirmation, and the scene stays in the
        // garage.
        Track(map, 2).onClick();
        confirm.onClick_yes();
        Assert.Contains(2, Player.purchasedTraces);
        Assert.Equal(0, Player.PlayerSilver);
        Assert.Equal(Loader.GARAGE_SCENE, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        // Once owned, track 2 loads the race with no further charge.
        Track(map, 2).onClick();
        RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE, 10f);
        Assert.Equal(TrackType.Night, RaceManager.Config.Track);
        Assert.Equal(0, Player.PlayerSilver);
    }

    [Fact]
    public void LockedModeOpensWithAKey()
    {
        Garage();
        var map = Map(GameType.Endless, TrafficMode.TwoDirections, out var mode, 1);

        // Without a key the locked mode shows the unlock popup and keeps the track list closed.
        mode.onClick();
        Assert.True(unlock.IsShow);
        Assert.False(map.ScrollViewLevel.activeSelf);

        Player.PlayerKeys = 1;
        // With a key, the click spends it and unlocks the mode, and a further click opens the
        // list.
        mode.onClick();
        Assert.Equal(0, Player.PlayerKeys);
        Assert.True(Player.IsModeUnlocked(GameType.Endless, TrafficMode.TwoDirections));
        mode.onClick();
        Assert.True(map.ScrollViewLevel.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }
}
