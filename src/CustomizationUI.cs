/*
 * Drives the car customization screen, where the player previews, selects and buys body colours or
 * wheel disks for the current car. OnInitialized picks a tab, BuildPanels clones one item panel
 * per catalogue entry, and PanelConstructor wires each panel so that a click runs UpdateInfo: it
 * redraws the highlight, previews the item on the car through AcceptSettings, and shows the price
 * through AddPrices. A purchase records the item through Take, for currency or for a rewarded ad.
 * On teardown or disable, OnDestruct keeps an owned preview in the profile and rolls back an
 * unowned one. The Items, IconImage, ChoiceImage and ItemButtons arrays share one index per
 * catalogue entry and are nulled together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomizationUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other code can reach the screen. A later instance replaces it.
    /// </summary>
    public static CustomizationUI Instance;

    /// <summary>
    /// Template cloned once per catalogue entry by BuildPanels. It must carry an ItemPanel
    /// component.
    /// </summary>
    public GameObject PrefabItem;
    /// <summary>
    /// Тестовый пример перебора текстур.
    /// </summary>
    public Sprite itemSprite;
    /// <summary>
    /// Панель с плашками цветов.
    /// </summary>
    public GameObject PanelColor;
    /// <summary>
    /// Панель с плашками кастомных дисков.
    /// </summary>
    public GameObject PanelDisk;
    /// <summary>
    /// The colour and disk panels are parented under the content of these two scroll views, and
    /// OnDestruct(CustomizeType) clears them from there.
    /// </summary>
    public ScrollRect ScrollViewColor;
    public ScrollRect ScrollViewDisks;
    /// <summary>
    /// Кнопка стандартного режима кастомизации.
    /// </summary>
    public Button defaultViewButton;
    /// <summary>
    /// Кнопка режима кастомизации дисков.
    /// </summary>
    public Button DisksButton;

    /// <summary>
    /// Shown only while the selected item is not owned (see AcceptSettings).
    /// </summary>
    public GameObject PanelPrice;
    /// <summary>
    /// Кнопка цены в золоте.
    /// </summary>
    public Button goldButton;
    /// <summary>
    /// Кнопка бесплатной покупки (рекламы).
    /// </summary>
    public Button freeButton;
    /// <summary>
    /// Иконка золота на кнопке с ценой.
    /// </summary>
    [SerializeField]
    private GameObject goldButtonIcon;
    /// <summary>
    /// Кнопка цены в деньгах.
    /// </summary>
    public Button moneyButton;
    /// <summary>
    /// Иконка денег на кнопке с ценой.
    /// </summary>
    [SerializeField]
    private GameObject moneyButtonIcon;
    /// <summary>
    /// Ценник в золоте.
    /// </summary>
    public Text goldPrice;
    /// <summary>
    /// Ценник в денгах.
    /// </summary>
    public Text moneyPrice;

    /// <summary>
    /// Массив панелек на экране.
    /// </summary>
    private ItemPanel[] Items;
    /// <summary>
    /// ChoiceImage, IconImage and ItemButtons are filled per index by PanelConstructor, run
    /// parallel to Items, and are nulled with it in OnDestruct.
    /// </summary>
    private Image[] ChoiceImage;
    private RawImage[] IconImage;
    private Button[] ItemButtons;
    /// <summary>
    /// Панелька цвета с динамическим градиентом.
    /// </summary>
    private ItemPanel DynamicColorItem;

    /// <summary>
    /// Текущий выбранный цвет кузова.
    /// </summary>
    private int CurrentIndexColor = 0;
    /// <summary>
    /// Текущий выбранный тип дисков.
    /// </summary>
    private int CurrentIndexDisk = 0;

    /// <summary>
    /// Предыдущий выбранный цвет кузова.
    /// </summary>
    private int OldIndexColor = 0;
    /// <summary>
    /// Предыдущий выбранный тип дисков.
    /// </summary>
    private int OldIndexDisk = 0;

    /// <summary>
    /// Active tab. ItemCount, GetIndex, AddPrices, the purchase handlers and Update all read it, so
    /// it must be set before BuildPanels runs.
    /// </summary>
    private CustomizeType CustomizeType;
    /// <summary>
    /// Index of the item whose price is shown and which a purchase grants. AcceptSettings sets it
    /// to the current colour or disk index.
    /// </summary>
    private int chosenIndex = 0;

    /// <summary>
    /// dynamicColorLerp is a ping-pong value between 0 and 1 that drives the gradient of the
    /// animated colour panel. dynamicColorSign is its current direction.
    /// </summary>
    private float dynamicColorLerp = 0;
    private float dynamicColorSign = 1;

    /// <summary>
    /// Количество элементов типа текущей кастомизации.
    /// </summary>
    private int ItemCount
    {
        // Looked up from the catalogue on every access, so each loop bound below queries the
        // database again. Tabs other than colours and disks give 0.
        get
        {
            int count = 0;
            if (CustomizeType == CustomizeType.COLORS)
            {
                count = GameData.Instance.GameDataBase.GetCarById(Singleton<GameManager>.Instance.CurrentCar.CarId).Colors.Length;
            }
            else if (CustomizeType == CustomizeType.DISKS)
            {
                count = GameData.Instance.GameDataBase.GetCarById(Singleton<GameManager>.Instance.CurrentCar.CarId).Disks.Length;
            }

            return count;
        }
    }


    /// <summary>
    /// Fallback timer that hides the loading overlay if a rewarded ad never reports back. It is
    /// kept so that a repeat request or onWatch can stop it.
    /// </summary>
    private Coroutine disableLoaderCor = null;


    #region init
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Index of the item selected in the active tab, or 0 when neither tab is active. Take passes
    /// this to PurchaseUI.
    /// </summary>
    public int GetIndex()
    {
        return CustomizeType == CustomizeType.COLORS ? CurrentIndexColor : CustomizeType == CustomizeType.DISKS ? CurrentIndexDisk : 0;
    }

    /// <summary>
    /// Waits one frame, then simulates a press of the default view button so the screen opens in
    /// its standard mode.
    /// </summary>
    private IEnumerator Start()
    {
        yield return null;

        Debug.Log(ProfileData.CurrentCar.carId + " CarID");
        defaultViewButton.onClick.Invoke();
    }

    /// <summary>
    /// The disks tab button is hidden for the car whose id is 34 and shown for every other car.
    /// This is re-evaluated on each enable.
    /// </summary>
    private void OnEnable()
    {
        if (ProfileData.CurrentCar.carId == 34)
        {
            DisksButton.gameObject.SetActive(false);
        }
        else
        {
            DisksButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Commits or reverts the pending preview and clears the panels. It also drops the animated
    /// panel so Update stops driving a panel that was destroyed.
    /// </summary>
    private void OnDisable()
    {
        OnDestruct();
        PurchasePanel.onPurchased -= onClick_yes;
        DynamicColorItem = null;
    }
    #endregion


    /// <summary>
    /// Full refresh after a selection changes. The order matters: AcceptSettings sets chosenIndex,
    /// and AddPrices reads chosenIndex to pick the price.
    /// </summary>
    public void UpdateInfo(CustomizeType type)
    {
        InspectorAutoUI(type);
        AcceptSettings(type);
        AddPrices(CurrentIndexColor, type);
        if(QuestSystem.QuestManager.Instance != null)
        {
            QuestSystem.QuestManager.Instance.IsReadyTutorial = true;
        }
    }

    /// <summary>
    /// Выделение выбранного цвета и недоступность кнопки его покупки.
    /// </summary>
    private void InspectorAutoUI(CustomizeType type)
    {
        // Declared outside the loop, but it is reassigned for each index in the colour and disk
        // cases.
        bool chosen = false;
        for (int i = 0; i < ItemCount; ++i)
        {
            bool[] purchased = null;

            CarData car = ProfileData.CurrentCar;
            switch (type)
            {
                case CustomizeType.COLORS:
                    chosen = i == CurrentIndexColor;
                    purchased = car.IsColorPurchased;
                    break;
                case CustomizeType.DISKS:
                    chosen = i == CurrentIndexDisk;
                    purchased = car.IsDiskPurchased;
                    break;
                default:
                    break;
            }

            // The selected panel swaps to its active background and is scaled up by 1.15. Every
            // other panel is reset to scale 1.
            Items[i].activeBackground.SetActive(chosen);
            Items[i].unactiveBackground.SetActive(!chosen);
            Items[i].transform.localScale = chosen ? new Vector3(1.15f, 1.15f, 1.15f) : Vector3.one;

            // Only the selected panel's purchase button accepts input, so a buy always refers to
            // the highlighted item.
            ItemButtons[i].interactable = chosen;

            // The bounds check skips the owned marker for catalogue entries beyond the length of
            // the profile's ownership array.
            if (i >= 0 && i < purchased.Length)
            {
                Items[i].ItemPurchased.SetActive(purchased[i]);
            }
        }
    }

    /// <summary>
    ///  Подтверждение выбранного айтема.
    /// </summary>
    public void AcceptSettings(CustomizeType type)
    {
        // Applies the selection as a live preview. It writes the index into the profile at once
        // and repaints the car model. OnDestruct later rolls the value back if the item is not
        // owned.
        Automobile auto = GameData.Instance.GameDataBase.GetCarById(Singleton<GameManager>.Instance.CurrentCar.CarId);

        switch (type)
        {
            case CustomizeType.COLORS:
                {
                    var index = CurrentIndexColor;
                    Debug.Log("CustomizationUI.AcceptColor: index=" + index);
                    ProfileData.CurrentCar.ColorBodyIndex = index;

                    Color color = IconImage[index].color;
                    if (auto.Colors[index].SkinId == null)
                    {
                        color.a = 0;
                    }

                    Singleton<GameManager>.Instance.CurrentCar.SetStylingColor(index);
                    chosenIndex = index;
                    Debug.Log("AcceptSettings: " + (!ProfileData.CurrentCar.IsColorPurchased[index]) + " " + chosenIndex);
                    // The price panel appears only when the previewed colour is unowned. Owned
                    // colours need no purchase UI.
                    PanelPrice.SetActive(!ProfileData.CurrentCar.IsColorPurchased[index]);
                    Debug.Log("RentActive: " + !ProfileData.CurrentCar.IsColorPurchased[index]);
                    Debug.Log("index: " + index);
                }
                break;
            case CustomizeType.DISKS:
                {
                    var index = CurrentIndexDisk;
                    Debug.Log("CustomizationUI.AcceptDisk: index=" + index);

                    // Element 0 of DiskAndColorIndex holds the disk selection. BuildPanels and
                    // OnInitialized read it back from the same slot.
                    ProfileData.CurrentCar.DiskAndColorIndex[0] = index;
                    Singleton<GameManager>.Instance.CurrentCar.SetDisk(index);
                    chosenIndex = index;
                    PanelPrice.SetActive(!ProfileData.CurrentCar.IsDiskPurchased[index]);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Заполняет панель параметрами из data.
    /// </summary>
    public ItemPanel PanelConstructor(ItemPanel item, int index, CustomizeType type)
    {
        // Records this panel's parts at the catalogue index so that InspectorAutoUI and
        // AcceptSettings can reach them later by index.
        ItemButtons[index] = item.Purchase;
        ChoiceImage[index] = item.ChoiseImage;
        IconImage[index] = item.ItemIcon;

        // Clones the icon material so each panel can get its own texture without changing the
        // material the prefab shares.
        Material itemMaterial = Instantiate(IconImage[index].material);

        Automobile auto = GameData.Instance.GameDataBase.GetCarById(Singleton<GameManager>.Instance.CurrentCar.CarId);

        switch (type)
        {
            case CustomizeType.COLORS:
                {
                    ItemButtons[index].interactable = index == CurrentIndexColor;

                    Colors colorData = auto.Colors[index];
                    // The entry with skin id "chameleon" becomes the animated gradient panel that
                    // Update drives. An empty skin id, or the one excluded id, keeps the cloned
                    // material's texture unchanged.
                    if (colorData.SkinId == "chameleon")
                    {
                        DynamicColorItem = item;
                    }
                    else if (colorData.SkinId != string.Empty && colorData.SkinId != "Freightliner_Classic_skin")
                    {
                        itemMaterial.SetTexture("_MainTex", Resources.Load("Cars/CustomCarSkin/" + colorData.SkinId) as Texture);
                    }

                    // The tint comes from the catalogue hex colour for every colour entry,
                    // including the skinned and animated ones.
                    IconImage[index].color = ColorConverter.HexToColor(auto.Colors[index].HexColor);
                    item.ItemPurchased.SetActive(ProfileData.CurrentCar.IsColorPurchased[index]);
                    IconImage[index].material = itemMaterial;
                    // The purchase button is shown only when the entry is not owned.
                    item.Purchase.gameObject.SetActive(!item.ItemPurchased.activeSelf);
                    item.Panel.onClick.RemoveAllListeners();
                    // The click captures this panel's index. Choosing an owned colour also saves
                    // the profile right away, while an unowned one stays a preview until bought.
                    item.Panel.onClick.AddListener(delegate
                    {
                        CurrentIndexColor = index;
                        UpdateInfo(type);

                        if (ProfileData.CurrentCar.IsColorPurchased[index])
                            JsonManager.Serialize(true);
                    });
                    // The purchase button's image does not take pointer hits.
                    item.Purchase.GetComponent<Image>().raycastTarget = false;

                    if (!item.ItemPurchased.activeSelf)
                    {
                        MoneyType moneyType = colorData.MoneyType;
                        // Gold-priced entries get ButtonPriceIcon (slot 1). Every other money type
                        // gets ButtonMoneyIcon (slot 0).
                        Sprite[] MoneySprite = new Sprite[2] { BuyManager.Instance.ButtonMoneyIcon, BuyManager.Instance.ButtonPriceIcon };
                        int price = colorData.PriceCount;

                        item.MoneyIcon.overrideSprite = moneyType == MoneyType.Gold ? MoneySprite[1] : MoneySprite[0];
                        item.Price.text = price.ToString();
                    }

                }
                break;
            case CustomizeType.DISKS:
                {

                    ItemButtons[index].interactable = index == CurrentIndexDisk;

                    Disks diskData = auto.Disks[index];

                    // The disk icon texture is loaded by the disk's catalogue Id, and the icon is
                    // sized to 70 by 70.
                    itemMaterial.SetTexture("_MainTex", Resources.Load("Cars/DiskIcons/" + diskData.Id) as Texture);
                    IconImage[index].rectTransform.sizeDelta = new Vector2(70f, 70f);
                    item.ItemPurchased.SetActive(ProfileData.CurrentCar.IsDiskPurchased[index]);
                    Debug.Log(ProfileData.CurrentCar.IsDiskPurchased[index] + " ItemPurchased");
                    IconImage[index].material = itemMaterial;
                    item.Purchase.gameObject.SetActive(!item.ItemPurchased.activeSelf);
                    item.Panel.onClick.RemoveAllListeners();
                    // Same pattern as the colour panels: select, refresh, and save at once only
                    // when the disk is already owned.
                    item.Panel.onClick.AddListener(delegate
                    {
                        CurrentIndexDisk = index;
                        UpdateInfo(type);

                        if (ProfileData.CurrentCar.IsDiskPurchased[index])
                            JsonManager.Serialize(true);
                    });
                    item.Purchase.GetComponent<Image>().raycastTarget = false;

                    if (!item.ItemPurchased.activeSelf)
                    {
                        MoneyType moneyType = diskData.MoneyType;
                        Sprite[] MoneySprite = new Sprite[2] { BuyManager.Instance.ButtonMoneyIcon, BuyManager.Instance.ButtonPriceIcon };
                        int price = diskData.PriceCount;

                        item.MoneyIcon.overrideSprite = moneyType == MoneyType.Gold ? MoneySprite[1] : MoneySprite[0];
                        item.Price.text = price.ToString();
                    }

                   
                }
                break;
            default:
                break;
        }

        // Hides the parent of the star display for both tabs.
        item.Stars.transform.parent.gameObject.SetActive(false);
        return item;
    }

    /// <summary>
    /// Создание панелек на экране.
    /// </summary>
    private void BuildPanels(CustomizeType type)
    {
        // Every array is sized from ItemCount, which depends on the CustomizeType field, so the
        // caller must set that field first.
        Items =  new ItemPanel[ItemCount];
        IconImage = new RawImage[ItemCount];
        ChoiceImage = new Image[ItemCount];
        ItemButtons = new Button[ItemCount];
        switch (type)
        {
            case CustomizeType.COLORS:
            {
                // The starting highlight comes from the committed profile value, not from the last
                // preview.
                CurrentIndexColor = ProfileData.CurrentCar.ColorBodyIndex;
                for (int i = 0; i < ItemCount; ++i)
                {
                    GameObject panelObject = Instantiate(PrefabItem);
                    Items[i] = PanelConstructor(panelObject.GetComponent<ItemPanel>(), i, type);
                    // SetParent keeps world scale by default, so the scale is reset to 1 after
                    // parenting to the scroll content.
                    Items[i].transform.SetParent(ScrollViewColor.content);
                    Items[i].transform.localScale = Vector3.one;
                }

            }
                break;
            case CustomizeType.DISKS:
            {
                CurrentIndexDisk = ProfileData.CurrentCar.DiskAndColorIndex[0];

                for (int i = 0; i < ItemCount; ++i)
                {
                    GameObject panelObject = Instantiate(PrefabItem);
                    Items[i] = PanelConstructor(panelObject.GetComponent<ItemPanel>(), i, type);
                    Items[i].transform.SetParent(ScrollViewDisks.content);
                    Items[i].transform.localScale = Vector3.one;
                }

            }
                break;
            default:
                break;
        }

        // The highlight and price refresh runs after a 0.01 s wait rather than within this call.
        StartCoroutine(DelayUpdate(0.01f));
    }

    /// <summary>
    /// Refreshes for the CustomizeType field as it stands when the wait ends, not for the type the
    /// panels were built with.
    /// </summary>
    IEnumerator DelayUpdate(float time)
    {
        yield return new WaitForSeconds(time);
        UpdateInfo(CustomizeType);
    }

    /// <summary>
    /// Expects "Color" or "Disk". Any other string rebuilds the current type. Opening a tab first
    /// tears down the panels built, committing or reverting their preview.
    /// </summary>
    public void OnInitialized(string type)
    {
        Debug.Log(ProfileData.CurrentCar.ColorBodyIndex + " ColorbodyI");
        switch (type)
        {
            case "Color":
            {
                // Must come before the type and index are assigned, because OnDestruct resets
                // CustomizeType to COLORS and both indices to 0.
                OnDestruct();
                CustomizeType = CustomizeType.COLORS;
                // OldIndexColor takes the committed value, so OnDestruct can fall back to it if
                // the player leaves on an unowned colour.
                CurrentIndexColor = OldIndexColor = ProfileData.CurrentCar.ColorBodyIndex;
            }
                break;
            case "Disk":
            { 
                OnDestruct();
                    CustomizeType = CustomizeType.DISKS;
                // The disk tab works the same way, with OldIndexDisk as the rollback target.
                CurrentIndexDisk = OldIndexDisk = ProfileData.CurrentCar.DiskAndColorIndex[0];
            }
                break;
        } 
        Debug.Log(CurrentIndexColor + " CurrentI");
        BuildPanels(CustomizeType);
    }

    /// <summary>
    /// Удаление всех панелей с экрана.
    /// </summary>
    public void OnDestruct(CustomizeType type)
    {
        // Branches on the CustomizeType field. The type parameter is not read.
        switch (CustomizeType)
        {
            case CustomizeType.COLORS:
                {
                    for (int i = 0; i < ScrollViewColor.content.childCount; ++i)
                    {
                        // Destroy is deferred to the end of the frame, so childCount stays the
                        // same during the loop and each child is visited once.
                        Destroy(ScrollViewColor.content.GetChild(i).gameObject);
                        Items = null;
                    }
                }
                break;
            case CustomizeType.DISKS:
                {
                    for (int i = 0; i < ScrollViewDisks.content.childCount; ++i)
                    {
                        Destroy(ScrollViewDisks.content.GetChild(i).gameObject);
                        Items = null;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Подтверждение/отмена сделанного выбора и удаление всех панелей с экрана.
    /// </summary>
    public void OnDestruct()
    {
        // Commits an owned selection to the profile. For an unowned one, it reverts to the last
        // committed index and re-applies it to the car model. With no panels built there is no
        // selection to commit.
        if (Items == null)
            return;
        switch (CustomizeType)
        {
            case CustomizeType.COLORS:
                {
                    // Worked case: colour 2 is owned and the player previews unowned colour 5, so
                    // AcceptSettings has already written 5 into ColorBodyIndex. Here 5 fails the
                    // check, so CurrentIndexColor goes back to 2 and AcceptSettings rewrites the
                    // profile and repaints the car.
                    if (ProfileData.CurrentCar.IsColorPurchased[CurrentIndexColor])
                    {
                        ProfileData.CurrentCar.ColorBodyIndex = CurrentIndexColor;
                        OldIndexColor = CurrentIndexColor;
                    }
                    else
                    {
                        CurrentIndexColor = OldIndexColor;
                        // This runs before the arrays are cleared below, because AcceptSettings
                        // reads IconImage at the restored index.
                        AcceptSettings(CustomizeType);
                    }

                    // Destroys the panel objects of the tab still recorded in CustomizeType,
                    // before that field is reset below.
                    OnDestruct(CustomizeType);
                }
                break;
            case CustomizeType.DISKS:
                {
                    if (ProfileData.CurrentCar.IsDiskPurchased[CurrentIndexDisk])
                    {
                        ProfileData.CurrentCar.DiskAndColorIndex[0] = CurrentIndexDisk;
                        OldIndexDisk = CurrentIndexDisk;
                    }
                    else
                    {
                        CurrentIndexDisk = OldIndexDisk;
                        // Same rollback for disks: the profile slot and the wheel model return to
                        // OldIndexDisk.
                        AcceptSettings(CustomizeType);
                    }

                    OnDestruct(CustomizeType);
                }
                break;
        }


        // After teardown the state is back to a fresh colours view with index 0, and Items is
        // null, so a later tab switch or close does not tear down again.
        CustomizeType = CustomizeType.COLORS;
        CurrentIndexColor = 0;
        CurrentIndexDisk = 0;

        Items = null;
        ChoiceImage = null;
        IconImage = null;
        ItemButtons = null;
        chosenIndex = 0;
    }
    
    /// <summary>
    /// Добавление информации о цене выбранного айтема.
    /// </summary>
    public void AddPrices(int index, CustomizeType type)
    {
        // The index and type parameters are not read. The price comes from chosenIndex under the
        // CustomizeType field.
        Automobile auto = GameData.Instance.GameDataBase.GetCarById(Singleton<GameManager>.Instance.CurrentCar.CarId);
        Price itemPriceData = new Price();

        
        switch (CustomizeType)
        {
            case CustomizeType.COLORS:
                itemPriceData = auto.Colors[chosenIndex];
                break;
            case CustomizeType.DISKS:
                itemPriceData = auto.Disks[chosenIndex];
                break;
        }

        // Gold shows the gold button with its icon. InGame shows the money button, plus the ad
        // button when an ad is ready and no tutorial is active. InApp reuses the gold button
        // without its icon and shows the store price text.
        switch (itemPriceData.MoneyType)
        {
            case MoneyType.Gold:
                goldButton.gameObject.SetActive(true);
                freeButton.gameObject.SetActive(false);
                moneyButton.gameObject.SetActive(false);
                goldPrice.text = itemPriceData.PriceCount.ToString();
                goldButtonIcon.SetActive(true);
                break;
            case MoneyType.InGame:
                goldButton.gameObject.SetActive(false);
                moneyButton.gameObject.SetActive(true);
                moneyPrice.text = itemPriceData.PriceCount.ToString();
                freeButton.gameObject.SetActive(AdvController.IsReady && !QuestSystem.QuestManager.Instance.IsActiveTutorial);
                break;
            case MoneyType.InApp:
                goldButton.gameObject.SetActive(true);
                freeButton.gameObject.SetActive(false);
                moneyButton.gameObject.SetActive(false);
                goldButtonIcon.SetActive(false);
                goldPrice.text = GameData.Instance.GameDataBase.GetGooglePlayProduct(itemPriceData.GetStoreProductID()).Price;
                break;
        }

        // In tutorial step 6 the price reads as the localized "Free" and the animated colour panel
        // is hidden. The purchase handlers do nothing during that step.
        if (Singleton<GameManager>.Instance.CurrentTutorial == 6)
        {
            switch (itemPriceData.MoneyType)
            {
                case MoneyType.Gold:
                    goldButtonIcon.SetActive(false);
                    goldPrice.text = Localizator.Get("Free");
                    break;
                case MoneyType.InGame:
                    moneyButtonIcon.SetActive(false);
                    moneyPrice.text = Localizator.Get("Free");
                    break;
            }

            if(DynamicColorItem != null)
            {
                DynamicColorItem.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Покупка айтема за внутриигровую валюту и показ панельки подтверждения покупки.
    /// </summary>
    public void onClick_purchase()
    {
        // Resolves the catalogue entry at chosenIndex for the active tab, the same way AddPrices
        // does.
        Automobile auto = GameData.Instance.GameDataBase.GetCarById(Singleton<GameManager>.Instance.CurrentCar.CarId);
        Price itemPriceData = new Price();

        switch (CustomizeType)
        {
            case CustomizeType.COLORS:
                itemPriceData = auto.Colors[chosenIndex];
                break;
            case CustomizeType.DISKS:
                itemPriceData = auto.Disks[chosenIndex];
                break;
        }

        if (Singleton<GameManager>.Instance.CurrentTutorial != 6)
        {
            if (itemPriceData.MoneyType == MoneyType.InApp)
            {
                // In-app items go to the store. No unlock happens here.
                In_app_purchasing.Instance.BuyProduct(itemPriceData.GetStoreProductID());
            }
            else
            {
                // If CheckMoney fails, the method does nothing further. Gold items unlock at once,
                // and other currencies ask for confirmation through PurchasePanel first.
                if (Singleton<GameManager>.Instance.CheckMoney(itemPriceData.PriceCount, itemPriceData.MoneyType, true))
                {
                    if (itemPriceData.MoneyType == MoneyType.Gold)
                    {
                        onClick_yes();
                    }
                    else
                    {
                        PurchasePanel.Show(onClick_yes);
                    }
                }
            }
        }       
    }

    /// <summary>
    /// Покупка айтема за рекламу.
    /// </summary>
    public void onClick_purchaseAdv()
    {
        Automobile auto = GameData.Instance.GameDataBase.GetCarById(Singleton<GameManager>.Instance.CurrentCar.CarId);
        Price itemPriceData = new Price();

        switch (CustomizeType)
        {
            case CustomizeType.COLORS:
                itemPriceData = auto.Colors[chosenIndex];
                break;
            case CustomizeType.DISKS:
                itemPriceData = auto.Disks[chosenIndex];
                break;
        }

        if(Singleton<GameManager>.Instance.CurrentTutorial != 6)
        {
            // Only in-game-money items can be taken for an ad; AddPrices shows the ad button only
            // for them.
            if (itemPriceData.MoneyType == MoneyType.InGame)
            {
                // Restarts the fallback timer, so only one hide is pending at a time.
                if (disableLoaderCor != null)
                    StopCoroutine(disableLoaderCor);
                disableLoaderCor = StartCoroutine(disableLoader());
                LoadingOverlay.Show();
                // The overlay stays up until onWatch hides it or the 5-second fallback in
                // disableLoader does.
                AdvController.ShowRewardedAd(onWatch);
            }
        }        
    }

    private IEnumerator disableLoader()
    {
        yield return new WaitForSeconds(5f);        
        LoadingOverlay.Hide();
    }

    /// <summary>
    /// Reward callback. It cancels the fallback timer, hides the overlay, and grants the item
    /// through Take without charging any currency.
    /// </summary>
    public void onWatch()
    {
        if (disableLoaderCor != null)
            StopCoroutine(disableLoaderCor);
        LoadingOverlay.Hide();

        Automobile data = null;
        Take(data);
    }

    /// <summary>
    /// Сохранение покупки во внутреннее хранилище.
    /// </summary>
    public Price Take(Automobile data)
    {
        // The data argument is replaced by a fresh lookup, so callers pass null.
        data = GameData.Instance.GameDataBase.GetCarById(Singleton<GameManager>.Instance.CurrentCar.CarId);

        Price itemPriceData = new Price();
        string type = string.Empty;

        switch (CustomizeType)
        {
            case CustomizeType.COLORS:
                itemPriceData = data.Colors[chosenIndex];
                // The "Color" and "Disk" strings are the same tab keys that OnInitialized accepts.
                type = "Color";
                break;
            case CustomizeType.DISKS:
                itemPriceData = data.Disks[chosenIndex];
                type = "Disk";
                break;
        }

        PurchaseUI.Instance.Purchase(type, GetIndex());
        // Marks the bought panel as owned at once. This needs Items to be built, so a grant after
        // teardown would find it null.
        Items[chosenIndex].ItemPurchased.SetActive(true);
        AnalyticsManager.Send(new Analytics_Car() { carName = ProfileData.CurrentCar.Id, playerLevel = ProfileData.Instance.PlayerData.PlayerLevel, source = "purchase", rentType = "custom", value = chosenIndex });
        // The colour achievement trigger runs for both colour and disk purchases.
        AchivementsController.TriggerColorPurchase(Singleton<GameManager>.Instance.CurrentCar.CarId);

        return itemPriceData;
    }
    
    /// <summary>
    /// Продолжение покупки (при покупке за внутриигровую валюту).
    /// </summary>
    public void onClick_yes()
    {
        // Take records the unlock first, then the returned price is charged through GameManager,
        // tagged as a customization spend.
        Automobile data = null;
        Price itemPriceData = Take(data);
        Singleton<GameManager>.Instance.Purchase(itemPriceData.PriceCount, itemPriceData.MoneyType, MoneySource.Custom);
    }


    /// <summary>
    /// The lerp moves by 0.1 per second, so one sweep between 0 and 1 takes about 10 seconds. The
    /// direction flips once the value reaches or passes either end, so it can overshoot by one
    /// frame's step.
    /// </summary>
    void Update()
    {
        dynamicColorLerp += Time.deltaTime * dynamicColorSign * 0.1f;
        if(dynamicColorLerp >= 1 || dynamicColorLerp <= 0)
        {
            dynamicColorSign *= -1;
        }

        // The gradient is driven only on the colours tab and only while an animated panel exists.
        if(CustomizeType == CustomizeType.COLORS && DynamicColorItem != null)
        {
            DynamicColorItem.UpdateGradient(dynamicColorLerp);
        }
    }
}
