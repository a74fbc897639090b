/*
 * Drives the garage's car store, car switching, customisation screen, text animation, panel
 * controller and money and profile displays through clicks. It then checks the in-memory profile
 * (Player), the profile JSON last written to PlayerPrefs (Saved) and Engine.Exceptions. Most tests
 * first call Garage, which starts the game and builds the objects each screen leans on. One
 * builder (Store, Customization or Panels) then makes the screen under test. Garage also fills the
 * confirm, notEnough and unlock fields, which later asserts read to tell which popup a click
 * raised, and Dispose resets the backend clock before the shared teardown.
 */
using System.Linq;
using Newtonsoft.Json;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 11-13 and 16: the car store, switching cars, customisation and the garage panel, built as the garage
/// scene holds them, on a started game. Jobs 14, 15 and 17 are in GarageShopTests.cs.
/// </summary>
public partial class GarageTests : World
{
    /// <summary>
    /// These three popups are set by Garage and stay null in a test that never calls it; tests read
    /// IsShow on them to see which answer a purchase click produced.
    /// </summary>
    NotEnoughMoneyUI notEnough;
    PurchasePanel confirm;
    UnlockPopup unlock;

    /// <summary>
    /// Starts the game, registers the car prefabs the asset folder holds and builds what the garage scene holds
    /// for every screen: the podium, sounds, price icons, the purchase handler and the popups.
    /// </summary>
    void Garage()
    {
        // The server is given the running build's version under currentVersionAndroid before the
        // game starts, so the start-up compares the app's version with an equal one.
        ServerHolds("currentVersionAndroid", Application.version);
        StartGame();
        // Each car in the database gets a registered prefab, so spawning or switching to any car
        // Id finds one.
        foreach (var auto in GameData.Instance.GameDataBase.Automobile)
            CarPrefab(auto.NameId);
        Add<TournamentController>();
        // The sound system is given one clip so its clip array is not empty.
        Add<SoundSystem>().Clips = new[] { new AudioClip() };
        Add<BuyManager>();
        Add<PurchaseUI>();
        confirm = Ui<PurchasePanel>();
        notEnough = Ui<NotEnoughMoneyUI>();
        unlock = Ui<UnlockPopup>();
        // The assessment panel's SoftMaskScript is found with includeInactive true, since it may
        // sit on an inactive child, and given a target list of one image.
        Ui<AssessmentPanel>(p => p.GetComponentInChildren<UnityEngine.UI.Extensions.SoftMaskScript>(true).target = new System.Collections.Generic.List<Graphic> { Add<Image>() });
        Add<Spawn>();
        // One frame lets the added components run their start-up before the test acts.
        Engine.Frames(1);
    }

    /// <summary>
    /// Resets the backend clock to real UTC time before the base teardown, so a clock set during a
    /// test does not carry into the next one.
    /// </summary>
    public override void Dispose()
    {
        StandIn.Backend.Clock = () => System.DateTime.UtcNow;
        base.Dispose();
    }

    /// <summary>The list item prefab of the store and customisation screens.</summary>
    static GameObject ItemPrefab()
    {
        // Each call makes a new item object and registers it again under ItemPanelPrefab, so the
        // latest builder's prefab is the one registered.
        var item = new GameObject("ItemPanel", typeof(RectTransform));
        Resources.Register("ItemPanelPrefab", item);
        var panel = item.AddComponent<ItemPanel>();
        panel.Purchase.gameObject.AddComponent<Image>();
        panel.activeBackground.AddComponent<Image>();
        panel.Stars.transform.SetParent(panel.StarsPanel.transform);
        // The new marker starts inactive, so a test can only see it shown if the store turns it
        // on.
        panel.markerNew.SetActive(false);
        return item;
    }

    /// <summary>
    /// Reads what was last written under ProfileDataV2, not the profile in memory, so an assert on
    /// it proves a change reached storage.
    /// </summary>
    static DataBase.PlayerData Saved() => JsonConvert.DeserializeObject<DataBase.PlayerData>(PlayerPrefs.GetString("ProfileDataV2"));

    /// <summary>The object at the path under root, made with its parents where missing, with a T on it.</summary>
    static T Node<T>(Transform root, string path) where T : Component
    {
        // Walks the path one segment at a time: for "A/B", A is found or created under root, then
        // B under A; the last object gets T, or keeps the T it already has.
        foreach (var name in path.Split('/'))
        {
            var next = root.Find(name);
            if (next == null)
            {
                next = new GameObject(name, typeof(RectTransform)).transform;
                next.SetParent(root);
            }
            root = next;
        }
        return root.GetComponent<T>() ?? root.gameObject.AddComponent<T>();
    }

    /// <summary>A button whose first child is its price text and second its coin, as RentButton expects.</summary>
    static void PriceButton(Button btn)
    {
        // RentButton reads children by position, so Price must be added before Coin to be child 0
        // and Coin child 1.
        new GameObject("Price").AddComponent<Text>().transform.SetParent(btn.transform);
        new GameObject("Coin").AddComponent<Image>().transform.SetParent(btn.transform);
    }

    /// <summary>The car store panel with its rent bar and stats bar: inactive, or opened and browsed to the car.</summary>
    static AutoStoreUIController Store(int openAt = 0)
    {
        var rent = Add<RentBar>();
        // All five rent-bar buttons get the price and coin children.
        foreach (var b in new[] { rent.For5Track, rent.For10Track, rent.Full, rent.Details, rent.Offer })
            PriceButton(b.btn);
        var stats = Ui<StatsBar>(s => s.StatImages = new[] { Add<Image>(), Add<Image>(), Add<Image>() });

        var go = new GameObject("AutoStore");
        // The object is inactive when the controller is added, so its enable-time set-up waits
        // until the store is opened; with openAt 0 it is returned closed.
        go.SetActive(false);
        var store = go.AddComponent<AutoStoreUIController>();
        store.PrefabItem = ItemPrefab();
        store.PanelPricesAndRent = rent;
        store.PanelStatistic = stats;
        Engine.Frames(1);
        if (openAt > 0)
        {
            go.SetActive(true);
            Browse(store, openAt);
        }
        return store;
    }

    /// <summary>Next until the store shows the car.</summary>
    static void Browse(AutoStoreUIController store, int carId)
    {
        // The loop is capped at one press per car, so a car the store never shows ends the loop
        // and the assert below fails instead of spinning forever.
        for (int i = 0; i < store.ItemCars.Length && store.GetCurrentCarId() != carId; i++)
            store.onClickNext();
        Assert.Equal(carId, store.GetCurrentCarId());
    }

    [Fact]
    public void StoreBuysTheNextCarWithSilver()
    {
        Garage();
        // Starting from 40000 silver, the asserts below leave 10000, so the full purchase of car 3
        // costs 30000.
        Player.PlayerSilver = 40000;
        var store = Store(3);

        store.PanelPricesAndRent.Full.btn.onClick.Invoke();

        Assert.True(Player.IsCarPurchased(3));
        Assert.Equal(10000, Player.PlayerSilver);
        Assert.Equal(RentType.FULL, Saved().GetCarById(3).RentType);
        // The stats bar follows browsing: car 3 shows a top speed of 185 and car 1 shows 160.
        Assert.Equal("185", store.PanelStatistic.MaxSpeedValue.text);
        Browse(store, 1);
        Assert.Equal("160", store.PanelStatistic.MaxSpeedValue.text);
        Browse(store, 3);
        // Closing the store while car 3 is shown makes the bought car the current one.
        store.gameObject.SetActive(false);
        Assert.Equal(3, Player.IdCurrentCar);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void StoreRentsACarForItsRentPrice()
    {
        Garage();
        Player.PlayerSilver = 40000;
        var store = Store(3);

        store.PanelPricesAndRent.For10Track.btn.onClick.Invoke();

        // The ten-track rent costs 3500, so 40000 becomes 36500, and the car is saved as RENT with
        // a limit of 10.
        Assert.Equal(40000 - 3500, Player.PlayerSilver);
        Assert.Equal((RentType.RENT, 10), (Saved().GetCarById(3).RentType, Saved().GetCarById(3).MaxIndexRent));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void StoreSendsALockedCarToUnlockAndConfirmsAGoldCar()
    {
        Garage();
        Player.PlayerGold = 100;
        var store = Store(4);

        // While Rally_X is locked, the purchase press opens the unlock popup and buys nothing.
        store.PanelPricesAndRent.Full.btn.onClick.Invoke();
        Assert.True(unlock.IsShow);
        Assert.False(Player.IsCarPurchased(4));

        Player.UnlockedCars["Rally_X"] = true;
        store.PanelPricesAndRent.Full.btn.onClick.Invoke();
        // Once the car is unlocked, 100 gold is not enough, 200 opens the confirm panel, and
        // confirming leaves 50, so the car costs 150 gold.
        Assert.True(notEnough.IsShow);
        Assert.False(confirm.IsShow);

        Player.PlayerGold = 200;
        store.PanelPricesAndRent.Full.btn.onClick.Invoke();
        Assert.True(confirm.IsShow);
        Assert.False(Player.IsCarPurchased(4));
        confirm.onClick_yes();

        Assert.True(Player.IsCarPurchased(4));
        Assert.Equal(50, Player.PlayerGold);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void StoreShowsACarNotOwnedAsNotOwned()
    {
        Garage();
        var stats = Store(3).PanelStatistic;
        // On first opening, the status text is empty and its image disabled; only after a disable
        // and enable cycle does the panel show the not-purchased text with the status panel
        // active.
        Assert.Equal("", stats.TextStatus.text);
        Assert.False(stats.ImageStatus.enabled);

        stats.gameObject.SetActive(false);
        stats.gameObject.SetActive(true);
        Assert.Equal(Localizator.Get("does_not_purchased"), stats.TextStatus.text);
        Assert.True(stats.StatusPanel.activeSelf);
        Assert.False(stats.ImageStatus.enabled);
    }

    [Fact]
    public void NewCarMarkerShowsOnceAndAgainForANewProfile()
    {
        Garage();
        var store = Store();
        Player.UnlockedCars["Rally_X"] = true;
        // Unlocking Rally_X makes car 4 new. After the store is opened and closed once, no car
        // counts as new. A fresh profile with no cars, set up by DefaultStart, marks it new again.
        Assert.True(AutoStoreUIController.CheckNewMarkerForCar(4));

        store.gameObject.SetActive(true);
        Assert.True(store.ItemCars.Single(i => i.ItemId == 4).markerNew.activeSelf);
        store.gameObject.SetActive(false);
        Assert.False(AutoStoreUIController.CheckForNewCars());

        ProfileData.Instance.PlayerData = new DataBase.PlayerData { CarsFixed = new System.Collections.Generic.Dictionary<string, CarData>() };
        ProfileData.Instance.DefaultStart();
        Player.UnlockedCars["Rally_X"] = true;
        Assert.True(AutoStoreUIController.CheckNewMarkerForCar(4));
    }

    [Fact]
    public void SwitchCarSpawnsTheNextOwnedCar()
    {
        Garage();
        // The car shown before the switch is kept so the test can check it was destroyed; Unity's
        // == treats a destroyed object as null.
        var shown = Singleton<GameManager>.Instance.CurrentCar;
        // A full rent with 0 tracks makes car 3 owned, next to the starting car.
        Player.GetCarById(3).UpdateRentData(RentType.FULL, 0);

        // FORWARD moves from the starting car to car 3, the next owned car, and the choice is
        // written to the saved profile too.
        Add<Buttons>().ChoiseCar("FORWARD");
        Engine.Frames(1);

        var car = Singleton<GameManager>.Instance.CurrentCar;
        Assert.Equal(3, car.CarId);
        Assert.Equal(3, Player.IdCurrentCar);
        Assert.True(shown == null);
        Assert.Equal(3, Saved().IdCurrentCar);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SwitchCarWrapsAroundAndSkipsContractCars()
    {
        Garage();
        // Cars 3 and 4 are made owned beside the starting car, and car 3 is marked as a contract
        // car.
        Player.GetCarById(3).UpdateRentData(RentType.FULL, 0);
        Player.GetCarById(4).UpdateRentData(RentType.FULL, 0);
        Player.GetCarById(3).IsContract = true;
        var buttons = Add<Buttons>();

        // From the starting car, PREV wraps to car 4, the last owned car, and FORWARD from car 4
        // wraps back to car 1.
        buttons.ChoiseCar("PREV");
        Assert.Equal(4, Singleton<GameManager>.Instance.CurrentCar.CarId);
        buttons.ChoiseCar("FORWARD");
        Assert.Equal(1, Singleton<GameManager>.Instance.CurrentCar.CarId);
    }

    /// <summary>The customisation screen, opened, with its tabs and price buttons wired as the scene wires them.</summary>
    static CustomizationUI Customization()
    {
        // The tabs and price buttons get their listeners here, as the scene wires them: the colour
        // and disk tabs call OnInitialized with "Color" or "Disk", both money buttons share one
        // purchase handler, and the free button buys by ad.
        var ui = Ui<CustomizationUI>(c =>
        {
            c.PrefabItem = ItemPrefab();
            c.defaultViewButton.onClick.AddListener(() => c.OnInitialized("Color"));
            c.DisksButton.onClick.AddListener(() => c.OnInitialized("Disk"));
            c.moneyButton.onClick.AddListener(c.onClick_purchase);
            c.goldButton.onClick.AddListener(c.onClick_purchase);
            c.freeButton.onClick.AddListener(c.onClick_purchaseAdv);
        });
        // Three frames let the screen build its colour list before a test picks from it.
        Engine.Frames(3);
        return ui;
    }

    static void Pick(CustomizationUI ui, int index)
    {
        // Clicks the item at that index in the colour list, which previews it and shows the
        // matching price button.
        ui.ScrollViewColor.content.GetChild(index).GetComponent<ItemPanel>().Panel.onClick.Invoke();
    }

    [Fact]
    public void CustomisationBuysAColourThatStaysOnLeave()
    {
        Garage();
        var ui = Customization();

        // Colour 1 is bought with silver and confirmed. Silver goes from 5000 to 3500, so it costs
        // 1500. The colour stays chosen and saved after leaving.
        Pick(ui, 1);
        Assert.True(ui.PanelPrice.activeSelf);
        Assert.True(ui.moneyButton.gameObject.activeSelf);
        ui.moneyButton.onClick.Invoke();
        confirm.onClick_yes();
        ui.gameObject.SetActive(false);

        Assert.True(ProfileData.CurrentCar.IsColorPurchased[1]);
        Assert.Equal(1, ProfileData.CurrentCar.ColorBodyIndex);
        Assert.Equal(5000 - 1500, Player.PlayerSilver);
        Assert.True(Saved().GetCarById(1).IsColorPurchased[1]);
        var car = Singleton<GameManager>.Instance.CurrentCar;
        // The body renderer's first material is checked to be built from car.Color: its name
        // starts with the colour's name and it has _ColorDiffuse.
        var paint = car.GetComponentsInChildren<Renderer>().Single(r => r.CompareTag("Body")).sharedMaterials[0];
        Assert.StartsWith(car.Color.name, paint.name);
        Assert.True(paint.HasProperty("_ColorDiffuse"));
        Assert.Same(car.Color, car.BodyMaterial[0]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CustomisationRevertsAnUnboughtPreviewAndRefusesWithoutMoney()
    {
        Garage();
        var ui = Customization();
        // With 10 gold, colour 2 can be previewed, but the gold purchase is refused. Leaving then
        // puts the body back to colour 0 and takes no gold.
        Player.PlayerGold = 10;

        Pick(ui, 2);
        Assert.Equal(2, ProfileData.CurrentCar.ColorBodyIndex);
        Assert.True(ui.goldButton.gameObject.activeSelf);
        ui.goldButton.onClick.Invoke();
        Assert.True(notEnough.IsShow);
        ui.gameObject.SetActive(false);

        Assert.False(ProfileData.CurrentCar.IsColorPurchased[2]);
        Assert.Equal(0, ProfileData.CurrentCar.ColorBodyIndex);
        Assert.Equal(10, Player.PlayerGold);
    }

    [Fact]
    public void CustomisationGivesADiskForAWatchedAd()
    {
        Garage();
        var ui = Customization();
        // On the disk tab, disk 1 is bought by the free button. The test expects exactly one ad
        // shown, the disk owned and silver still at 5000. After leaving, the disk is applied as
        // DiskAndColorIndex[0].
        ui.DisksButton.onClick.Invoke();
        Engine.Frames(2);

        ui.ScrollViewDisks.content.GetChild(1).GetComponent<ItemPanel>().Panel.onClick.Invoke();
        Assert.True(ui.freeButton.gameObject.activeSelf);
        ui.freeButton.onClick.Invoke();
        Engine.Frames(2);

        Assert.Single(UnityEngine.Advertisements.Advertisement.Shown);
        Assert.True(ProfileData.CurrentCar.IsDiskPurchased[1]);
        Assert.Equal(5000, Player.PlayerSilver);
        ui.gameObject.SetActive(false);
        Assert.Equal(1, ProfileData.CurrentCar.DiskAndColorIndex[0]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CustomisationTabsBuildOneSetAndKeepTheSavedColourOnReopen()
    {
        Garage();
        // Colour 1 is set as owned and chosen before the screen opens, so the reopen checks below
        // can show it is kept.
        ProfileData.CurrentCar.IsColorPurchased[1] = true;
        ProfileData.CurrentCar.ColorBodyIndex = 1;
        var ui = Customization();

        ui.defaultViewButton.onClick.Invoke();
        Engine.Frames(2);
        // The colour tab lists 4 items. Pressing the disk tab twice empties the colour list and
        // leaves 3 disks, not 6, so a repeated press does not build a second set.
        Assert.Equal(4, ui.ScrollViewColor.content.childCount);
        ui.DisksButton.onClick.Invoke();
        ui.DisksButton.onClick.Invoke();
        Engine.Frames(2);
        Assert.Equal((0, 3), (ui.ScrollViewColor.content.childCount, ui.ScrollViewDisks.content.childCount));

        // Closing, reopening, switching to disks and closing again keeps colour 1, since it was
        // owned.
        ui.gameObject.SetActive(false);
        ui.gameObject.SetActive(true);
        ui.DisksButton.onClick.Invoke();
        Engine.Frames(2);
        ui.gameObject.SetActive(false);
        Assert.Equal(1, ProfileData.CurrentCar.ColorBodyIndex);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TextAnimLaysOutAllButTheFirstCharactersItsTypeSkips()
    {
        // The animation gets 14 Text children to use as its character slots.
        var anim = Ui<UITextAnim>(a => { for (int i = 0; i < 14; i++) Child<Text>(a.gameObject); });
        Engine.Frames(1);
        // A slot counts as laid out when its height is 120.
        bool[] Laid(int n) => anim.TextCombo.Take(n).Select(t => t.rectTransform.sizeDelta.y == 120).ToArray();
        // After the first frame, slots 0 to 2 are not laid out and slot 3 is.
        Assert.Equal(new[] { false, false, false, true }, Laid(4));

        // After an AA animation of "abc", slot 2 is laid out too, so AA leaves only the first two
        // slots skipped.
        anim.StartCoroutine(anim.ActivateAnimText("abc", UITextAnim.TypeGoodness.AA));
        Assert.Equal(new[] { false, false, true }, Laid(3));
    }

    /// <summary>The garage canvas with the panel controller (its counters set as the scene sets them) and the prefabs its buttons open.</summary>
    static UIPanelController Panels()
    {
        // Each panel prefab is registered under its Resources path and named without the leading
        // "UI/": "UI/Panel[AutoStore]" gives an object named "Panel[AutoStore]". Its copies are
        // then named "Panel[AutoStore](Clone)", which Open looks for.
        foreach (var path in new[] { "UI/Panel[AutoStore]", "UI/Panel[Customization]", "UI/Panel-Upgrades", "UI/Panel[MapSelection]", "UI/Panel[Settings]", "UI/Panel[Contracts]", "UI/Panel[Leaderboard]" })
            Resources.Register(path, new GameObject(path.Substring(3), typeof(RectTransform)));
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        // The canvas hangs under a Garage object, so transform.root in Open is that object and its
        // search covers the whole garage.
        canvas.transform.SetParent(new GameObject("Garage").transform);
        var panels = Ui<UIPanelController>(c =>
        {
            c.transform.SetParent(canvas.transform);
            c.PanelBars = new GameObject("PanelBars", typeof(RectTransform)).GetComponent<RectTransform>();
            c.PanelBars.SetParent(canvas.transform);
            // Each garage counter gets a Text body to write into.
            foreach (var counter in c.GarageCounters)
                counter.body = Add<Text>();
        });
        Engine.Frames(10);
        return panels;
    }

    /// <summary>
    /// Only active objects are searched, so a panel that was hidden or destroyed counts as not
    /// open.
    /// </summary>
    static bool Open(UIPanelController panels, string name) =>
        panels.transform.root.GetComponentsInChildren<RectTransform>().Any(t => t.name == name + "(Clone)");

    [Fact]
    public void GarageButtonsOpenTheirPanelsAndBackClosesThem()
    {
        Garage();
        var panels = Panels();
        // Contracts is left out because it has level and car conditions, which the next test
        // covers.
        var buttons = new[] { (panels.AutoStore, "Panel[AutoStore]"), (panels.Custom, "Panel[Customization]"), (panels.Upgrade, "Panel-Upgrades"),
            (panels.Changes, "Panel[MapSelection]"), (panels.Settings, "Panel[Settings]"), (panels.Leaderboard, "Panel[Leaderboard]") };

        foreach (var (button, panel) in buttons)
        {
            // Opening a panel hides the controller and shows Back. Back removes the copy after a
            // frame, shows the controller again and returns the state to MAIN.
            button.onClick.Invoke();
            Assert.True(Open(panels, panel), panel);
            Assert.False(panels.gameObject.activeSelf);
            Assert.True(panels.Back.gameObject.activeSelf);

            panels.Back.onClick.Invoke();
            Engine.Frames(1);
            Assert.False(Open(panels, panel), panel);
            Assert.True(panels.gameObject.activeSelf);
            Assert.Equal(GarageState.MAIN, panels.garageState);
        }
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ContractsNeedTwoOwnedCarsAndLevelFour()
    {
        Garage();
        var error = Ui<ErrorPanel>();
        var panels = Panels();

        // With one owned car, Contracts shows an error. With two owned cars at level 3 it still
        // does. At level 4 the panel opens and the top panel is hidden.
        panels.Contracts.onClick.Invoke();
        Assert.True(error.IsShow);
        Assert.True(panels.gameObject.activeSelf);
        Assert.False(Open(panels, "Panel[Contracts]"));

        error.hide();
        Player.GetCarById(3).UpdateRentData(RentType.FULL, 0);
        Player.PlayerLevel = 3;
        panels.Contracts.onClick.Invoke();
        Assert.True(error.IsShow);
        Assert.False(Open(panels, "Panel[Contracts]"));

        Player.PlayerLevel = 4;
        panels.Contracts.onClick.Invoke();
        Assert.True(Open(panels, "Panel[Contracts]"));
        Assert.False(panels.TopPanel.gameObject.activeSelf);
    }

    [Fact]
    public void ProfileAndMoneyShowLevelAndMoneyAsTheyChange()
    {
        Garage();
        var profile = Ui<Profile_UI>();
        var money = Ui<MoneyUI>();
        Engine.Frames(1);
        // A new profile shows level 1 at 0/100 exp, 5 000 silver with a space as the thousands
        // separator, and 20 gold. Spending 1500 shows 3 500, and 150 exp passes the 100 needed for
        // level 2.
        Assert.Equal("1", profile.PlayerLevel.text);
        Assert.Equal("0/100", profile.PlayerEXP.text);
        Assert.Equal("5 000", money.PlayerSilver.text.Trim());
        Assert.Equal("20", money.PlayerGold.text.Trim());

        Player.SpendMoney(1500, MoneyType.InGame);
        Assert.Equal("3 500", money.PlayerSilver.text.Trim());
        Player.AddExp(150);
        Assert.Equal("2", profile.PlayerLevel.text);
    }
}
