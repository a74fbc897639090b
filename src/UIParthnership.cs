/*
 * Drives the season partnership panel. Each time the component is enabled it fills the season
 * progress slider and its reward icons, states how many more quests reach the next season reward,
 * decides whether to offer the chain refresh button, and rebuilds every quest frame through
 * QuestPanel.ConstructFrame. Quest position comes from TempPlayerDB.Instance.currentQuest and the
 * delay or refresh state from TournamentQuestController, so both must be current before OnEnable
 * runs. Paid skips and chain refreshes go through PurchasePanel, and after a successful spend they
 * rerun OnEnable to redraw. Two coroutines update labels once per second: the daily reset timer
 * and, during a delay, the skip countdown on the next frame. While open the panel disables
 * UITournament, and closing it enables that component again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class UIParthnership : MonoBehaviour
{
    public Text RewardSeasonText;
    /// <summary>
    /// Season progress bar plus one reward line per slot; OnEnable reads SeasonRewards at the same
    /// index as each line, so that list needs at least as many entries as Lines.
    /// </summary>
    public T_Slider TournamentSlider;
    public Text AttentionText;

    public DailyStatus T_DailyStatus;

    public long currentNextDay;

    public QuestPanel T_QuestPanel;

    /// <summary>
    /// Serializable so Unity shows these nested groups in the inspector; the classes hold scene
    /// references, and the frame and skip classes only toggle them.
    /// </summary>
    [System.Serializable]
    public class T_Slider
    {
        public CustomSlider Slider;

        public Line[] Lines;

        [System.Serializable]
        public class Line
        {
            public Image rewardImage;
            public Image rewardSubImage;

            /// <summary>
            /// Set for car rewards, which draw a texture; every other reward type draws through
            /// rewardImage.
            /// </summary>
            public RawImage rewardRawImage;

            public Text TextReward;
        }
    }

    /// <summary>
    /// Daily reset area: TimerPanel rewrites PanelTimer every second, and ThisUpdateButton is the
    /// paid chain refresh that OnEnable shows or hides.
    /// </summary>
    [System.Serializable]
    public class DailyStatus
    {
        public Text PanelName;
        public Text PanelTimer;

        public Button ThisUpdateButton;
        public Text UpdateButton;

        public Image Coin;
        public Text price;
    }

    [System.Serializable]
    public class QuestPanel
    {
        public Text RewardLabel;

        /// <summary>
        /// One frame per quest in the chain; OnEnable passes each array index as the quest number,
        /// so frame i shows QuestChain[i].
        /// </summary>
        public ParthnershipFrame[] T_ParthnershipFrame;

        /// <summary>
        /// Any SubIndex that matches none of the listed money types falls back to the silver
        /// sprite.
        /// </summary>
        private Sprite LoadMoneySprite(int subIndex) {
            switch (subIndex) {
                case (int)MoneyType.Silver:
                    return Resources.Load<Sprite>("UI/MoneyReward/Silver");
                case (int)MoneyType.Gold:
                    return Resources.Load<Sprite>("UI/MoneyReward/Gold");
                case (int)MoneyType.ContractFuel:
                    return Resources.Load<Sprite>("UI/MoneyReward/contract_fuel");
                default:
                    return Resources.Load<Sprite>("UI/MoneyReward/Silver");
            }
        }
        
        [System.Serializable]
        public class ParthnershipFrame
        {
            public Image Frame;
            public Image DownFrame;
            public Text Briefing;

            public Image rewardImage;
            public Text rewardText;

            public Text CompletedText;
            public Image CompletedImage;

            public UI_skipButtonParts SkipButtonParts;

            public Image ProgressQuestImage;

            public ColorParthnershipFade fader;

            /// <summary>
            /// Skip controls and the completed label are mutually exclusive: showing one hides the
            /// other.
            /// </summary>
            public void ActivationSkip()
            {
                SkipButtonParts.Enable();
                
                CompletedText.gameObject.SetActive(false);
            }

            public void DeactivationSkip()
            {
                SkipButtonParts.Disable();

                CompletedText.gameObject.SetActive(true);
            }

            public void Fade()
            {
                fader.Fade();
            }

            public void White()
            {
                fader.White();
            }
        }


        [System.Serializable]
        public class UI_skipButtonParts
        {
            public Button SkipButton;
            public Text SkipText;
            public Text SkipPrice;
            public Image SkipImage;

            public Text SkipTimer;

            /// <summary>
            /// Toggles all five skip widgets together, so a frame shows either the whole skip
            /// control or none of it.
            /// </summary>
            public void Disable()
            {
                SkipText.gameObject.SetActive(false);
                SkipButton.gameObject.SetActive(false);
                SkipPrice.gameObject.SetActive(false);
                SkipImage.gameObject.SetActive(false);
                SkipTimer.gameObject.SetActive(false);
            }

            public void Enable()
            {
                SkipText.gameObject.SetActive(true);
                SkipButton.gameObject.SetActive(true);
                SkipPrice.gameObject.SetActive(true);
                SkipImage.gameObject.SetActive(true);
                SkipTimer.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sets neutral defaults first (gray frame, completed image on, skip hidden), then picks
        /// one of four looks by comparing numberQuest with TempPlayerDB.Instance.currentQuest: the
        /// current quest, an earlier finished quest, the next quest while a delay runs, or any
        /// later locked quest. Every branch sets Briefing back to white and sets its own fill,
        /// down-frame color and completed text.
        /// </summary>
        public void ConstructFrame(ParthnershipFrame frame, int numberQuest)
        {
            // League[CurrentLeague - 1] treats CurrentLeague as one-based; a value of 0 would
            // index -1 and throw.
            Season season = TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason];
            var quest = season
                .League[TournamentController.Instance.CurrentLeague - 1]
                .RandomQuestChain[0]
                .QuestChain[numberQuest];

            TournamentQuestController questController = TournamentQuestController.Instance;

            
            frame.Briefing.text = string.Format(Localizator.Get("quest_goal"), quest.Condition.Value);

            // Only the first reward entry is shown, both its icon and its value.
            frame.rewardImage.sprite = LoadMoneySprite(quest.Reward[0].SubIndex);

            frame.CompletedImage.gameObject.SetActive(true);

            frame.Frame.color = Color.gray;
            frame.Briefing.color = Color.gray;

            frame.rewardText.text = quest.Reward[0].Value.ToString();
            
            frame.DeactivationSkip();

            if (numberQuest == TempPlayerDB.Instance.currentQuest)
            {
                // While the chain is refreshing or the next quest is delayed, the current quest is
                // drawn as done: empty counts, blue down frame, faded.
                if(questController.State == QuestState.QUESTS_IS_REFRESH || questController.State == QuestState.QUEST_IN_DELAY) {
                    frame.CompletedText.text = completeResult(string.Empty, string.Empty, true);
                    frame.CompletedImage.gameObject.SetActive(true);
                    frame.DownFrame.color = ColorConverter.HexToColor("1265B2FF");

                    frame.Fade();
                } else {
                    // Otherwise the label shows progress as subQuest against the goal, for example
                    // 3 and 5 formatted through season_quest_count_to_goal.
                    frame.CompletedText.text = completeResult(ProfileData.Instance.PlayerData.QuestData.subQuest.ToString(), quest.Condition.Value.ToString(), true);
                    frame.CompletedImage.gameObject.SetActive(false);
                    frame.DownFrame.color = ColorConverter.HexToColor("FFFFFFFF");

                    frame.White();
                }

                // Fill is relative to the goal: with a goal of 5 and subQuest 3, Filling gives 0.2
                // and the fill becomes 0.6.
                frame.ProgressQuestImage.fillAmount = Filling(quest.Condition.Value) * ProfileData.Instance.PlayerData.QuestData.subQuest;
                Debug.Log(Filling(quest.Condition.Value) * ProfileData.Instance.PlayerData.QuestData.subQuest);

                frame.Briefing.color = Color.white;
                
            }
            else if(numberQuest < TempPlayerDB.Instance.currentQuest)
            {
                frame.DownFrame.color = ColorConverter.HexToColor("1265B2FF");

                // Same format as completeResult with both counts empty and slashes trimmed.
                frame.CompletedText.text = string.Format(Localizator.Get("season_quest_count_to_goal"), string.Empty, string.Empty).Trim('/');
                frame.ProgressQuestImage.fillAmount = 1;
                frame.Briefing.color = Color.white;
                frame.CompletedImage.gameObject.SetActive(true);

                frame.Fade();
            }
            else if(numberQuest == TempPlayerDB.Instance.currentQuest + 1 && TournamentQuestController.Instance.State == QuestState.QUEST_IN_DELAY)
            {
                // Reached only for the frame right after the current one while the delay runs;
                // OnEnable wires the skip button on that same frame.
                frame.ActivationSkip();

                frame.DownFrame.color = ColorConverter.HexToColor("D69105FF");

                // The skip price is the access price of this next quest, read from
                // League[leagueIndex].
                frame.SkipButtonParts.SkipPrice.text = TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason]
                    .League[TournamentController.Instance.leagueIndex]
                    .RandomQuestChain[0]
                    .QuestChain[TempPlayerDB.Instance.currentQuest + 1].PriceOfAccess.PriceCount.ToString();

                frame.Briefing.color = Color.white;

                frame.CompletedImage.gameObject.SetActive(false);
                frame.White();
                frame.ProgressQuestImage.fillAmount = 0;
            }
            else
            {
                frame.CompletedImage.gameObject.SetActive(false);
                frame.DownFrame.color = ColorConverter.HexToColor("FFFFFFFF");
                frame.Frame.color = Color.gray;
                frame.Briefing.color = Color.white;

                // Later quests stay locked, with a hint formatted from their zero-based index in
                // the chain.
                frame.CompletedText.text = string.Format(Localizator.Get("season_quest_next_trigger"), numberQuest);
                frame.ProgressQuestImage.fillAmount = 0;
                frame.Fade();
            }
            Debug.Log(TournamentQuestController.Instance.State);
        }

        /// <summary>
        /// With IsTrimSlash set, slashes at either end of the formatted text are removed, so a
        /// separator left over when both counts are empty disappears; false returns the plain
        /// format.
        /// </summary>
        string completeResult(string current, string max, bool IsTrimSlash)
        {
            return (IsTrimSlash == true) ? string.Format(Localizator.Get("season_quest_count_to_goal"), current, max).Trim('/') : string.Format(Localizator.Get("season_quest_count_to_goal"), current, max);
        }

        /// <summary>
        /// Share of the bar that one unit of progress fills: 1 / 5 = 0.2 for a goal of 5. A goal of
        /// 0 gives float infinity, not an exception.
        /// </summary>
        float Filling(int maxValue)
        {
            return 1f / maxValue;
        }
    }

    /// <summary>
    /// Handle of the skip countdown, kept so a successful skip purchase can stop it before the
    /// panel is rebuilt.
    /// </summary>
    Coroutine questTimerRoutine;
    /// <summary>
    /// Handle of the daily timer; OnEnable starts that timer only while this is null.
    /// </summary>
    Coroutine panelTimerRoutine;

    #region Init
    #region Time
    /// <summary>
    /// Five hours in seconds: 5 * 60 * 60 = 18000.
    /// </summary>
    const int TimeOffset = 5 * 60 * 60;
    #endregion

    #endregion


    #region OnClick
    /// <summary>
    /// Also the redraw entry point: UIUpdate and OnClick_ChainUpdate call it directly after a
    /// purchase, so every step must cope with running again on an already open panel.
    /// </summary>
    void OnEnable()
    {
        #region Slider

        #region Slider_Init
        // The slider runs up to the season's quest target, and its value is the player's season
        // quest counter.
        TournamentSlider.Slider.maxValue = TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].maxSeasonCounterQuest;
        TournamentSlider.Slider.value = ProfileData.Instance.PlayerData.QuestData.currentSeasonQuestCounter;

        // Disabling UITournament ends its per-second reward timer loop, which checks enabled;
        // OnDisable turns the component back on.
        UITournament.Instance.enabled = false;
        #endregion

        #region Slider_Rewards
        for (int i = 0; i < TournamentSlider.Lines.Length; i++)
        {
            // Each reward type chooses between rewardImage and rewardRawImage and sets its own
            // label: cars show a texture and the fixed text Car, details add the car icon as a
            // sub-image, and chests show no value.
            if (TournamentManager.Instance.SeasonRewards[i].Type == GiftType.Car)
            {
                TournamentSlider.Lines[i].rewardImage.gameObject.SetActive(false);

                if (TournamentSlider.Lines[i].rewardRawImage)
                {
                    TournamentSlider.Lines[i].rewardRawImage.gameObject.SetActive(true);
                }
                TournamentSlider.Lines[i].rewardRawImage.texture = TournamentManager.Instance.SeasonRewards[i].GetDetailCarIcon().texture;
                TournamentSlider.Lines[i].TextReward.text = "Car";
            }
            else if (TournamentManager.Instance.SeasonRewards[i].Type == GiftType.Detail)
            {
                TournamentSlider.Lines[i].rewardImage.gameObject.SetActive(true);
                if (TournamentSlider.Lines[i].rewardRawImage)
                {
                    TournamentSlider.Lines[i].rewardRawImage.gameObject.SetActive(false);
                }

                TournamentSlider.Lines[i].rewardImage.sprite = TournamentManager.Instance.SeasonRewards[i].GetHighQualityIcon();
                TournamentSlider.Lines[i].rewardSubImage.sprite = TournamentManager.Instance.SeasonRewards[i].GetDetailCarIcon();
                TournamentSlider.Lines[i].TextReward.text = TournamentManager.Instance.SeasonRewards[i].Value.ToString();
            }
            else if (TournamentManager.Instance.SeasonRewards[i].Type == GiftType.Chest)
            {
                TournamentSlider.Lines[i].rewardImage.gameObject.SetActive(true);
                if (TournamentSlider.Lines[i].rewardRawImage)
                {
                    TournamentSlider.Lines[i].rewardRawImage.gameObject.SetActive(false);
                }

                TournamentSlider.Lines[i].rewardImage.sprite = TournamentManager.Instance.SeasonRewards[i].GetHighQualityIcon();
                TournamentSlider.Lines[i].TextReward.text = string.Empty;
            }
            else
            {
                TournamentSlider.Lines[i].rewardImage.gameObject.SetActive(true);
                if (TournamentSlider.Lines[i].rewardRawImage)
                {
                    TournamentSlider.Lines[i].rewardRawImage.gameObject.SetActive(false);
                }

                TournamentSlider.Lines[i].rewardImage.sprite = TournamentManager.Instance.SeasonRewards[i].GetHighQualityIcon();
                TournamentSlider.Lines[i].TextReward.text = TournamentManager.Instance.SeasonRewards[i].Value.ToString();
            }
        }
        #endregion

        #region Text_Attention

        // Picks the first threshold above the player's counter and states the gap; with a counter
        // of 7 and thresholds 5, 10, 20 the text gets 3. If no threshold is higher the text keeps
        // its previous value, and a non-numeric entry makes int.Parse throw.
        foreach(string counter in TournamentManager.Instance.SeasonRewardsCounts)
        {
            if(ProfileData.Instance.PlayerData.QuestData.currentSeasonQuestCounter < int.Parse(counter))
            {
                AttentionText.text = string.Format(Localizator.Get("season_quest_goal"), int.Parse(counter) - ProfileData.Instance.PlayerData.QuestData.currentSeasonQuestCounter);
                break;
            }
        }
        #endregion

        #endregion

        #region Quests
        #region DailyUpdatePanel
        // The chain refresh button appears only when quest index 2 is current and its progress
        // equals the goal exactly; every other case hides it.
        if (TempPlayerDB.Instance.currentQuest == 2)
        {
            int needScore = TournamentQuestController.Instance.CurrentQuest.Condition.Value;
            
            if (ProfileData.Instance.PlayerData.QuestData.subQuest == needScore)
            {
                T_DailyStatus.ThisUpdateButton.gameObject.SetActive(true);

                T_DailyStatus.price.text = TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League[TournamentController.Instance.leagueIndex].PriceOfRefreshQuests.PriceCount.ToString();

                // Removing before adding keeps a single handler, since OnEnable runs again after
                // each purchase.
                T_DailyStatus.ThisUpdateButton.onClick.RemoveListener(OnClick_ChainUpdate);
                T_DailyStatus.ThisUpdateButton.onClick.AddListener(OnClick_ChainUpdate);
            }
            else
            {
                T_DailyStatus.ThisUpdateButton.gameObject.SetActive(false);
            }
        }
        else
        {
            T_DailyStatus.ThisUpdateButton.gameObject.SetActive(false);
        }

        #endregion

        #region QuestUpdatePoints
        for (int i = 0; i < T_QuestPanel.T_ParthnershipFrame.Length; i++)
        {
            T_QuestPanel.ConstructFrame(T_QuestPanel.T_ParthnershipFrame[i], i);

            // Same condition as ConstructFrame's skip branch, so the button is wired on the frame
            // that shows it.
            if (i == TempPlayerDB.Instance.currentQuest + 1 && TournamentQuestController.Instance.State == QuestState.QUEST_IN_DELAY)
            {
                Debug.Log("OnClick_QuestUpdateAdd");

                // Copying i into a local gives each lambda its own value; capturing the loop
                // variable would pass its final value to every handler.
                int index = i;
                // Drops the handler left by an earlier rebuild before the new one is added.
                T_QuestPanel.T_ParthnershipFrame[i].SkipButtonParts.SkipButton.onClick.RemoveAllListeners();
                T_QuestPanel.T_ParthnershipFrame[i].SkipButtonParts.SkipButton.onClick.AddListener(() => OnClick_QuestUpdate(index));
            }
        }

        #endregion

        #region Start_Corutime

        if (panelTimerRoutine == null)
        {
            panelTimerRoutine = StartCoroutine(TimerPanel());
        }

        Debug.Log(TournamentQuestController.Instance.State + " Init_State");
        // Only the delay state has a countdown to show on the next frame's skip timer.
        if (TournamentQuestController.Instance.State == QuestState.QUEST_IN_DELAY)
        {
            questTimerRoutine = StartCoroutine(ActiveQuestTimer(T_QuestPanel));
        }
        #endregion

        #endregion

    }

    /// <summary>
    /// Clearing the handle lets the next OnEnable start the daily timer again, because this
    /// component's coroutines stop when its GameObject is deactivated. Re-enabling UITournament
    /// runs its OnEnable and reinitializes that screen.
    /// </summary>
    void OnDisable()
    {
        UITournament.Instance.enabled = true;
        panelTimerRoutine = null;
    }

    /// <summary>
    /// index is the quest number of the frame whose skip button was pressed; its access price is
    /// read before the dialog opens, and the callback captures it.
    /// </summary>
    public void OnClick_QuestUpdate(int index)
    {
        Debug.Log("OnClick_QuestUpdate");
        var product = TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain[index].PriceOfAccess;

        PurchasePanel.Show(() => {
            var productPrice = product.PriceCount;
            // When SpendMoney returns false the quest stays unchanged and the not-enough-money
            // dialog is shown instead.
            if (ProfileData.Instance.PlayerData.SpendMoney(productPrice, product.MoneyType, MoneySource.Unknown)) {

                // The countdown stops before the quest advances, so it no longer writes to a frame
                // that is about to be redrawn.
                if (questTimerRoutine != null) StopCoroutine(questTimerRoutine);

                TournamentQuestController.Instance.UpdateQuest();

                UIUpdate();
            } else {
                NotEnoughMoneyUI.Show(product.MoneyType);
                PremPanel.Hide();
            }
        });
    }

    /// <summary>
    /// Turns off override sorting on the canvas holding PrevCar, then redraws the whole panel
    /// through OnEnable.
    /// </summary>
    public void UIUpdate()
    {
        UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = false;

        OnEnable();
    }

    public void OnClick_ChainUpdate()
    {
        var product = TournamentManager.Instance.DB.Seasons[TournamentController.Instance.CurrentSeason].League[TournamentController.Instance.leagueIndex].PriceOfRefreshQuests;

        PurchasePanel.Show(() => {
            // After a successful spend the chain is regenerated and the panel redrawn; otherwise
            // it takes the same not-enough-money path as a skip.
            if (ProfileData.Instance.PlayerData.SpendMoney(product.PriceCount, product.MoneyType, MoneySource.Unknown)) {
                TournamentQuestController.Instance.UpdateChainQuests();

                OnEnable();
            } else {
                NotEnoughMoneyUI.Show(product.MoneyType);
                PremPanel.Hide();
            }
        });
    }
    #endregion

    #region Tooltips
    /// <summary>
    /// Refreshes the daily reset label every second; the loop ends when the component is destroyed,
    /// because Unity's overloaded comparison then reports this as null, or when the coroutine is
    /// stopped.
    /// </summary>
    IEnumerator TimerPanel()
    {
        while(this != null)
        {
            T_DailyStatus.PanelTimer.text = string.Format(Localizator.Get("season_update_after"), TournamentQuestController.Instance.TimeToNextDay);

            yield return new WaitForSeconds(1f);
        }
    }

    IEnumerator ActiveQuestTimer(QuestPanel panel)
    {
        // The guard keeps currentQuest + 1 within the frames the countdown writes to; at
        // currentQuest 1 it writes frame 2.
        if(TempPlayerDB.Instance.currentQuest < 2)
        {
            // Waits before each write, so the label first changes one second after start, and
            // stops once NextQuestInspector reports true for the current state.
            while(TournamentQuestController.Instance.NextQuestInspector(TournamentQuestController.Instance.State) != true)
            {

                yield return new WaitForSeconds(1f);

                panel.T_ParthnershipFrame[TempPlayerDB.Instance.currentQuest + 1].SkipButtonParts.SkipTimer.text = TournamentQuestController.Instance.Timer(QuestState.QUEST_IN_DELAY);
                print("Coroutine: ActiveQuestTimer");
            }
        }
    }
    #endregion
}
