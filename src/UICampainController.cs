/*
 * Drives the campaign chapter screen: it lays out one quest button per layout slot, shows cup
 * progress and unlock state, and opens a briefing popup that can start a race. Chapter and quest
 * selection are stored on CampainManager, and cup counts and per-quest reward flags are read from
 * ProfileData, so every rebuild reflects the saved progress. OnEnable and chapter navigation call
 * Init, which applies the chapter's background and slot layout and then builds the buttons. A
 * quest click fills QuestPopUp and hides the chapter view. Ok then spends fuel and hands the quest
 * config to RaceManager before loading the track, while Back restores the chapter view.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Asset loading abstraction. The implementation below resolves paths through Resources.Load, so a
/// missing asset yields null rather than an exception.
/// </summary>
public interface ILoadPrefab
{
    GameObject LoadedObject(string path);

    Sprite LoadedSprite(string path);
}

public class UICampainController : MonoBehaviour, ILoadPrefab
{
    /// <summary>
    /// Panel that shows the current chapter's reward. It is hidden while the quest popup is open
    /// and shown again on cancel.
    /// </summary>
    [SerializeField] private RewardInfo _rewardInfo;
    public MenuMaskTransformer MaskTransformer;
    public Image MaskImage;
    public Sprite[] TraceImages;
    /// <summary>
    /// Index 0 is the earned-cup sprite and index 1 the unearned one, as used when filling a
    /// button's cup row.
    /// </summary>
    public Sprite[] Active_InActiveCup;
    public ImageForQuest ImageForQuest;
    public GameObject LockRightArrow;
    public Image Background;
    public Button Back;
    public Button Prev;
    public Button Next;
    public Button Currentbutton;
    public Text Chapter;
    public Text NameChapter;
    public Text CupsCountText;
    public Text LockCountText;
    public QuestPanel QuestPanel;
    public QuestPopUp QuestPopUp;
    /// <summary>
    /// Slot layouts. The wrapped chapter index picks one entry whose dummy positions are copied
    /// onto the quest slots, so it must not be empty or the modulo in InitDummys throws.
    /// </summary>
    public Scheme[] Scheme = new Scheme[5];


    private int RestartQuest;
    #region Images
    [SerializeField] private Sprite TimeRaceImageOne;
    [SerializeField] private Sprite TimeRaceImageTwo;
    [SerializeField] private Sprite CheckpointRaceImageOne;
    [SerializeField] private Sprite CheckpointRaceImageTwo;
    [SerializeField] private Sprite CardRaceImageOne;
    [SerializeField] private Sprite CardRaceImageTwo;
    [SerializeField] private Sprite DriftRaceImage;

    [SerializeField] private Sprite DontWinReward;
    [SerializeField] private Sprite WinReward;

    [SerializeField] private Sprite TimeIconOne;
    [SerializeField] private Sprite TimeIconTwo;
    [SerializeField] private Sprite EndlessIconOne;
    [SerializeField] private Sprite EndlessIconTwo;
    [SerializeField] private Sprite CheckpointIconOne;
    [SerializeField] private Sprite CheckpointIconTwo;
    [SerializeField] private Sprite CardsIconOne;
    [SerializeField] private Sprite CardsIconTwo;
    #endregion

    /// <summary>
    /// Pass-through to CampainManager, so the selected chapter survives this panel being disabled
    /// and is shared with other screens.
    /// </summary>
    public int currentChapter
    {
        get
        {
            return CampainManager.Instance.CurrentChapter;
        }
        set
        {
            CampainManager.Instance.CurrentChapter = value;
        }
    }

    /// <summary>
    /// Pass-through to the saved career cup total, which is compared against each chapter's
    /// CupsToNextChapter threshold.
    /// </summary>
    public int CupsCount
    {
        get
        {
            return ProfileData.Instance.PlayerData.CarrerProgress.CupsCount;
        }
        set
        {
            ProfileData.Instance.PlayerData.CarrerProgress.CupsCount = value;
        }
    }

    public GameObject LoadedObject(string path)
    {
        return Resources.Load<GameObject>(path);
    }

    public Sprite LoadedSprite(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    /// <summary>
    /// Maps the current quest's TraceId to a TrackType, writes it into the quest's Config.Track and
    /// loads the matching preview sprite by enum name. For example, TraceId 3 gives Rain and
    /// "UI/TrafficRaceImages/Rain". Ids outside 1 to 6, including 7 and 8 which do have minimaps,
    /// fall back to Noonday.
    /// </summary>
    private Sprite AddTraceImage()
    {
        var questData = GameData.Instance.GameDataBase.ChaptersCampain[CampainManager.Instance.CurrentChapter]
                        .QuestCampain[CampainManager.Instance.CurrentQuest];
        switch (questData.TraceId)
        {
            case 1: questData.Config.Track = TrackType.Noonday; break;
            case 2: questData.Config.Track = TrackType.Night; break;
            case 3: questData.Config.Track = TrackType.Rain; break;
            case 4: questData.Config.Track = TrackType.Evening; break;
            case 5: questData.Config.Track = TrackType.AfterRain; break;
            case 6: questData.Config.Track = TrackType.Desert; break;
            default:
                questData.Config.Track = TrackType.Noonday; break;
        }
        return LoadedSprite("UI/TrafficRaceImages/" + questData.Config.Track.ToString());
    }

    /// <summary>
    /// Leaves campaign mode: it clears the campaign flag, replays the panel controller's Back
    /// handler, re-shows the top bar and drops the controller's reference to this panel.
    /// </summary>
    public void onClick_BackButton()
    {
        CampainManager.Instance.IsACampain = false;
        UIPanelController.Instance.Back.onClick.Invoke();
        UIPanelController.Instance.TopPanel.gameObject.SetActive(true);
        UIPanelController.Instance._CampainPanel = null;
    }

    /// <summary>
    /// Does not check cups itself. Next is only visible when InitArrowButtons found enough cups, so
    /// the cup gate lives in the button visibility.
    /// </summary>
    public void NextChapter()
    {
        if (!IsLastChapter())
        {
            currentChapter++;          
            Init();
        }
    }

    public void PrevChapter()
    {
        if (!IsFirstChapter())
        {    
            currentChapter--;            
            Init();
        }

    }
    #region VectorDummys
    /// <summary>
    /// Editor helper that grows Scheme by one entry and snapshots the slots' current anchored
    /// positions into it. Earlier entries are copied over unchanged, and the new entry's
    /// ChapterSheme is left unset.
    /// </summary>
    public void EditorAddVectorDummys()
    {
        var length = Scheme.Length;
        var tmp = Scheme;
        Scheme = new Scheme[length + 1];
        for (int j = 0; j < tmp.Length; j++)
        {
            Scheme[j] = tmp[j];
        }

        Scheme[tmp.Length].dummy = new Vector2[QuestPanel.dummy.Length];
        for (int i = 0; i < Scheme[tmp.Length].dummy.Length; i++)
        {
            Scheme[tmp.Length].dummy[i] = QuestPanel.dummy[i].anchoredPosition;
        }
    }

    /// <summary>
    /// Editor helper that places a fresh quest button prefab at the origin of every slot so layouts
    /// can be arranged visually.
    /// </summary>
    public void EditorAddQuest()
    {
        var questButton = LoadedObject("UI/CampainQuest[Button]");
        for (int i = 0; i < QuestPanel.dummy.Length; i++)
        {

            var obj = Instantiate(questButton);
            obj.transform.SetParent(QuestPanel.dummy[i], false);
            obj.transform.localPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Editor helper that removes the first child of every slot at once. Each slot must have a
    /// child, or GetChild throws.
    /// </summary>
    public void EditorRemoveQuest()
    {
        for (int i = 0; i < QuestPanel.dummy.Length; i++)
        {
            DestroyImmediate(QuestPanel.dummy[i].GetChild(0).gameObject);
        }
    }
    #endregion

    /// <summary>
    /// Rebuilds the whole chapter view. Order matters: the layout from InitDummys must be applied
    /// before buttons are parented to slots. Quests beyond the number of slots are never shown.
    /// </summary>
    private void Init()
    {
        CampainManager.Instance.IsACampain = true;
        InitBackButton();
        InitArrowButtons();
        InitDummys();
        var prefab = LoadedObject("UI/CampainQuest[Button]");
        for (int i = 0; i < GameData.Instance.GameDataBase.ChaptersCampain[currentChapter].QuestCampain.Length; i++)
        {
            if (i < QuestPanel.dummy.Length)
            {
                var questButton = QuestButton(prefab, i).GetComponent<Button>();

                // A true result marks the quest to play next. If several qualify, Currentbutton
                // ends up as the last one in index order.
                if (InitQuestButton(i, questButton))
                {
                    questButton.image.sprite = ImageForQuest.ActiveOverImage;
                    Currentbutton = questButton;
                }
                else
                {
                    questButton.image.sprite = ImageForQuest.DefaultImage;
                }
                questButton.gameObject.SetActive(true);

                // When returning with IsNextBool set, the current quest's briefing opens
                // automatically once, and the flag is cleared so later rebuilds do not reopen it.
                if(CampainManager.Instance.IsNextBool && i == CampainManager.Instance.CurrentQuest)
                {
                    questButton.onClick.Invoke();
                    CampainManager.Instance.IsNextBool = false;
                }
            }
        }
        // Chapters are stored zero-based but shown one-based, so index 0 reads as chapter 1.
        int showIndex = currentChapter + 1;
        CupsCountText.text = CupsCount.ToString();
        Chapter.text = string.Format(Localizator.Get("campain_chapter"), showIndex);
        _rewardInfo.SetInfo(GameData.Instance.GameDataBase.ChaptersCampain[currentChapter].Reward);
    }

    /// <summary>
    /// Unlock test for the chapter after the given one: the saved cup total must reach that
    /// chapter's threshold. For example, 12 cups against a threshold of 20 stays locked.
    /// </summary>
    private bool CheckCups(int chapter)
    {
        ChapterCampain[] chaptersCampain = GameData.Instance.GameDataBase.ChaptersCampain;
        return CupsCount >= chaptersCampain[chapter].CupsToNextChapter;
    }

    /// <summary>
    /// Background, mask and panel art repeat every Scheme.Length chapters. With 5 schemes, chapter
    /// 7 wraps to 2 and loads bg2, bga2 and cp2, and slot positions come from the scheme listing 2.
    /// </summary>
    private void InitDummys()
    {
        int wrappedChapter = (currentChapter % Scheme.Length);

        Background.sprite = Resources.Load<Sprite>("Campain/bg" + wrappedChapter);
        MaskImage.sprite = Resources.Load<Sprite>("Campain/bga" + wrappedChapter);
        QuestPanel.Panel.GetComponent<Image>().sprite = Resources.Load<Sprite>("Campain/cp" + wrappedChapter);
        for (int i = 0; i < QuestPanel.dummy.Length; i++)
        {
            // Each Scheme's dummy array needs at least as many entries as there are slots, or
            // indexing throws.
            QuestPanel.dummy[i].anchoredPosition = Scheme[DummyCounter(wrappedChapter)].dummy[i];
        }
    }

    /// <summary>
    /// Returns the first scheme whose ChapterSheme contains the wrapped chapter. When none match,
    /// it falls back to scheme 0.
    /// </summary>
    private int DummyCounter(int chapter)
    {
        for (int i = 0; i < Scheme.Length; i++)
        {
            if (Scheme[i].IsValue(chapter))
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Creates one quest button in slot index. It clears the slot's old children, fills the cup row
    /// from the saved reward flags, sets interactability from unlock rules and chooses the icon by
    /// game type. The child order of the prefab is relied on: child 1 is the sprite icon, 2 the car
    /// raw image and 3 the three-cup row.
    /// </summary>
    private GameObject QuestButton(GameObject prefab, int index)
    {
        var obj = Instantiate(prefab).GetComponent<Button>();
        var ChapterQuest = GameData.Instance.GameDataBase.ChaptersCampain[currentChapter].QuestCampain[index];
        var defaultIcon = obj.transform.GetChild(1).GetComponent<Image>();
        var Icon = obj.transform.GetChild(2).GetComponent<RawImage>();
        var cupRow = obj.transform.GetChild(3).gameObject;
        Image[] cups = new Image[3];
        for (int i = 0; i < cups.Length; i++)
        {
            cups[i] = cupRow.transform.GetChild(i).GetComponent<Image>();
        }

        for (int i = 0; i < QuestPanel.dummy[index].childCount; i++)
        {
            Destroy(QuestPanel.dummy[index].GetChild(0).gameObject);
        }

        obj.transform.SetParent(QuestPanel.dummy[index], false);

        // Later earned flags overwrite earlier ones, so the row ends up showing the highest earned
        // cup. Flags [true, true, false] leave two active cups and one inactive cup.
        for (int i = 0; i < 3; i++)
        {
            // cupRow stays hidden unless at least one of the three reward flags is set, so a mission
            // with no cups earned shows no cup row at all.
            if (ProfileData.Instance.PlayerData.CarrerProgress.Chapters[currentChapter].QuestData[index].ApplyRewarded[i])
            {
                switch (i)
                {
                    case 0: cups[0].sprite = Active_InActiveCup[0]; cups[1].sprite = Active_InActiveCup[1]; cups[2].sprite = Active_InActiveCup[1]; break;
                    case 1: cups[0].sprite = Active_InActiveCup[0]; cups[1].sprite = Active_InActiveCup[0]; cups[2].sprite = Active_InActiveCup[1]; break;
                    case 2: cups[0].sprite = Active_InActiveCup[0]; cups[1].sprite = Active_InActiveCup[0]; cups[2].sprite = Active_InActiveCup[0]; break;
                }
                cupRow.SetActive(true);
            }
        }

        // Must run before InitQuestButton, which reads interactable to decide the highlight.
        if (QuestInteract(index))
        {
            obj.interactable = true;
        }
        else
        {
            obj.interactable = false;
        }

        switch (ChapterQuest.Config.GameType)
        {
            case GameType.Endless:

                // The first car-unlock reward found returns at once with the car icon shown.
                // Otherwise each non-car reward shows the drift image.
                foreach (var item in ChapterQuest.Cups)
                {
                    foreach (var reward in item.Reward)
                    {
                        if (reward.Type == GiftType.Unlockcar)
                        {
                            Icon.gameObject.SetActive(true);
                            Icon.texture = Resources.Load<Texture>("Cars/Icons/" + GameData.Instance.GameDataBase.GetCarById(reward.SubIndex).NameId);
                            return obj.gameObject;
                        }
                        else
                        {
                            defaultIcon.gameObject.SetActive(true);
                            defaultIcon.sprite = DriftRaceImage;
                        }
                    }
                }
                return obj.gameObject;
            case GameType.Time:
                switch (ChapterQuest.Config.Mode)
                {
                    case TrafficMode.Solo: defaultIcon.sprite = TimeRaceImageOne; break;
                    default: defaultIcon.sprite = TimeRaceImageTwo; break;
                }
                defaultIcon.gameObject.SetActive(true);
                return obj.gameObject;
            // Cards quests match none of these cases and get no icon assigned here.
            case GameType.Checkpoint:
                switch (ChapterQuest.Config.Mode)
                {
                    case TrafficMode.Solo: defaultIcon.sprite = CheckpointRaceImageOne; break;
                    default: defaultIcon.sprite = CheckpointRaceImageTwo; break;
                }
                defaultIcon.gameObject.SetActive(true);
                break;
        }
        return obj.gameObject;
    }

    private void InitBackButton()
    {
        Back.onClick.RemoveAllListeners();
        Back.onClick.AddListener(onClick_BackButton);
    }

    private bool IsLastChapter()
    {
        return currentChapter >= GameData.Instance.GameDataBase.ChaptersCampain.Length - 1;
    }

    private bool IsFirstChapter()
    {
        return currentChapter <= 0;
    }

    private void InitArrowButtons()
    {

        // The lock arrow shows when cups fall short and a later chapter exists. Next shows only
        // when the lock is hidden, so at most one of the two is visible.
        LockRightArrow.SetActive(!CheckCups(currentChapter) && !IsLastChapter());
        Next.gameObject.SetActive(!LockRightArrow.activeSelf && !IsLastChapter());
        Prev.gameObject.SetActive(!IsFirstChapter());
        // Shows progress toward unlocking, for example "12 / 20".
        LockCountText.text = string.Format("{0} / {1}", CupsCount, GameData.Instance.GameDataBase.ChaptersCampain[currentChapter].CupsToNextChapter);
    }

    /// <summary>
    /// Wires the click handler and reports whether this is an unlocked quest whose first cup is not
    /// yet earned.
    /// </summary>
    private bool InitQuestButton(int buttonIndex, Button buttonQuest)
    {
        buttonQuest.onClick.AddListener(() => { onClick_QuestButton(buttonIndex); });
        if (buttonQuest.interactable && !ProfileData.Instance.PlayerData.CarrerProgress.Chapters[currentChapter].QuestData[buttonIndex].ApplyRewarded[0])
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlock rule: quest 0 of chapter 0 is always open, and every later quest needs the previous
    /// quest's first cup. Quest 0 of a later chapter instead needs the previous chapter's
    /// ApplyRewarded flag.
    /// </summary>
    private bool QuestInteract(int index)
    {
        if (currentChapter == 0)
        {
            if (index == 0)
                return true;
            else
                return ProfileData.Instance.PlayerData.CarrerProgress.Chapters[currentChapter].QuestData[index - 1].ApplyRewarded[0];
        }
        else
        {
            if (index == 0)
                return ProfileData.Instance.PlayerData.CarrerProgress.Chapters[currentChapter - 1].ApplyRewarded;
            else
                return ProfileData.Instance.PlayerData.CarrerProgress.Chapters[currentChapter].QuestData[index - 1].ApplyRewarded[0];
        }
    }

    /// <summary>
    /// Fills the briefing popup for one quest and hides the chapter view. It expects at least three
    /// cups on the quest, since the slider range comes from Cups[2], and as many cups and reward
    /// flags as QuestPopUp.Cups has entries.
    /// </summary>
    private void onClick_QuestButton(int buttonIndex)
    {
        CampainManager.Instance.CurrentQuest = buttonIndex;
        var gameData = GameData.Instance.GameDataBase;
        QuestPopUp.Background.SetActive(true);
        QuestPopUp.NameQuest.text = GetQuestName(currentChapter, buttonIndex);
        QuestPopUp.Chapter.text = string.Format(Localizator.Get("campain_chapter"), currentChapter + 1);
        Debug.Log(gameData.GetTraceById(GetTraceId(currentChapter, buttonIndex)).Name);
        QuestPopUp.TextTrace.text = Localizator.Get(gameData.GetTraceById(GetTraceId(currentChapter, buttonIndex)).Name);
        // The slider runs from 0 to the third cup's score, and each earned cup moves it to its
        // third of the range.
        QuestPopUp.RewardSlider.maxValue = gameData.ChaptersCampain[currentChapter].QuestCampain[buttonIndex].Cups[2].ScoreToWin;
        QuestPopUp.RewardSlider.minValue = 0;
        QuestPopUp.RewardSlider.value = QuestPopUp.RewardSlider.minValue;

        for (int i = 0; i < QuestPopUp.Cups.Length; i++)
        {
            Cup cup = gameData.ChaptersCampain[currentChapter].QuestCampain[buttonIndex].Cups[i];
            QuestPopUp.Cups[i].cupsText.text = cup.ScoreToWin.ToString();

            // Money rewards show the sprite image and hide the raw image, car unlocks do the
            // reverse, and experience only sets its own text. If a cup lists both money and a car,
            // the later entry decides which image stays visible.
            foreach (var reward in cup.Reward)
            {
                if (reward.Type == GiftType.Money)
                {
                    QuestPopUp.RewardImage[i].gameObject.SetActive(true);
                    QuestPopUp.RewardRawImage[i].gameObject.SetActive(false);
                    QuestPopUp.RewardImage[i].sprite = reward.GetHighQualityIcon();
                    QuestPopUp.RewardText[i].text = reward.Value.ToString();
                }
                else
                if (reward.Type == GiftType.Exp)
                {
                    QuestPopUp.RewardExpText[i].text = reward.Value.ToString();
                }
                else
                if (reward.Type == GiftType.Unlockcar)
                {
                    QuestPopUp.RewardImage[i].gameObject.SetActive(false);
                    QuestPopUp.RewardRawImage[i].gameObject.SetActive(true);
                    QuestPopUp.RewardRawImage[i].texture = Resources.Load<Texture>("Cars/Icons/" + GameData.Instance.GameDataBase.GetCarById(reward.SubIndex).NameId);
                    QuestPopUp.RewardText[i].text = Localizator.Get("unlockCar");
                }
            }


            Color color = Color.white;
            color.a = 0.3f;

            // A cup not yet earned gets a dimmed cup icon with alpha 0.3 and the "not won"
            // background, while its reward content stays fully visible. An earned cup does the
            // reverse, its icon restored from an earlier briefing's dimming.
            if (!ProfileData.Instance.PlayerData.CarrerProgress.Chapters[currentChapter].QuestData[buttonIndex].ApplyRewarded[i])
            {
                Debug.Log(buttonIndex + ":buttonIndex " + i + ":cups");
                QuestPopUp.Cups[i].cupsImage.color = color;
                QuestPopUp.BackgroundRewardImage[i].sprite = DontWinReward;
                QuestPopUp.ContentRewardCanvas[i].alpha = 1;
            }
            else
            {
                // Cups are visited in ascending order, so the highest earned cup sets the final
                // value. With a maximum of 300 and cups 0 and 1 earned, the slider ends at 200.
                QuestPopUp.RewardSlider.value = (QuestPopUp.RewardSlider.maxValue / 3) * (i + 1);
                QuestPopUp.Cups[i].cupsImage.color = Color.white;
                QuestPopUp.BackgroundRewardImage[i].sprite = WinReward;
                QuestPopUp.ContentRewardCanvas[i].alpha = 0.3f;
            }

            Debug.Log(i);
            #region BriefingImage
            var quest = GameData.Instance.GameDataBase.ChaptersCampain[currentChapter].QuestCampain[buttonIndex];
            // Depends only on the quest, not on the cup index, so every pass writes the same
            // briefing text and icon.
            switch (quest.Config.GameType)
            {
                case GameType.Cards:
                    QuestPopUp.Briefing.text = Localizator.Get("campain_cards");
                    QuestPopUp.BriefingImage.sprite = quest.Config.Mode == TrafficMode.Solo ? CardsIconOne : CardsIconTwo;
                    break;
                case GameType.Endless:
                    QuestPopUp.Briefing.text = Localizator.Get("campain_endless");
                    QuestPopUp.BriefingImage.sprite = quest.Config.Mode == TrafficMode.Solo ? EndlessIconOne : EndlessIconTwo;
                    break;
                case GameType.Checkpoint:
                    QuestPopUp.Briefing.text = Localizator.Get("campain_checkpoints");
                    QuestPopUp.BriefingImage.sprite = quest.Config.Mode == TrafficMode.Solo ? CheckpointIconOne : CheckpointIconTwo;
                    break;
                case GameType.Time:
                    QuestPopUp.Briefing.text = Localizator.Get("campain_time");
                    QuestPopUp.BriefingImage.sprite = quest.Config.Mode == TrafficMode.Solo ? TimeIconOne : TimeIconTwo;
                    break;
            }
            #endregion

            // Hides the chapter navigation and panels while the briefing is shown.
            // onClick_CancelButton restores them.
            Prev.gameObject.SetActive(false);
            Next.gameObject.SetActive(false);
            LockRightArrow.SetActive(false);
            _rewardInfo.gameObject.SetActive(false);
            QuestPanel.Panel.SetActive(false);
            Chapter.gameObject.SetActive(false);
            NameChapter.gameObject.SetActive(false);

        }
        // AddTraceImage reads CampainManager.CurrentQuest, which was set to buttonIndex at the
        // start of this method.
        QuestPopUp.ImageTrace.sprite = AddTraceImage();

        // Trace ids share minimaps in pairs: 1 and 2 use Minimaps/1, up to 7 and 8 using
        // Minimaps/4. Any other id leaves the previous minimap in place.
        switch (GetTraceId(currentChapter, buttonIndex))
        {
            case 1:
            case 2:
                QuestPopUp.ImageMap.sprite = Resources.Load<Sprite>("Minimaps/1");
                break;
            case 3:
            case 4:
                QuestPopUp.ImageMap.sprite = Resources.Load<Sprite>("Minimaps/2");
                break;
            case 5:
            case 6:
                QuestPopUp.ImageMap.sprite = Resources.Load<Sprite>("Minimaps/3");
                break;
            case 7:
            case 8:
                QuestPopUp.ImageMap.sprite = Resources.Load<Sprite>("Minimaps/4");
                break;
        }

        // A quest whose first cup is already earned is flagged as a replay of a completed quest.
        if (ProfileData.Instance.PlayerData.CarrerProgress.Chapters[currentChapter].QuestData[buttonIndex].ApplyRewarded[0])
        {
            CampainManager.Instance.IsRestartCompleteQuest = true;
        }
        else
        {
            CampainManager.Instance.IsRestartCompleteQuest = false;
        }

        // The previous briefing's Ok and Back handlers are dropped, so one Ok starts one mission.
        QuestPopUp.Ok.onClick.RemoveAllListeners();
        QuestPopUp.Ok.onClick.AddListener(() => 
        {
            onClick_OkButton(buttonIndex);
            PlayerPrefs.SetInt("LastTraceType", (int)EnumGame.Campain);
        });

        QuestPopUp.Back.onClick.RemoveAllListeners();
        QuestPopUp.Back.onClick.AddListener(() => { onClick_CancelButton(); });
    }

    /// <summary>
    /// Stops before spending anything when fuel is out. Otherwise it takes one fuel, pushes the
    /// quest's mode, card and checkpoint configs to RaceManager and starts loading the quest's
    /// track id.
    /// </summary>
    private void onClick_OkButton(int buttonIndex)
    {

        if (!checkFuel())
            return;
        ProfileData.Instance.PlayerData.SpendFuel(1);
        var questData = GameData.Instance.GameDataBase.ChaptersCampain[currentChapter].QuestCampain[buttonIndex];
        RaceManager.SetGameMode(questData.Config);
        RaceManager.SetCardConfig(questData.CardConfig);
        RaceManager.SetCheckPointData(questData.CheckPointConfig);
        int trace = GetTraceId(currentChapter, buttonIndex);
        GameManager.Instance.CurrentTraceId = trace;
        Loader.Instance.startLoading(trace);

    }

    /// <summary>
    /// Restores the chapter view. InitArrowButtons recomputes arrow visibility rather than simply
    /// re-showing both arrows, since the popup had hidden them.
    /// </summary>
    private void onClick_CancelButton()
    {
        InitArrowButtons();
        QuestPopUp.Background.SetActive(false);
        _rewardInfo.gameObject.SetActive(true);
        QuestPanel.Panel.SetActive(true);
        Chapter.gameObject.SetActive(true);
        NameChapter.gameObject.SetActive(true);
    }

    /// <summary>
    /// Zero or negative fuel sends the player back out of the panel and opens the fuel panel,
    /// returning false.
    /// </summary>
    private bool checkFuel()
    {
        if (ProfileData.Instance.PlayerData.FuelCount <= 0)
        {
            UIPanelController.Instance.Back.onClick.Invoke();
            FuelPanel.Show();
            return false;
        }
        return true;
    }

    private string GetBriefing(int chapterIndex, int questIndex)
    {
        return GameData.Instance.GameDataBase.ChaptersCampain[chapterIndex].QuestCampain[questIndex].Briefing;
    }

    /// <summary>
    /// Builds the localized label plus the one-based index, so quest index 2 becomes "&lt;label&gt;
    /// 3". The chapter index does not affect the result.
    /// </summary>
    private string GetQuestName(int chapterIndex, int questIndex)
    {
        return Localizator.Get("campain_mission") + " " + (questIndex + 1);
    }

    private int GetTraceId(int chapterIndex, int questIndex)
    {
        return GameData.Instance.GameDataBase.ChaptersCampain[chapterIndex].QuestCampain[questIndex].TraceId;
    }

    private float GetTimes(int chapterIndex, int questIndex)
    {
        return GameData.Instance.GameDataBase.ChaptersCampain[chapterIndex].QuestCampain[questIndex].Config.timeLimit;
    }

    private int GetTypeGame(int chapterIndex, int questIndex)
    {
        // Returns the quest's traffic mode as its underlying integer.
        return (int)GameData.Instance.GameDataBase.ChaptersCampain[chapterIndex].QuestCampain[questIndex].Config.Mode;
    }

    /// <summary>
    /// Syncs the chapter from CampainManager before Init builds the view. Listeners are cleared
    /// before they are added, so repeated enables do not stack duplicate Prev and Next handlers.
    /// </summary>
    void OnEnable()
    {
        currentChapter = CampainManager.GetCurrentChapter();

        StartCoroutine(MaskTransformer.Transformer());
        Init();

        Prev.onClick.RemoveAllListeners();
        Prev.onClick.AddListener(PrevChapter);

        Next.onClick.RemoveAllListeners();
        Next.onClick.AddListener(NextChapter);
        StartCoroutine(UIPanelController.Instance.CheckCompleteChapter());
    }
    void OnDestroy()
    {
        Prev.onClick.RemoveAllListeners();
        Next.onClick.RemoveAllListeners();
    }

}
/// <summary>
/// Serializable so slot layouts can be edited in the inspector. It pairs one set of slot positions
/// with the wrapped chapter indices that use them.
/// </summary>
[Serializable]
public struct Scheme
{
    public Vector2[] dummy;

    public int[] ChapterSheme;

    /// <summary>
    /// Linear search of ChapterSheme for the given index. It throws if ChapterSheme is null.
    /// </summary>
    public bool IsValue(int searchValue)
    {
        for (int i = 0; i < ChapterSheme.Length; i++)
        {
            if (ChapterSheme[i] == searchValue)
                return true;
        }
        return false;
    }
}
