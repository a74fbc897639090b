/*
 * Drives one row of the car upgrade screen for a single detail type, chosen by the row's position
 * among its siblings. Awake finds every child widget by path. UpdateUI then reads the profile
 * car's level, running timer and next-upgrade config, refreshes all widgets, and restarts a
 * once-per-second loop that updates the skip price and the ad time cut while a timer runs. Levels
 * are grouped in tiers of six, which set the title number, the star count and the tint. Purchase
 * and skip clicks go through a confirmation panel where needed, then ask the parent UpgradeUINew
 * to refresh every row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// Upgrade list item.
/// </summary>
public class UpgradeItemUI : MonoBehaviour
{
    Text titleField;
    Text statusField;
    Image[] starsImages;
    GameObject containerTime;
    GameObject containerTimer;
    Text valueField;
    Text upgradeValueField;
    Text ratingField;
    Text upgradeRatingField;
    Text skipTimeTitleField;
    Button skipTimeAdvButton;
    Text skipTimeField;
    Text timeField;
    CountdownUI timerField;
    ButtonColor purchaseButtonImage;
    Image moneyIconImage;
    Text moneyValueField;
    Image[] coloredImages;
    GameObject maxLevelField;

    Color activeStarColor;
    Color unactiveStarColor;
    CanvasGroup fadeGroup;
    CanvasGroup upgradeAnimation;
    public TypeDetail detailType;

    /// <summary>
    /// The player's owned state of the profile's current car, re-read on each refresh. autoData
    /// holds the catalogue entry found by GameManager's current car id.
    /// </summary>
    CarData carData;
    Automobile autoData;

    string localizationString;
    int currentLevel;
    CarConfig upgradeData;
    bool isMaxLevel;
    bool timerIsRunning;
    bool isTearUpgrade;
    int secondsForUpdate;
    /// <summary>
    /// The end of the running upgrade as DateTime ticks, read as UTC by updateSkipPrice.
    /// </summary>
    long upgradeTimer;
    int currentTear;
    float normalizedUpgradeTime;

    Coroutine updateSkipPriceCor;

    /// <summary>
    /// Static, so only one ad request can be pending across all rows. Each row's Awake also resets
    /// it.
    /// </summary>
    static bool advIsRequested = false;
    Coroutine advReduceCor;

    void Awake()
    {
        initializeFields();
    }

    /// <summary>
    /// Initializes fields.
    /// </summary>
    void initializeFields()
    {
        advIsRequested = false;

        autoData = GameData.Instance.GameDataBase.GetCarById(GameManager.Instance.CurrentCar.CarId);

        titleField = transform.Find("Text-title").GetComponent<Text>();
        statusField = transform.Find("Text-status").GetComponent<Text>();
        var starsContainer = transform.Find("Container-stars").transform;
        // The number of stars is the number of children under Container-stars.
        starsImages = new Image[starsContainer.childCount];
        for (int i = 0; i < starsContainer.childCount; i++)
        {
            starsImages[i] = starsContainer.GetChild(i).GetComponent<Image>();
        }
        containerTime = transform.Find("Container-upgrade time").gameObject;
        containerTimer = transform.Find("Container-progress timer").gameObject;
        valueField = transform.Find("Container-fade group/Text-value").GetComponent<Text>();
        upgradeValueField = transform.Find("Container-fade group/Text-upgrade").GetComponent<Text>();
        ratingField = transform.Find("Container-fade group/Text-rating value").GetComponent<Text>();
        upgradeRatingField = transform.Find("Container-fade group/Text-rating upgrade").GetComponent<Text>();
        timeField = containerTime.transform.Find("Text-timer").GetComponent<Text>();
        timerField = containerTimer.GetComponentInChildren<CountdownUI>();
        purchaseButtonImage = transform.Find("Button-purchase").GetComponent<ButtonColor>();
        moneyIconImage = purchaseButtonImage.transform.Find("Image-money icon").GetComponent<Image>();
        moneyValueField = purchaseButtonImage.transform.Find("Text-money value").GetComponent<Text>();

        // The row background, icon and arrow are tinted together by tier in showData.
        coloredImages = new Image[3];
        coloredImages[0] = transform.Find("Image-background-colored").GetComponent<Image>();
        coloredImages[1] = transform.Find("Container-fade group/Image-icon 1").GetComponent<Image>();
        coloredImages[2] = transform.Find("UpgradeAnimation/Image-arrow 1").GetComponent<Image>();

        skipTimeTitleField = transform.Find("Text-skip time").GetComponent<Text>();
        skipTimeAdvButton = transform.Find("Button-watch adv").GetComponent<Button>();
        skipTimeField = transform.Find("Button-watch adv/Text-time").GetComponent<Text>();

        fadeGroup = transform.Find("Container-fade group").GetComponent<CanvasGroup>();
        upgradeAnimation = transform.Find("UpgradeAnimation").GetComponent<CanvasGroup>();
        maxLevelField = transform.Find("Text-max").gameObject;

        activeStarColor = Color.white;
        unactiveStarColor = new Color(1f, 1f, 1f, 0.15f);

        // Hierarchy order picks the detail: the first row is Motor, the second Turbo, the third
        // Wheels. Any other position keeps the serialized value.
        switch (transform.GetSiblingIndex())
        {
            case 0:
                detailType = TypeDetail.Motor;
                break;
            case 1:
                detailType = TypeDetail.Turbo;
                break;
            case 2:
                detailType = TypeDetail.Wheels;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the color of the stars.
    /// </summary>
    public void SetStarsColor(int activeStarsNumber)
    {
        for (int i = 0; i < starsImages.Length; i++)
        {
            // With five star images and a value of 3, the first three are lit and the rest are
            // dimmed to 15% alpha.
            starsImages[i].color = (i < activeStarsNumber) ? activeStarColor : unactiveStarColor;
        }
    }

    /// <summary>
    /// Collects data.
    /// </summary>
    void collectData()
    {
        carData = ProfileData.CurrentCar;
        upgradeData = carData.GetDeatilByType(detailType);
        timerIsRunning = carData.UpgradeIsRunning(detailType);
        int maxLevel = 0;
        secondsForUpdate = 0;

        switch (detailType)
        {
            case TypeDetail.Motor:
                maxLevel = autoData.Motor.Count - 1;
                // The stored index is clamped into the table's range, so a level past the table
                // reads as the last entry.
                currentLevel = Mathf.Clamp(carData.IndexLevelMotor, 0, maxLevel);
                localizationString = Localizator.Get("motor_level");
                // The duration shown is SecondsBeforeUpgrade from the entry at the current level
                // index.
                int nextMotor = Mathf.Clamp(currentLevel, 0, maxLevel);
                secondsForUpdate = autoData.Motor[nextMotor].SecondsBeforeUpgrade;
                break;
            case TypeDetail.Wheels:
                maxLevel = autoData.Wheels.Count - 1;
                currentLevel = Mathf.Clamp(carData.IndexLevelWheels, 0, maxLevel);
                localizationString = Localizator.Get("wheels_level");
                int nextWheels = Mathf.Clamp(currentLevel, 0, maxLevel);
                secondsForUpdate = autoData.Wheels[nextWheels].SecondsBeforeUpgrade;
                break;
            case TypeDetail.Turbo:
                maxLevel = autoData.Turbo.Count - 1;
                currentLevel = Mathf.Clamp(carData.IndexLevelTurbo, 0, maxLevel);
                localizationString = Localizator.Get("turbo_level");
                int nextTurbo = Mathf.Clamp(currentLevel, 0, maxLevel);
                secondsForUpdate = autoData.Turbo[nextTurbo].SecondsBeforeUpgrade;
                break;
            default:
                break;
        }
        // Six levels per tier: level 14 is tier 2, shows 14%6 = 2 stars, and passes 3 to the
        // title.
        currentTear = GetCurrentTear(currentLevel);
        isMaxLevel = currentLevel >= maxLevel;
        // A tier upgrade is the last level of a tier, where (level+1)%6 is 0: levels 5, 11, 17 and
        // so on.
        isTearUpgrade = (currentLevel + 1) % 6 == 0 && currentLevel > 0;
        upgradeTimer = carData.GetUpgradeEndTicks(detailType);
    }

    /// <summary>
    /// Shows data.
    /// </summary>
    void showData()
    {
        // localizationString is a format string whose {0} receives the tier plus one, so tier 0
        // passes 1.
        titleField.text = string.Format(localizationString, PrecashedStrings.GetRomanNumber(currentTear + 1));
        SetStarsColor(currentLevel % 6);
        switch (detailType)
        {
            case TypeDetail.Motor:
                valueField.text = Mathf.RoundToInt(carData.Config.ms).ToString();
                upgradeValueField.text = string.Format("+{0}", Mathf.RoundToInt(upgradeData.ms));
                break;
            case TypeDetail.Turbo:
                valueField.text = Mathf.RoundToInt(carData.Config.a).ToString();
                upgradeValueField.text = string.Format("+{0}", Mathf.RoundToInt(upgradeData.a));
                break;
            case TypeDetail.Wheels:
                valueField.text = Mathf.RoundToInt(carData.Config.c).ToString();
                upgradeValueField.text = string.Format("+{0}", Mathf.RoundToInt(upgradeData.c));
                break;
            default:
                break;
        }
        ratingField.text = carData.Stars.ToString("0.00");
        upgradeRatingField.text = string.Format("+{0:0.00}", upgradeData.K);
        upgradeValueField.enabled = !isMaxLevel;
        upgradeRatingField.enabled = !isMaxLevel;
        statusField.enabled = !timerIsRunning && !isMaxLevel;
        if (isTearUpgrade)
        {
            statusField.text = Localizator.Get("get_next_level_detail");
        }
        else
        {
            statusField.text = Localizator.Get("upgrade_button");
        }
        // A running upgrade dims the stats and shows the upgrade animation in their place.
        fadeGroup.alpha = timerIsRunning ? 0.3f : 1f;
        upgradeAnimation.alpha = timerIsRunning ? 1f : 0f;
        maxLevelField.SetActive(isMaxLevel);
        // The duration is shown only for a normal upgrade that can start now.
        containerTime.SetActive(!timerIsRunning && !isMaxLevel && !isTearUpgrade);
        containerTimer.SetActive(timerIsRunning);
        skipTimeTitleField.enabled = timerIsRunning;
        // The ad button appears only when a timer is running and an ad is ready at refresh time.
        skipTimeAdvButton.gameObject.SetActive(timerIsRunning && AdvController.IsReady);
        purchaseButtonImage.gameObject.SetActive(!isMaxLevel);

        if (timerIsRunning)
        {
            // While a timer runs, the button shows the skip price's currency; the amount is filled
            // in every second by updateSkipPrice.
            moneyIconImage.sprite = upgradeData.SkipPrice.MoneyIcon();
            purchaseButtonImage.ChangeType(upgradeData.SkipPrice.GetButtonType());
            timerField.initialize(upgradeTimer, Localizator.Get("upgrade_timer"));
        }
        else
        {
            moneyValueField.text = upgradeData.PriceCount.ToString();
            moneyIconImage.sprite = upgradeData.MoneyIcon();
            purchaseButtonImage.ChangeType(upgradeData.GetButtonType());
            // Formats seconds as hh:mm:ss, so 3725 becomes 01:02:05.
            timeField.text = string.Format("{0}:{1}:{2}",
                Mathf.FloorToInt(secondsForUpdate / 60f / 60f).ToString("00"),
                Mathf.FloorToInt((secondsForUpdate / 60f) % 60f).ToString("00"),
                Mathf.FloorToInt(secondsForUpdate % 60f).ToString("00"));
        }
        foreach (var img in coloredImages)
        {
            img.color = GetColorByTear(currentTear);
        }
    }

    public void UpdateUI()
    {
        collectData();
        showData();
        // Stopping the previous loop ensures repeated refreshes leave only one loop running.
        if (updateSkipPriceCor != null) StopCoroutine(updateSkipPriceCor);
        updateSkipPriceCor = StartCoroutine(updateSkipPrice());
    }

    IEnumerator updateSkipPrice()
    {
        while (true)
        {
            if (upgradeData != null && timerIsRunning)
            {
                moneyValueField.text = carData.GetUpgradePriceWithTimeK(detailType).ToString();
                // Truncates the minutes left, adds one, then keeps the result within 1..30. For
                // example, 4.5 minutes shows -5, and a timer already past its end still shows -1.
                int minutesLeft = (int)(new DateTime(upgradeTimer, DateTimeKind.Utc) - DateTime.UtcNow).TotalMinutes + 1;
                minutesLeft = Mathf.Clamp(minutesLeft, 1, 30);
                skipTimeField.text = string.Format("-{0}\n{1}", minutesLeft, Localizator.Get("minutes"));
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Tier 0 and any tier above 5 are white. Tiers 1 to 5 each get a fixed hex tint.
    /// </summary>
    public static Color GetColorByTear(int tear)
    {
        switch (tear)
        {
            case 0:
                return Color.white;
            case 1:
                return ColorConverter.HexToColor("1C9F3E");
            case 2:
                return ColorConverter.HexToColor("004EFF");
            case 3:
                return ColorConverter.HexToColor("6B57E7");
            case 4:
                return ColorConverter.HexToColor("E29601");
            case 5:
                return ColorConverter.HexToColor("F92F47");
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// Zero-based level to tier with six levels per tier: 0..5 is tier 0 and 6..11 is tier 1.
    /// </summary>
    public static int GetCurrentTear(int current)
    {
        return Mathf.FloorToInt((float)current / 6);
    }

    public static int GetUiTear(int tear, int level)
    {
        return level - tear;
    }

    /// <summary>
    /// True if any of the three detail types on the profile's current car has a running timer.
    /// </summary>
    public static bool IsAnyUpgradeRunning()
    {
        return (ProfileData.CurrentCar.UpgradeIsRunning(TypeDetail.Motor)
            || ProfileData.CurrentCar.UpgradeIsRunning(TypeDetail.Turbo)
            || ProfileData.CurrentCar.UpgradeIsRunning(TypeDetail.Wheels));
    }

    public void onClick_adv()
    {
        // The shared flag blocks a second request while one is pending, whether from this row or
        // another.
        if (!advIsRequested && AdvController.IsReady)
        {
            advIsRequested = true;
            LoadingOverlay.Show();
            if (advReduceCor != null) StopCoroutine(advReduceCor);
            // Fallback: after 5 seconds the overlay hides and the flag clears, even if the ad
            // callback never arrives.
            advReduceCor = StartCoroutine(hideOverlayCor());
            AdvController.ShowRewardedAd(onShowReduceAdv);
        }
    }

    IEnumerator hideOverlayCor()
    {
        yield return new WaitForSeconds(5f);
        LoadingOverlay.Hide();
        advIsRequested = false;
    }

    void onShowReduceAdv()
    {
        // When the ad finishes, the fallback is cancelled, the timer is cut, and the countdown
        // restarts with the new end.
        advIsRequested = false;
        if (advReduceCor != null) StopCoroutine(advReduceCor);
        LoadingOverlay.Hide();
        ProfileData.CurrentCar.ReduceUpgradeTimer(detailType);
        upgradeTimer = carData.GetUpgradeEndTicks(detailType);
        timerField.initialize(upgradeTimer, Localizator.Get("upgrade_timer"));
    }

    public void onClick_purchase()
    {
        // Nothing happens during a tutorial. With no timer running, the confirmation panel appears
        // only if the config asks for it; skipping a running timer always asks first.
        if (!timerIsRunning)
        {
            //---------- check for tutorial now ---------------------
            if (!GameManager.Instance.IsActiveTutorial)
            {
                if (!upgradeData.IsConfirmPopupRequired())
                {
                    onClick_yes();
                }
                else
                {
                    PurchasePanel.Show(onClick_yes);
                }
            }
        }
        else
        {
            if (!GameManager.Instance.IsActiveTutorial)
            {
                PurchasePanel.Show(onClick_yes);
            }
        }
    }

    public void onClick_yes()
    {
        // timerIsRunning is the value from the last refresh. A running timer is skipped; otherwise
        // CheckMoney must pass before the purchase.
        if (timerIsRunning)
        {
            ProfileData.CurrentCar.SkipUpgradeTimer(detailType);
        }
        else
        {
            if (GameManager.Instance.CheckMoney((Price)upgradeData, true))
            {
                Purchase(upgradeData, MoneySource.Upgrade);
            }
        }
        // Refreshes every row through the parent, whether or not anything changed.
        GetComponentInParent<UpgradeUINew>().UpdateUI();
    }

    public void Purchase(Price price, MoneySource source)
    {
        var playerData = ProfileData.Instance.PlayerData;
        // In a tutorial the upgrade is granted without spending. If spending fails, the gold
        // not-enough-money panel opens and nothing is upgraded.
        if (!GameManager.Instance.IsActiveTutorial)
        {
            if (!playerData.SpendMoney(price, source))
            {
                NotEnoughMoneyUI.Show(MoneyType.Gold);
                return;
            }
        }

        ProfileData.CurrentCar.AddUpgrade(detailType);

        JsonManager.Serialize(true);

        // The analytics value is the detail level after the upgrade has been added.
        AnalyticsManager.Send(new Analytics_Car
        {
            carName = ProfileData.CurrentCar.Id,
            playerLevel = ProfileData.Instance.PlayerData.PlayerLevel,
            source = "purchase",
            rentType = "upgrade_" + detailType.ToString(),
            value = ProfileData.CurrentCar.GetDetailLevel(detailType)
        });
    }
}
