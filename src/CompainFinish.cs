/*
 * Drives the campaign race-finish screen: it looks up the current chapter and quest, fills the cup
 * slots with their score thresholds and rewards, and starts the Counter coroutine. Counter settles
 * the final score, decides whether the Next button advances or restarts, tints the header, grants
 * unclaimed cup and chapter rewards into the profile and saves it. FirstCount then animates the
 * score upward through Count, marking cups as their thresholds are passed and firing animator
 * triggers. The cups flags, currentScore and IsSkip are shared between these coroutines, and Skip
 * makes a running count jump to its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CompainFinish : MonoBehaviour
{
    public Animator Animator;
    [SerializeField]
    private CanvasGroup CupsGroups;
    [SerializeField]
    private CanvasGroup[] RewardGroups;
    [SerializeField]
    private Image[] RewardImage;
    public Text CurrentScore;
    public GameObject RewardPanel;
    public CupsPanel[] Cups;
    [SerializeField]
    private GameObject winHeader;
    [SerializeField]
    private Slider scoreSlider;
    [SerializeField]
    private Text ScoreText;
    [SerializeField]
    private Image Container;
    [SerializeField]
    private Text scoreTitle;
    [SerializeField]
    private Sprite rewardTakenIcon;
    public CanvasGroup ButtonGroups;
    public Button Next;
    public Button ToMap;
    public Text NextButtonText;
    public Text[] Exp;
    public Text[] Cash;
    public Image[] CashImage;
    public RawImage[] CarImage;
    /// <summary>
    /// Set by Counter before it calls FirstCount, which counts up to this value.
    /// </summary>
    private int currentScore;
    /// <summary>
    /// One flag per cup, set the first time the animated count reaches that cup's threshold so each
    /// cup's trigger fires once.
    /// </summary>
    public bool[] cups;
    private RaceResult Result;
    /// <summary>
    /// Once set by Skip it is not cleared anywhere in this class, so every later count also
    /// finishes at once.
    /// </summary>
    private bool IsSkip;

    /// <summary>
    /// Cups, Exp, Cash, CashImage, CarImage and the quest's Cups are all indexed by the same i, so
    /// they need at least as many entries as Cups.
    /// </summary>
    public void Initialize(RaceResult result)
    {
        Result = result;
        // Buttons stay locked until Counter has granted the rewards and saved the profile.
        ButtonGroups.interactable = false;
        GameDataBase gameData = GameData.Instance.GameDataBase;
        QuestCampain currentQuest = gameData.ChaptersCampain[CampainManager.Instance.CurrentChapter].QuestCampain[CampainManager.Instance.CurrentQuest];
        ToMap.onClick.AddListener(onClick_Map);
        RewardPanel.SetActive(false);
        // The slider spans from the first cup's threshold to the third's. With thresholds
        // 100/200/300, a count of 150 fills a quarter.
        scoreSlider.maxValue = currentQuest.Cups[2].ScoreToWin;
        scoreSlider.minValue = currentQuest.Cups[0].ScoreToWin;
        cups = new bool[3];
        for (int i = 0; i < Cups.Length; i++)
        {
            Cups[i].cupsText.text = currentQuest.Cups[i].ScoreToWin.ToString();

            // Each reward rewrites the same slot. If a cup holds both a car unlock and money,
            // whichever comes later in the array decides the Cash text and which image stays
            // visible.
            for (int j = 0; j < currentQuest.Cups[i].Reward.Length; j++)
            {
                switch (currentQuest.Cups[i].Reward[j].Type)
                {
                    case GiftType.Unlockcar:
                        CashImage[i].gameObject.SetActive(false);
                        Cash[i].text = Localizator.Get("unlockCar");
                        CarImage[i].texture = Resources.Load<Texture>("Cars/Icons/" + GameData.Instance.GameDataBase.GetCarById(currentQuest.Cups[i].Reward[j].SubIndex).NameId);
                        Debug.Log(GameData.Instance.GameDataBase.GetCarById(currentQuest.Cups[i].Reward[j].SubIndex).NameId);
                        CarImage[i].gameObject.SetActive(true);
                        break;
                    case GiftType.Money:
                        CashImage[i].gameObject.SetActive(true);
                        CarImage[i].gameObject.SetActive(false);
                        CashImage[i].sprite = currentQuest.Cups[i].Reward[j].GetHighQualityIcon();
                        Cash[i].text = currentQuest.Cups[i].Reward[j].Value.ToString();
                        break;
                    case GiftType.Exp:
                        Exp[i].text = currentQuest.Cups[i].Reward[j].Value.ToString();
                        break;
                }
            }
        }
        scoreTitle.text = Localizator.Get("ingame_score");
        // Counter runs synchronously up to its first wait, so the Next button setup and the header
        // tint happen before OnFinishTrack is called below.
        StartCoroutine(Counter(currentQuest));
        ProfileData.Instance.OnFinishTrack();
        // When the current rent data is not enabled, Next is hidden and the game manager's initial
        // car is set to the database's first car.
        if (!ProfileData.Instance.GetCurrentRentData().IsEnabled)
        {
            Next.gameObject.SetActive(false);
            Singleton<GameManager>.Instance.SetInitCar(GameData.Instance.GameDataBase.FirstCarId);
            Debug.Log("192 строка / CompainFinish");
        }

        AchivementsController.TriggerCampain();
    }

    /// <summary>
    /// Clears IsRestartCompleteQuest so the flag does not carry into the next finish screen.
    /// </summary>
    public void onClick_Map()
    {
        Loader.Instance.LoadGarage();
        CampainManager.Instance.IsRestartCompleteQuest = false;
        Loader.Instance.SetMenuType();
    }

    /// <summary>
    /// The quest index is advanced first. InitNext then sets IsNextBool and goes through
    /// onClick_Map.
    /// </summary>
    public void onClick_Next()
    {
        CampainManager.Instance.CurrentQuest++;
        InitNext(CampainManager.Instance.CurrentQuest);
    }

    public void onClick_Restart()
    {
        // A restart costs one fuel; if SpendFuel returns false, nothing happens.
        if (ProfileData.Instance.PlayerData.SpendFuel(1))
        {
            QuestCampain currentQuestCampain = GameData.Instance.GameDataBase.ChaptersCampain[CampainManager.Instance.CurrentChapter].QuestCampain[CampainManager.Instance.CurrentQuest];
            RaceManager.SetGameMode(currentQuestCampain.Config);
            Loader.Instance.RestartScene();
        }
    }

    public void onClick_Upgrades()
    {
        Loader.Instance.LoadGarage(GarageStartState.Upgrade);
        Loader.Instance.SetMenuType();
        CampainManager.Instance.IsACampain = false;
    }

    /// <summary>
    /// Speeds the animator twentyfold and makes any Count loop set its counter to maxVal on its
    /// next pass.
    /// </summary>
    public void Skip()
    {
        Animator.speed = 20;
        IsSkip = true;
    }

    public void FirstCount()
    {
        StartCoroutine(Count(0, currentScore, true, ScoreText));
    }

    void InitNext(int nextIndex)
    {
        CampainManager.Instance.IsNextBool = true;
        onClick_Map();
    }

    /// <summary>
    /// Trace ids 1 and 2 both load TrafficTest; any other id leaves the scene name empty.
    /// </summary>
    void startLoading(int traceId)
    {
        Singleton<GameManager>.Instance.CurrentTraceId = traceId;
        var scene = string.Empty;
        switch (traceId)
        {
            case 1:
            case 2:
                scene = "TrafficTest";
                break;
        }
        Loader.Instance.LoadGameScene(scene);
    }

    /// <summary>
    /// With the default arguments the loop in Count never runs, so this only bumps the animator's
    /// Count integer and calls CheckLevelReward.
    /// </summary>
    public void NextAnim()
    {
        StartCoroutine(Count());
    }

    /// <summary>
    /// Steps by a tenth of maxVal, at least 1, clamped to maxVal. For maxVal 250 it shows 25, 50,
    /// up to 250; for maxVal 5 the step is 1. Without sliderTrigger the loop never yields and
    /// finishes within one frame.
    /// </summary>
    IEnumerator Count(int counter = 0, int maxVal = 0, bool sliderTrigger = false,params Text[] texts)
    {
        while (counter < maxVal)
        {
            if (!IsSkip)
            {
                counter += Mathf.Max(maxVal / 10, 1);
            }
            else
            {
                counter = maxVal;
            }
            if (counter > maxVal)
            {
                counter = maxVal;
            }
            var questCups = GameData.Instance.GameDataBase.ChaptersCampain[CampainManager.Instance.CurrentChapter].QuestCampain[CampainManager.Instance.CurrentQuest].Cups;
            foreach (var item in texts)
            {
                item.text = counter.ToString();
            }
            if (sliderTrigger)
            {
                // The slider is only moved while below its maximum; reaching gold is handled after
                // the cup loop.
                if (counter < scoreSlider.maxValue)
                {
                    scoreSlider.value = counter;
                }
                for (int i = 0; i < Cups.Length; i++)
                {
                    // One large step can pass several thresholds together. With thresholds
                    // 100/200/300 and a count of 210, bronze and silver are both marked in the
                    // same pass.
                    if (counter >= questCups[i].ScoreToWin)
                    {
                        if (!cups[i])
                        {
                            cups[i] = true;
                            RewardImage[i].sprite = rewardTakenIcon;
                            RewardGroups[i].alpha = 0.3f; switch (i)
                            {
                                case 0:
                                    Animator.SetTrigger("Bronze");
                                    break;
                                case 1:
                                    Animator.SetTrigger("Silver");
                                    break;
                                case 2:
                                    Animator.SetTrigger("Gold");
                                    // This continue moves to the next cup in the for loop, so on
                                    // chapter 0's first quest the gold trigger fires but the
                                    // rating panel is not shown.
                                    if (CampainManager.Instance.CurrentChapter == 0 && CampainManager.Instance.CurrentQuest < 1)
                                        continue;
                                    StartCoroutine(AssessmentPanel.ShowRate());
                                    break;
                            }

                        }
                    }
                    else
                    {
                        RewardGroups[i].alpha = 1f;
                    }
                }
                yield return null;
            }
            // Pins the slider to the final count once gold is reached, since the update above
            // skips values at the maximum.
            if (cups[2])
            {
                scoreSlider.value = maxVal;
            }
        }
        // Plain text counts advance the animator's Count integer, while the slider count sets
        // IsOver. Both paths then call CheckLevelReward.
        if (!sliderTrigger)
        {
            Animator.SetInteger("Count", Animator.GetInteger("Count") + 1);
        }
        else
        {
            Animator.SetBool("IsOver", true);
        }
        FinishUICreator.CheckLevelReward();
    }

    IEnumerator Counter(QuestCampain currentQuest)
    {
        // Checkpoint races score by checkpoints passed; all other modes use the ScoreManager
        // score.
        if (currentQuest.Config.GameType == GameType.Checkpoint)
        {
            currentScore = Result.checkPoints;
        }
        else
        {
            currentScore = ScoreManager.Instance.result.score;
        }

        // Reaching the first cup's threshold counts as a win.
        bool isWon = currentScore >= currentQuest.Cups[0].ScoreToWin;
        var chapters = GameData.Instance.GameDataBase.ChaptersCampain;
        var counter = 0;
        for (int j = 0; j < ProfileData.Instance.PlayerData.CarrerProgress.Chapters.Length; j++)
        {
            if (ProfileData.Instance.PlayerData.CarrerProgress.Chapters[j].QuestData[
                    ProfileData.Instance.PlayerData.CarrerProgress.Chapters[j].QuestData.Length - 1].ApplyRewarded[0])
            {
                counter++;
                continue;
            }
            break;
        }
        if (isWon)
        {
            CupsGroups.alpha = 1f;
        }
        // The chapter reward is granted only when this is the chapter's last quest and the chapter
        // is not yet rewarded. The chapter is then marked rewarded, and CurrentChapter + 1 and the
        // reward are stored in CampainManager's temp fields.
        if (isWon && !CampainManager.Instance.IsRestartCompleteQuest)
        {
            if (CheckLastQuestInChapter(CampainManager.Instance.CurrentQuest, chapters[CampainManager.Instance.CurrentChapter].QuestCampain.Length - 1))
            {
                AddReward(chapters[CampainManager.Instance.CurrentChapter].Reward);
                ProfileData.Instance.PlayerData.CarrerProgress.Chapters[CampainManager.Instance.CurrentChapter].ApplyRewarded = CampainManager.Instance.IsShowReward = true;
                CampainManager.Instance.TempChapterNumber = CampainManager.Instance.CurrentChapter + 1;
                CampainManager.Instance.TempChapterReward = chapters[CampainManager.Instance.CurrentChapter].Reward;
                // Next is offered only if a following chapter exists and the cup condition holds.
                // Otherwise the button becomes Restart.
                if (CampainManager.Instance.CurrentChapter + 1 < chapters.Length && CampainManager.Instance.CheckConditionCups(CampainManager.Instance.CurrentChapter))
                {
                    Debug.Log("Next");
                    Next.interactable = true;
                    Next.onClick.AddListener(onClick_Next);
                    NextButtonText.text = Localizator.Get("brief_next");
                }
                else
                {
                    Debug.Log("Restart");
                    Next.onClick.RemoveAllListeners();
                    Next.onClick.AddListener(onClick_Restart);
                    NextButtonText.text = Localizator.Get("ingame_restart");
                }
            }
            else
            {
                Debug.Log("Next");
                Next.interactable = true;
                Next.onClick.AddListener(onClick_Next);
                NextButtonText.text = Localizator.Get("brief_next");
            }
        }
        else if (CampainManager.Instance.IsRestartCompleteQuest || !isWon)
        {
            Debug.Log("Restart");
            Next.onClick.RemoveAllListeners();
            Next.onClick.AddListener(onClick_Restart);
            NextButtonText.text = Localizator.Get("ingame_restart");
        }

        // Only children of winHeader that carry an Image are recoloured. If none do, Container,
        // scoreTitle and ScoreText also keep their old colour.
        Color col = isWon ? ColorConverter.HexToColor("008FFFFF") : ColorConverter.HexToColor("ff003CFF");
        foreach (Transform child in winHeader.transform)
        {
            if (child.GetComponent<Image>()) child.GetComponent<Image>().color = Container.color = scoreTitle.color = ScoreText.color = child.GetComponent<Image>().color = col;
        }
        RewardPanel.SetActive(true);
        // Gives the reward panel a short moment before the score count starts.
        yield return new WaitForSeconds(0.35f);
        FirstCount();
        // This loop runs alongside the animated count. Each reached cup whose ApplyRewarded flag
        // is still false grants all of its rewards and adds one to CupsCount. The flag is then set
        // so a replay cannot grant them again, and the profile is saved after one frame for every
        // cup.
        for (int i = 0; i < Cups.Length; i++)
        {
            if (currentScore >= currentQuest.Cups[i].ScoreToWin)
            {
                ProfileChapterData chapter = ProfileData.Instance.PlayerData.CarrerProgress.Chapters[CampainManager.Instance.CurrentChapter];
                ProfileQuestData quest = chapter.QuestData[CampainManager.Instance.CurrentQuest];
                if (!quest.ApplyRewarded[i])
                {
                    for (int j = 0; j < currentQuest.Cups[i].Reward.Length; j++)
                    {
                        AddReward(currentQuest.Cups[i].Reward[j]);
                    }
                    ProfileData.Instance.PlayerData.CarrerProgress.CupsCount += 1;
                }
                quest.ApplyRewarded[i] = true;
            }
            yield return null;
            JsonManager.Serialize(true);
        }
        ButtonGroups.interactable = true;
    }

    /// <summary>
    /// For a chapter of five quests, lastQuest is 4. It returns true only when currentQuest is 4
    /// and the chapter's ApplyRewarded is false.
    /// </summary>
    bool CheckLastQuestInChapter(int currentQuest, int lastQuest)
    {
        bool isRewarded = ProfileData.Instance.PlayerData.CarrerProgress.Chapters[CampainManager.Instance.CurrentChapter].ApplyRewarded;
        Debug.Log("CheckLastQuestReward " + ((currentQuest == lastQuest && !isRewarded)));
        return currentQuest == lastQuest && !isRewarded;
    }

    void AddReward(Reward reward)
    {
        Debug.Log("Наградить");
        reward.TakeReward(MoneySource.Unknown);
    }

    /// <summary>
    /// Uses the ScoreManager's stored race result as the RaceResult.
    /// </summary>
    private void Start()
    {
        Initialize(ScoreManager.Instance.result);
    }
}
