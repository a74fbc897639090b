/*
 * Tests of the shop: store start-up and prices, real-money purchases paid in the store and checked
 * through receipt validation, the bank's lots and bonuses, premium, no-ads and keys, and the
 * garage's offers. StartShop fixes the backend clock to noon on a chosen day of the current week
 * and clears the offers' static state, so each run sees the same offer order. Garage builds the
 * garage canvas, its popups and the prefabs its buttons instantiate, with Texts and Set filling
 * the fields the inspector would. Buy sets up the store payment and the validator's answer,
 * clicks, and runs 30 frames so validation can settle; Dispose puts the real clock back.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 37-41: the store, real-money purchases through receipt validation, the bank, premium, no-ads and keys,
/// and the offers, on a started game with the garage and the bank built as the scene and prefabs hold them.
/// </summary>
public class ShopTests : World
{
    static GooglePlayProduct Product(int id) => GameData.Instance.GameDataBase.GetGooglePlayProduct(id);

    /// <summary>
    /// Starts the game on a weekday (or a Saturday) of this week and waits for the store's prices; the offer
    /// slot's order starts afresh as in a new run.
    /// </summary>
    static void StartShop(bool weekend = false)
    {
        // DayOfWeek counts from Sunday as 0, so 3 picks Wednesday and 6 Saturday of the same week;
        // on a Friday (5) the offset is 3 - 5 = -2 days, then twelve hours are added for noon.
        var day = System.DateTime.UtcNow.Date.AddDays((weekend ? 6 : 3) - (int)System.DateTime.UtcNow.DayOfWeek).AddHours(12);
        StandIn.Backend.Clock = () => day;
        // Validation is set to fail and its request log is cleared, so only purchases made through
        // Buy are validated.
        AppsFlyer.StandInValidNext = false;
        AppsFlyer.ValidationRequests.Clear();
        OffersButtonsController.WeekendOfferData = null;
        // The controller's private static items list is cleared through reflection, since static
        // fields outlive a test.
        typeof(OffersButtonsController).GetField("items", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        ServerHolds("currentVersionAndroid", Application.version);
        StartGame();
        // Waits up to 5 seconds for the store to write a price for product 11.
        RunUntil(() => !string.IsNullOrEmpty(Product(11).Price), 5f);
    }

    /// <summary>The player pays in the store and, when valid, the validator accepts the receipt; frames run until it is settled.</summary>
    static void Buy(System.Action click, string storeId, bool valid = true)
    {
        // The store will pay the next purchase of this store id, and the validator gives the
        // chosen answer for it.
        StandInStore.PayNext(storeId);
        AppsFlyer.StandInValidNext = valid;
        Engine.Run(click);
        // Thirty frames let the payment, the validation and the grant complete before assertions.
        Engine.Frames(30);
    }

    /// <summary>
    /// The garage: the podium with the current car, the garage panel controller and the offer slot under the
    /// canvas, the confirmation and not-enough-money popups, and the prefabs its buttons open.
    /// </summary>
    static UIPanelController Garage(bool weekend = false)
    {
        StartShop(weekend);
        Add<TournamentController>();
        CarPrefab(ProfileData.CurrentAuto.NameId);
        Add<Spawn>();
        // Each popup prefab gets the Text fields it fills when shown.
        var offerPopup = Prefab<OfferPopUpManager>("OfferPopUp");
        Set(offerPopup, "details", Texts(offerPopup, 3));
        var specialPopup = Prefab<SpecialOfferBankPopup>("SpecialOfferBankPopup");
        Set(specialPopup, "details", Texts(specialPopup, 4));
        var weekendContent = Prefab<WeekendOfferContent>("WeekendOffer/WeekendOfferContent");
        Set(weekendContent, "valuesFields", Texts(weekendContent, 3));
        Prefab<PremPanel>("UI/Canvas-prem popup");
        BankPrefab(offerPopup, specialPopup);

        // The canvas stays inactive while its children are wired, so their start-up code runs only
        // after every field is set, when it is activated.
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.SetActive(false);
        var controller = Child<UIPanelController>(canvas, "UIPanelController");
        // Each garage counter gets a Text named by its ID to write into.
        foreach (var counter in controller.GarageCounters)
            counter.body = Add<Text>(counter.ID);
        var offers = Child<OffersButtonsController>(canvas, "Offers");
        var button = Child<OfferButton>(offers.gameObject, "OfferButton");
        Set(button, "offerPopupPrefab", offerPopup);
        Set(button, "SpecialOfferPopupPrefab", specialPopup);
        Set(offers, "offerButton", button);
        Set(offers, "weekendOffer", Child<WeekendOfferManager>(offers.gameObject, "WeekendOffer"));
        Set(offers, "FreeGold", Child<AdvRewardButton>(offers.gameObject, "FreeGold"));
        canvas.SetActive(true);
        Ui<PurchasePanel>();
        Ui<NotEnoughMoneyUI>();
        Engine.Frames(1);
        return controller;
    }

    /// <summary>A prefab as the asset folder holds it (no messages until instantiated).</summary>
    static T Prefab<T>(string path) where T : Component
    {
        // The object is registered with the resources under the given path, so code loading that
        // path gets this object.
        var go = new GameObject(path, typeof(RectTransform));
        Resources.Register(path, go);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Creates n child Texts named Text0 upward on the owner.
    /// </summary>
    static Text[] Texts(Component owner, int n) => Enumerable.Range(0, n).Select(i => Child<Text>(owner.gameObject, "Text" + i)).ToArray();

    /// <summary>
    /// UI/Panel[RightMoneyBar]: the bank with its four tabs, the silver and gold lots with the first-purchase bonus
    /// over the gold ones, the in-game-currency lot, the premium items, the no-ads and the key buttons, two special-offer cards.
    /// </summary>
    static GameObject BankPrefab(OfferPopUpManager offerPopup, SpecialOfferBankPopup specialPopup)
    {
        var bank = new GameObject("Panel[RightMoneyBar]", typeof(RectTransform));
        Resources.Register("UI/Panel[RightMoneyBar]", bank);
        bank.AddComponent<BankUI>();
        // One price lot per product id; 21 is the lot priced in game currency.
        var lots = new[] { 1, 2, 11, 12, 21 }.Select(id =>
        {
            var lot = Child<InitializeInAppPrice>(bank, "Lot" + id);
            Set(lot, "productId", id);
            return lot;
        }).ToArray();
        // The first-purchase bonus covers the two gold lots, 11 and 12.
        Set(bank.AddComponent<FirstPurchaseBonus>(), "lots", new[] { lots[2], lots[3] });
        Child<PremiumBankItem>(bank, "Prem201").productId = 201;
        Child<PremiumBankItem>(bank, "Prem203").productId = 203;
        Child<PurchaseNoADS>(bank, "NoADS").productId = 100;
        Child<KeyPurchaseButton>(bank, "Keys");
        // Special-offer cards 1 and 4 open the same popups as the garage offer button.
        foreach (int id in new[] { 1, 4 })
        {
            var card = Child<SpecialOfferInBank>(bank, "Special" + id);
            Set(card, "offerId", id);
            Set(card, "offerPopupPrefab", offerPopup);
            Set(card, "SpecialOfferPopupPrefab", specialPopup);
        }
        return bank;
    }

    public override void Dispose()
    {
        // The clock is restored before base cleanup so later tests see real time.
        StandIn.Backend.Clock = () => System.DateTime.UtcNow;
        base.Dispose();
    }

    /// <summary>
    /// Finds a direct child by name and returns its component.
    /// </summary>
    static T In<T>(Component root, string name) where T : Component => root.transform.Find(name).GetComponent<T>();
    /// <summary>
    /// Reads the text of a Text held in a field of the component.
    /// </summary>
    static string Text(Component c, string field) => Get<Text>(c, field).text;

    // Job 37
    [Fact]
    public void StoreStartRegistersProductsAndWritesTheirPrices()
    {
        StartShop();

        Assert.Empty(Engine.Exceptions);
        // Every product with a store id gets a price starting with "$".
        foreach (var product in GameData.Instance.GameDataBase.GoogleProducts.Where(p => p.GetStoreProductID() != ""))
            Assert.StartsWith("$", product.Price);
        // Product 21 gets no store price.
        Assert.Null(Product(21).Price);
    }

    // Job 38
    [Fact]
    public void PaidAndValidatedPurchaseGrantsItsRewardsOnce()
    {
        StartShop();
        int gold = Player.PlayerGold;

        // A paid, valid purchase of product 11 grants 100 gold once, with 300 more frames to show
        // no repeat grant.
        Buy(() => In_app_purchasing.Instance.BuyProduct(11), "gold_pack_1");
        Engine.Frames(300);

        Assert.Empty(Engine.Exceptions);
        Assert.Equal(gold + 100, Player.PlayerGold);
        Assert.Single(AppsFlyer.ValidationRequests);
        // The purchase event carries the store's price string as revenue.
        Assert.Contains(AppsFlyer.Events, e => e.Name == "af_purchase" && e.Values["af_revenue"] == Product(11).Price);
        // Once granted, the saved validation queue is empty.
        Assert.Equal("{\"purchases\":[]}", PlayerPrefs.GetString("purchasesValidationQueue"));
    }

    [Fact]
    public void UnpaidOrUnvalidatedPurchaseGrantsNothingUntilItsReceiptIsValid()
    {
        StartShop();
        int gold = Player.PlayerGold;

        // Without a store payment nothing is sent for validation.
        Engine.Run(() => In_app_purchasing.Instance.BuyProduct(11));
        Engine.Frames(60);
        Assert.Empty(AppsFlyer.ValidationRequests);

        // A paid purchase whose receipt fails grants nothing, and its validation is retried.
        Buy(() => In_app_purchasing.Instance.BuyProduct(11), "gold_pack_1", valid: false);
        Engine.Frames(300);
        Assert.Equal(gold, Player.PlayerGold);
        Assert.True(AppsFlyer.ValidationRequests.Count > 1);

        // The paid purchase waits in its queue through a restart and is granted once its receipt is valid.
        Engine.Reset();
        InitializationManager.currentState = InitializationManager.InitializationState.FIREBASE;
        AppsFlyer.StandInValidNext = true;
        StartGame();
        Engine.Frames(300);
        Assert.Equal(gold + 100, Player.PlayerGold);
        Assert.Equal("{\"purchases\":[]}", PlayerPrefs.GetString("purchasesValidationQueue"));
    }

    // Job 39
    [Fact]
    public void BankShowsLotsWithBonusesAndSellsAnInGameLot()
    {
        var bank = OpenBank(Garage());

        // The bank opens on its gold tab.
        Assert.True(Get<GameObject>(bank, "panelGold").activeSelf);
        Assert.False(Get<GameObject>(bank, "panelSilver").activeSelf);
        var first = In<InitializeInAppPrice>(bank, "Lot11");
        Assert.Equal(Product(11).Price, Text(first, "priceField"));
        // The first gold lot shows 200 with its usual 100 beside it, the first-purchase doubling.
        Assert.Equal("200", Text(first, "countField"));
        Assert.Equal("100", Text(first, "oldReward"));
        Assert.True(Get<GameObject>(In<InitializeInAppPrice>(bank, "Lot12"), "bestOffer").activeSelf);
        var bonus = In<InitializeInAppPrice>(bank, "Lot2");
        // Lot 2 shows its usual 50000 and a 25% bonus line.
        Assert.Equal("50000", Text(bonus, "oldReward"));
        Assert.Equal("+25% bonus", Text(bonus, "bottomText"));
        var inGame = In<InitializeInAppPrice>(bank, "Lot21");
        Assert.Equal("25", Text(inGame, "priceField"));

        // With exactly 25 gold, the in-game lot takes all of it and gives 20000 silver.
        Player.PlayerGold = 25;
        int silver = Player.PlayerSilver;
        inGame.onClick();
        PurchasePanel.Instance.onClick_yes();

        Assert.Equal(0, Player.PlayerGold);
        Assert.Equal(silver + 20000, Player.PlayerSilver);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FirstPurchaseDoublesOnlyTheFirstLot()
    {
        var bank = OpenBank(Garage());
        int gold = Player.PlayerGold;

        // The first purchase of lot 11 gives 200, the second 100; lot 11 loses its bonus while lot
        // 12 keeps its own.
        Buy(() => In_app_purchasing.Instance.BuyProduct(11), "gold_pack_1");
        Assert.Equal(gold + 200, Player.PlayerGold);
        Buy(() => In_app_purchasing.Instance.BuyProduct(11), "gold_pack_1");
        Assert.Equal(gold + 300, Player.PlayerGold);
        Assert.False(In<InitializeInAppPrice>(bank, "Lot11").FirstPurchaseBonus);
        Assert.True(In<InitializeInAppPrice>(bank, "Lot12").FirstPurchaseBonus);
    }

    [Fact]
    public void InGameLotWithoutTheMoneyIsRefusedAndLeadsToTheRightTab()
    {
        var garage = Garage();
        // The Silver button opens the bank before the in-game lot is tried.
        garage.Silver.onClick.Invoke();
        Engine.Frames(1);
        int silver = Player.PlayerSilver;

        // With 20 gold the 25-gold lot is refused: silver is unchanged and the not-enough popup
        // opens the bank on the gold tab, the currency that was lacking.
        In<InitializeInAppPrice>(Object.FindObjectOfType<BankUI>(), "Lot21").onClick();
        PurchasePanel.Instance.onClick_yes();
        Assert.Equal(silver, Player.PlayerSilver);
        Assert.Equal(20, Player.PlayerGold);
        Object.FindObjectOfType<NotEnoughMoneyUI>().onClick_openBank();
        Engine.Frames(1);
        Assert.True(Get<GameObject>(Object.FindObjectOfType<BankUI>(), "panelGold").activeSelf);

        // Lacking silver with show set opens the popup again, and its bank button now shows the
        // silver tab, still in the same single bank.
        Assert.False(GameManager.Instance.CheckMoney(silver + 1, MoneyType.InGame, true));
        Object.FindObjectOfType<NotEnoughMoneyUI>().onClick_openBank();
        Engine.Frames(1);
        Assert.True(Get<GameObject>(Object.FindObjectOfType<BankUI>(), "panelSilver").activeSelf);
        Assert.Single(Object.FindObjectsOfType<BankUI>());
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>Back to the garage's main screen, then the bank opened by its Gold button.</summary>
    static BankUI OpenBank(UIPanelController garage)
    {
        // Back returns to the garage's main screen, from which Gold opens the bank.
        garage.Back.onClick.Invoke();
        garage.Gold.onClick.Invoke();
        Engine.Frames(1);
        return Object.FindObjectOfType<BankUI>();
    }

    // Job 40
    [Fact]
    public void PremiumIsBoughtActivatedAndItsFactorsApplied()
    {
        var bank = OpenBank(Garage());
        BankUI.ShowPrems();
        var item = In<PremiumBankItem>(bank, "Prem201");
        Assert.Equal(Product(201).Price, item.priceField.text);
        // The 201 item shows the store price and a 150% cash factor.
        Assert.Equal("150%", Text(item, "cashPercentage"));

        item.onClick_open();
        var panel = Object.FindObjectOfType<PremPanel>();
        Assert.Equal(Product(201).Price, Text(panel, "priceField"));
        // The item's panel sells premium 1 through the store; once granted the item hides and the
        // panel is destroyed.
        Buy(panel.onClick_purchase, "premium_1");

        Assert.True(Player.IsPremiumActive(1));
        Assert.False(item.gameObject.activeSelf);
        Assert.Null(Object.FindObjectOfType<PremPanel>());
        var rewards = new RaceRewards(new RaceResult(0, 1000, 3, 0, 0, 0));
        // With premium active, race money and experience are the totals times 1.5, rounded up.
        Assert.Equal(Mathf.CeilToInt(rewards.totalMoney * 1.5f), rewards.UserMoney);
        Assert.Equal(Mathf.CeilToInt(rewards.totalExp * 1.5f), rewards.UserExp);

        // 90090 seconds is 1 day, 1 hour, 1 minute and 30 seconds, shown as 01:01:01.
        Player.PremiumEndTime = System.DateTime.UtcNow.AddSeconds(90090).Ticks;
        var timer = Add<PremiumTimer>();
        Assert.Equal("Premium: 01:01:01", Text(timer, "timerText"));
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>A panel placed in the scene starts hidden and, shown for an item, keeps its premium image.</summary>
    [Fact]
    public void ScenePremPanelShowsItsImageForAnItem()
    {
        var bank = OpenBank(Garage());
        var sprite = new Sprite();
        // A panel that starts in the scene with initedOnStart set is hidden until an item opens
        // it, and opening keeps its own image.
        var panel = Ui<PremPanel>(p => { Set(p, "initedOnStart", true); Get<Image>(p, "premImage").sprite = sprite; });
        Assert.False(panel.gameObject.activeSelf);

        In<PremiumBankItem>(bank, "Prem201").onClick_open();
        Assert.True(panel.gameObject.activeSelf);
        Assert.Same(sprite, Get<Image>(panel, "premImage").sprite);
    }

    [Fact]
    public void NoAdsAndKeysAreGranted()
    {
        var garage = Garage();
        var bank = OpenBank(garage);
        var noAds = In<PurchaseNoADS>(bank, "NoADS");
        var keys = In<KeyPurchaseButton>(bank, "Keys");
        // The no-ads button shows its store price; the key count starts at 0.
        Assert.Equal(Product(100).Price, noAds.price.text);
        Assert.Equal("Keys: 0", Text(keys, "quantityField"));

        Buy(noAds.onClick, "no_ads");
        Buy(keys.onClick, "key_pack");

        Assert.True(ProfileData.Instance.GetIsNoADS());
        Assert.Equal(1, Player.PlayerKeys);
        Assert.Equal("Keys: 1", Text(keys, "quantityField"));
        // After buying no-ads, a reopened bank hides its button; keys rise to 1 and the label
        // follows.
        Assert.False(In<PurchaseNoADS>(OpenBank(garage), "NoADS").gameObject.activeSelf);
    }

    [Fact]
    public void InGamePremiumIsGrantedOnlyWithTheMoney()
    {
        var item = In<PremiumBankItem>(OpenBank(Garage()), "Prem203");
        // Premium 203 costs 300 in game gold.
        Assert.Equal("300", item.priceField.text);

        // Without the gold the premium stays off and the not-enough popup appears; with exactly
        // 300 it is granted and gold drops to 0.
        item.onClick_purchase();
        PurchasePanel.Instance.onClick_yes();
        Assert.False(Player.IsPremiumActive(3));
        Assert.True(Object.FindObjectOfType<NotEnoughMoneyUI>() != null);

        Player.PlayerGold = 300;
        item.onClick_purchase();
        PurchasePanel.Instance.onClick_yes();
        Assert.True(Player.IsPremiumActive(3));
        Assert.Equal(0, Player.PlayerGold);
    }

    // Job 41
    [Fact]
    public void PromoSlotShowsTheTimedOfferAndABoughtOfferIsTakenAndHidden()
    {
        Garage();
        var button = Object.FindObjectOfType<OfferButton>();
        // Offer 1 is active and the slot shows product 401's price.
        Assert.True(OfferButton.IsActive(1));
        Assert.Equal(Product(401).Price, Text(button, "newPrice"));
        // A special offer hides the timer; the timed offer shown after it brings it back.
        var timed = GameData.Instance.GameDataBase.GetOffer(1);
        // A special offer hides the slot's timer; showing the timed offer again brings it back.
        button.Show(GameData.Instance.GameDataBase.GetSpecialOffer(1));
        Assert.False(Get<Text>(button, "timer").gameObject.activeSelf);
        button.Show(timed);
        Assert.True(Get<Text>(button, "timer").gameObject.activeSelf);

        button.onClick();
        var popup = Object.FindObjectOfType<OfferPopUpManager>();
        // The popup lists 20000 silver as the first detail, and buying gives exactly that and
        // marks the offer taken.
        Assert.Equal("+20000", Get<Text[]>(popup, "details")[0].text);
        int silver = Player.PlayerSilver;
        Buy(popup.onClick_purchase, "offer_1");

        Assert.Equal(silver + 20000, Player.PlayerSilver);
        Assert.True(Player.GetOfferData(1).taken);
        Assert.Null(Object.FindObjectOfType<OfferPopUpManager>());
        // An applied offer is not granted again.
        Buy(() => In_app_purchasing.Instance.BuyProduct("offer_1"), "offer_1");
        Assert.Equal(silver + 20000, Player.PlayerSilver);
        Assert.Single(AppsFlyer.ValidationRequests);
        var offers = Object.FindObjectOfType<OffersButtonsController>();
        // Over 40 queue updates the taken offer never appears, and exactly one of the offer button
        // and the no-ads button is active each time.
        for (int i = 0; i < 40; i++)
        {
            OffersButtonsController.UpdateQueue();
            Assert.False(OfferButton.IsActive(1) && button.gameObject.activeSelf);
            Assert.NotEqual(button.gameObject.activeSelf, Get<Button>(offers, "NoADS").gameObject.activeSelf);
        }
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WeekendOfferIsShownAndGrantedOncePerWeek()
    {
        Garage(weekend: true);
        // Waits up to 5 seconds for the weekend offer's data.
        RunUntil(() => OffersButtonsController.WeekendOfferData != null, 5f);
        // A player of a month: the first-days offers are over, so the slot holds the weekend offer alone.
        Player.installDate = System.DateTime.UtcNow.AddDays(-30).Ticks;
        OffersButtonsController.UpdateQueue();
        Engine.Frames(1);
        var content = Object.FindObjectOfType<WeekendOfferContent>();
        // The weekend content shows 300 in its second value field and product 999's price in its
        // description.
        Assert.Equal("300", Get<Text[]>(content, "valuesFields")[1].text);
        Assert.Contains(Product(999).Price, Text(content, "description"));
        int gold = Player.PlayerGold, silver = Player.PlayerSilver;

        // This purchase grants 400 gold and 50000 silver and closes the weekend content; the next
        // purchase of the same product grants only 100 gold.
        Buy(() => In_app_purchasing.Instance.BuyProduct(11), "gold_pack_1");   // priced as the weekend offer
        Assert.Equal(gold + 400, Player.PlayerGold);
        Assert.Equal(silver + 50000, Player.PlayerSilver);
        Assert.Null(Object.FindObjectOfType<WeekendOfferContent>());

        Buy(() => In_app_purchasing.Instance.BuyProduct(11), "gold_pack_1");
        Assert.Equal(gold + 500, Player.PlayerGold);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SpecialOfferInTheBankIsBoughtAndThenHidden()
    {
        var bank = OpenBank(Garage());
        var related = In<SpecialOfferInBank>(bank, "Special1");
        // Card 1 shows product 401's price with a timer; card 4 shows product 504's price and a
        // 50% discount.
        Assert.Equal(Product(401).Price, Text(related, "price"));
        Assert.True(Get<Text>(related, "timer").gameObject.activeSelf);
        var card = In<SpecialOfferInBank>(bank, "Special4");
        Assert.Equal(Product(504).Price, Text(card, "price"));
        Assert.Equal("Discount 50 %", Text(card, "benefit"));

        card.onClick();
        var popup = Object.FindObjectOfType<SpecialOfferBankPopup>();
        // Buying special offer 4 gives car 34 fully owned, closes its popup, and hides card 4 in a
        // reopened bank.
        Buy(popup.onClick_purchase, "special_offer_4");

        Assert.Equal(RentType.FULL, Player.GetCarById(34).RentType);
        Assert.Null(Object.FindObjectOfType<SpecialOfferBankPopup>());
        bank = OpenBank(UIPanelController.Instance);
        Assert.False(In<SpecialOfferInBank>(bank, "Special4").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void InARaceNotEnoughMoneyOpensTheInGameBankOnGold()
    {
        Garage();
        // The track scene is loaded, so the bank must come from the race's own in-game bank.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Loader.TRACK1_SCENE);
        var inGameBank = Prefab<InGameBank>("InGameBank");
        Set(inGameBank, "bankPrefab", Resources.Load<GameObject>("UI/Panel[RightMoneyBar]"));
        var creator = new GameObject("FinishUICreator");
        // The creator stays inactive until its prefab field is set, so its start-up sees the
        // in-game bank.
        creator.SetActive(false);
        Set(creator.AddComponent<FinishUICreator>(), "inGameBankPrefab", inGameBank);
        creator.SetActive(true);
        var notEnough = Ui<NotEnoughMoneyUI>();
        Engine.Frames(1);

        // Opening the bank from the in-game not-enough popup places the bank under an InGameBank
        // and shows the gold tab.
        NotEnoughMoneyUI.Show(MoneyType.InGame);
        notEnough.onClick_openBank();

        var bank = Object.FindObjectOfType<BankUI>();
        Assert.NotNull(bank.transform.parent.GetComponent<InGameBank>());
        Assert.True(Get<GameObject>(bank, "panelGold").activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

}
