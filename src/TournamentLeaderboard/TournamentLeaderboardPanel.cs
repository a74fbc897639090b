/*
 * Builds the tournament screens: a garage button with a live season timer, and a leaderboard panel
 * made of collapsible league sections. When the panel opens it requests the leaderboards and the
 * player's tournament data at the same time. The leaderboard callback fills every LeagueTitle with
 * rows, a starting place and rewards chosen by its leagueId. The tournament-data callback waits
 * for that data, fills the player's own league, points and rewards, reveals the list and then
 * scrolls to the player's row. The row is passed between the two steps through the static
 * LeaderboardTableRow.MineRow. Section heights are kept consistent by calling
 * CustomLayoutImproved.Recalculate after rows or dropdowns change.
 */
using Newtonsoft.Json;
using System.Collections;
using TournamentLeaderboard;
using UnityEngine;
using UnityEngine.UI;
using System;



public class TournamentGarageButton : MonoBehaviour
{

    [SerializeField] Text Week;
    [SerializeField] Text Timer;
    /// <summary>
    /// Handle of the timer coroutine, kept so OnDisable can stop that exact coroutine.
    /// </summary>
    Coroutine routine;

    void OnEnable()
    {
        routine = StartCoroutine(UpdateTime());
        // The server season is counted from zero, so currentSeason 0 is shown as season 1.
        Week.text = string.Format(Localizator.Get("season_number"), (TournamentManager.Instance.DataOnServer.currentSeason + 1));
    }

    private void OnDisable()
    {
        StopCoroutine(routine);
    }

    IEnumerator UpdateTime()
    {
        // A single WaitForSeconds is reused for every tick of the loop.
        WaitForSeconds wait = new WaitForSeconds(1);
        while(true)
        {
            // Refreshed once a second for as long as the button stays enabled.
            Timer.text = TournamentManager.GetEndSeasonTime();
            yield return wait;
        }
    }

    IEnumerator TournamentOpener()
    {
        LoadingOverlay.BlackShow(false);
        // Lets one frame pass between the overlay call and the panel switch.
        yield return null;
        UIPanelController.Instance.Changes.onClick.Invoke();
        MapSelectionUI.Instance.FastTournament.IsFast = true;
    }

    public void OnClick_OpenTournament()
    {
        StartCoroutine(TournamentOpener());
    }
}


namespace TournamentLeaderboard
{

    /// <summary>
    /// One league section of the leaderboard: its title, a fixed set of table rows, and an optional
    /// rewards dropdown whose open state is shown by a flipped triangle.
    /// </summary>
    public class LeagueTitle : MonoBehaviour
    {
        [SerializeField]
        private Text leagueTitle;

        [SerializeField]
        private RewardsContainer rewardsContainer;

        [SerializeField]
        private LeaderboardTableRow[] rows;


        /// <summary>
        /// Selects this section's data in onLoadLeaderboard and its "league_" localization key.
        /// </summary>
        [SerializeField]
        public int leagueId;

        [SerializeField]
        private RectTransform triangle;

        /// <summary>
        /// GetComponentInParent starts at the parent itself, so this is the nearest layout above
        /// this section; recalculating it moves the sections that follow.
        /// </summary>
        private CustomLayoutImproved parentLayout;
        /// <summary>
        /// Layout on the object that holds the rows; it restacks them after rows are hidden or
        /// shown.
        /// </summary>
        private CustomLayoutImproved bodyLayout;

        private void Awake()
        {
            parentLayout = transform.parent.GetComponentInParent<CustomLayoutImproved>();
            // rows needs at least one entry, because its first row's parent is taken as the rows'
            // container.
            bodyLayout = rows[0].transform.parent.GetComponent<CustomLayoutImproved>();

            if (rewardsContainer != null)
            {
                rewardsContainer.gameObject.SetActive(false);
                // Right after deactivation the dropdown is inactive, so the triangle always starts
                // flipped (y = -1).
                triangle.localScale = new Vector3(1, rewardsContainer.gameObject.activeInHierarchy ? 1 : -1, 1);
            }
        }

        /// <summary>
        /// Toggles the dropdown, sets the triangle to match, and relayouts the parent so the
        /// sections below move with the new height.
        /// </summary>
        public void onClick()
        {
            rewardsContainer.gameObject.SetActive(!rewardsContainer.gameObject.activeInHierarchy);
            triangle.localScale = new Vector3(1, rewardsContainer.gameObject.activeInHierarchy ? 1 : -1, 1);

            if (parentLayout != null)
            {
                parentLayout.Recalculate();
            }
        }


        /// <summary>
        /// Fills the rows from dataRows in reverse. Row i shows entry Length-1-i, numbered
        /// i+1+startPlace. With 3 entries, 5 rows and startPlace 10, rows 0–2 show entries 2, 1, 0
        /// as places 11, 12, 13, and rows 3–4 are hidden because their index is negative. If there
        /// are more entries than rows, the lowest-indexed entries are not shown. A null dataRows
        /// hides every row.
        /// </summary>
        public void Initialize(T_LeaderboardScoreData[] dataRows, int startPlace, Reward[] rewards)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                int index = dataRows != null ? (dataRows.Length - i - 1) : 0;

                if (dataRows != null && index < dataRows.Length && index >= 0)
                {
                    rows[i].SetActive(true);
                    // The row whose playerId matches FirebaseController.PlayerID is stored in the
                    // static MineRow, which updateScroll reads later.
                    bool mine = dataRows[index].playerId == FirebaseController.PlayerID ? true : false;
                    rows[i].Initialize(dataRows[index], i + 1 + startPlace, mine, false);
                    if (mine) LeaderboardTableRow.MineRow = rows[i].transform as RectTransform;
                }
                else
                {
                    rows[i].SetActive(false);
                }
            }

            leagueTitle.text = Localizator.Get("league_" + leagueId);
            // The rewards dropdown is optional, as in Awake.
            if (rewardsContainer != null)
                rewardsContainer.Initialize(rewards);

            // Recalculate also walks up to ancestor layouts, so the whole list resizes once rows
            // change.
            if (bodyLayout != null)
            {
                bodyLayout.Recalculate();
            }
        }
    }

    /// <summary>
    /// Holds a league's rewards and writes them into its views only when the dropdown is enabled.
    /// Slot 0 is gold, slot 1 silver and slot 2 detail rewards. Each slot is shown or hidden
    /// through its icon's parent object.
    /// </summary>
    public class RewardsContainer : MonoBehaviour
    {
        [SerializeField]
        private RewardView[] rewardViews;

        Reward[] rewards;

        /// <summary>
        /// Only stores the array; an already open container shows the new rewards the next time it
        /// is enabled.
        /// </summary>
        public void Initialize(Reward[] rewards)
        {
            this.rewards = rewards;
        }

        public void OnEnable()
        {
            // With no rewards stored, the views keep whatever state they already had.
            if (rewards != null)
            {
                foreach (RewardView r in rewardViews)
                {
                    r.icon.transform.parent.gameObject.SetActive(false);
                }

                // Rewards of any other type get no slot, and a later reward of the same kind
                // overwrites an earlier one's text.
                foreach (Reward r in rewards)
                {

                    if (r.Type == GiftType.Money && r.SubIndex == (int)MoneyType.Silver)
                    {
                        rewardViews[1].textField.text = r.Value.ToString();
                        rewardViews[1].icon.transform.parent.gameObject.SetActive(true);
                    }
                    else if(r.Type == GiftType.Money && r.SubIndex == (int)MoneyType.Gold)
                    {
                        rewardViews[0].textField.text = r.Value.ToString();
                        rewardViews[0].icon.transform.parent.gameObject.SetActive(true);
                    }
                    else if(r.Type == GiftType.Detail)
                    {
                        rewardViews[2].textField.text = r.Value.ToString();
                        rewardViews[2].icon.sprite = r.GetDetailCarIcon();
                        rewardViews[2].icon.transform.parent.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Serializable so that arrays of text and icon pairs can be assigned in the inspector.
    /// </summary>
    [Serializable]
    public class RewardView
    {
        public Text textField;
        public Image icon;
    }


    /// <summary>
    /// Leaderboard screen controller. It coordinates the two asynchronous loads, the per-league
    /// sections, the player's own info block and the automatic scroll.
    /// </summary>
    public class TournamentLeaderboardPanel : MonoBehaviour
    {
        [SerializeField]
        private LeagueTitle[] leaguesViews;

        [SerializeField]
        private GameObject leaderboardContainer;

        [SerializeField]
        private Sprite activeStrip;

        /// <summary>
        /// Static copy of the serialized sprite, refreshed on each enable so it can be read without
        /// a reference to this panel.
        /// </summary>
        public static Sprite ActiveStrip;


        [SerializeField]
        private Text seasonTitleField;

        [SerializeField]
        private Text seasonTimerField;

        [SerializeField]
        private Text leagueField;

        [SerializeField]
        private Image leagueCupImage;

        [SerializeField]
        private Text myLeaguePoints;

        [SerializeField]
        private RewardView[] myRewardsViews;

        /// <summary>
        /// Null until onLoadLeaderboard runs; initializeMyInfoPanel waits on it.
        /// </summary>
        private TournamentLeaderboards data;

        private void OnEnable()
        {
            ActiveStrip = activeStrip;
            Debug.Log("Start leaderboard loading");
            // The list stays hidden behind the loading overlay until initializeMyInfoPanel
            // finishes.
            leaderboardContainer.SetActive(false);
            LoadingOverlay.Show();
            FirebaseController.GetTournamentLeaderboards(onLoadLeaderboard);
            FirebaseController.GetTournamentData(onLoadTournamentData);
            if (UIPanelController.Instance != null)
            {
                UIPanelController.Instance.TopPanel.gameObject.SetActive(false);
                // While the panel is open, the top panel is hidden and the PrevCar canvas stops
                // overriding sorting; OnDisable restores both.
                UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = false;
            }
        }

        private void OnDisable()
        {
            if(UIPanelController.Instance != null)
            {
                UIPanelController.Instance.TopPanel.gameObject.SetActive(true);
                UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = true;
            }
        }

        public void onClick_back()
        {
            gameObject.SetActive(false);
        }

        private void onLoadTournamentData(TournamentCompleteGameResponse res)
        {
            // A failed tournament-data load hides the overlay and closes the screen.
            if (res == null)
            {
                LoadingOverlay.Hide();
                onClick_back();
                return;
            }

            StartCoroutine(initializeMyInfoPanel(res));
        }

        System.Collections.IEnumerator initializeMyInfoPanel(TournamentCompleteGameResponse res)
        {
            // Waits for the leaderboard callback, since the two requests may finish in either
            // order. If that load fails the screen closes and the coroutine stops with it; the
            // overlay is then hidden by onLoadLeaderboard.
            while (data == null)
            {
                yield return null;
            }

            // Both texts come from the tournament-data response rather than the leaderboard.
            leagueField.text = Localizator.Get("league_" + res.league);
            myLeaguePoints.text = res.score.ToString();

            // Rewards for the player's own league, taken from the loaded leaderboard data.
            Reward[] rewards = data.GetLeagueRewards(res.league);

            // Uses the same slot mapping as RewardsContainer: 0 gold, 1 silver, 2 detail.
            if (rewards != null)
            {
                foreach (RewardView r in myRewardsViews)
                {
                    r.icon.transform.parent.gameObject.SetActive(false);
                }

                foreach (Reward r in rewards)
                {

                    if (r.Type == GiftType.Money && r.SubIndex == (int)MoneyType.Silver)
                    {
                        myRewardsViews[1].textField.text = r.Value.ToString();
                        myRewardsViews[1].icon.transform.parent.gameObject.SetActive(true);
                    }
                    else if (r.Type == GiftType.Money && r.SubIndex == (int)MoneyType.Gold)
                    {
                        myRewardsViews[0].textField.text = r.Value.ToString();
                        myRewardsViews[0].icon.transform.parent.gameObject.SetActive(true);
                    }
                    else if (r.Type == GiftType.Detail)
                    {
                        myRewardsViews[2].textField.text = r.Value.ToString();
                        myRewardsViews[2].icon.sprite = r.GetDetailCarIcon();
                        myRewardsViews[2].icon.transform.parent.gameObject.SetActive(true);
                    }
                }
            }

            // Cup, timer and season title are set only when both controllers exist; otherwise
            // those fields keep their previous content.
            if (TournamentController.Instance != null && TournamentManager.Instance != null)
            {
                leagueCupImage.sprite = TournamentController.Instance.AddCup(res.league);
                seasonTimerField.text = TournamentController.GetEndSeasonTime();
                // The two localized strings are joined with ":" before formatting, so a {0} in
                // either one receives the one-based season number.
                seasonTitleField.text = string.Format(Localizator.Get("season_number") + ":" + Localizator.Get("season_name"), res.currentSeason + 1);
            }

            // Revealing the list and hiding the overlay wait until both loads have finished.
            leaderboardContainer.SetActive(true);
            LoadingOverlay.Hide();
            StartCoroutine(updateScroll());
        }

        private void onLoadLeaderboard(TournamentLeaderboards data)
        {
            this.data = data;
            if (data == null)
            {
                Debug.LogError("Leaderboard data is null");
                LoadingOverlay.Hide();
                onClick_back();
                return;
            }

            Debug.Log("Start leaderboard initialization");
            

           
            T_LeaderboardScoreData[] dataRows = null;
            int startPlace = 0;
            Reward[] rewards = null;

            // Cleared before filling, so if the player is in no league, updateScroll finds null
            // and does not scroll.
            LeaderboardTableRow.MineRow = null;

            foreach (LeagueTitle v in leaguesViews)
            {
                // Reset for each section because case 13 does not set it, which numbers the top1
                // row as place 1.
                startPlace = 0;
                switch (v.leagueId)
                {
                    case 1:
                        dataRows = data.league1;
                        // League N takes its offset from counters.l(N+1); for example, counters.l2
                        // = 120 numbers league 1's first row as 121.
                        startPlace = data.counters.l2;
                        rewards = data.rewards.league1;
                        break;
                    case 2:
                        dataRows = data.league2;
                        startPlace = data.counters.l3;
                        rewards = data.rewards.league2;
                        break;
                    case 3:
                        dataRows = data.league3;
                        startPlace = data.counters.l4;
                        rewards = data.rewards.league3;
                        break;
                    case 4:
                        dataRows = data.league4;
                        startPlace = data.counters.l5;
                        rewards = data.rewards.league4;
                        break;
                    case 5:
                        dataRows = data.league5;
                        startPlace = data.counters.l6;
                        rewards = data.rewards.league5;
                        break;
                    case 6:
                        dataRows = data.league6;
                        startPlace = data.counters.l7;
                        rewards = data.rewards.league6;
                        break;
                    case 7:
                        dataRows = data.league7;
                        startPlace = data.counters.l8;
                        rewards = data.rewards.league7;
                        break;
                    case 8:
                        dataRows = data.league8;
                        startPlace = data.counters.l9;
                        rewards = data.rewards.league8;
                        break;
                    case 9:
                        dataRows = data.league9;
                        startPlace = data.counters.l10;
                        rewards = data.rewards.league9;
                        break;
                    case 10:
                        dataRows = data.league10_bottom;
                        // The fixed offsets number the first rows as 50 for league10_bottom, 11
                        // for top50 and 2 for top10.
                        startPlace = 49;
                        rewards = data.rewards.league10;
                        break;
                    case 11:
                        dataRows = data.top50;
                        startPlace = 10;
                        rewards = data.rewards.top50;
                        break;
                    case 12:
                        dataRows = data.top10;
                        startPlace = 1;
                        rewards = data.rewards.top10;
                        break;
                    case 13:
                        dataRows = data.top1;
                        rewards = data.rewards.top1;
                        break;
                    default:
                        break;
                }
                v.Initialize(dataRows, startPlace, rewards);
            }
        }

        /// <summary>
        /// After half a second, scrolls so the player's row sits near the middle of the viewport.
        /// The row's distance from the top is the row offset plus the container offset, minus half
        /// the viewport height. Dividing that by the scrollable range and inverting it gives the
        /// normalized position, where 1 is the top. For example, a row at -800, a container at
        /// -200, a 600 viewport and 3000 of content give 700 / 2400, so the position is about 0.71.
        /// </summary>
        IEnumerator updateScroll()
        {
            yield return new WaitForSeconds(0.5f);
            if (LeaderboardTableRow.MineRow != null)
            {
                RectTransform mineRow = LeaderboardTableRow.MineRow;
                float rowY = mineRow.anchoredPosition.y;
                RectTransform container = mineRow.transform.parent as RectTransform;
                float containerY = container.anchoredPosition.y;

                ScrollRect scrollRect = mineRow.GetComponentInParent<ScrollRect>();
                float height = (scrollRect.transform as RectTransform).rect.height;
                // The scrollable range is the content height, taken from the row container's
                // parent, minus the visible height.
                float totalHeight = (mineRow.transform.parent.parent as RectTransform).sizeDelta.y - height;
                float targetOffset = Mathf.Abs(rowY) + Mathf.Abs(containerY) - height / 2;
                float yPos = Mathf.Clamp01(1 - (targetOffset / totalHeight));

                // Values within 5% of either end snap to that end.
                if (yPos > .95f)
                    yPos = 1;
                if (yPos < 0.05f)
                    yPos = 0;

                StartCoroutine(scrollTo(scrollRect, yPos));
            }
        }

        /// <summary>
        /// Moves the scroll position from its current value to pos over 16 frames, using steps 0/15
        /// through 15/15, so it ends exactly at pos.
        /// </summary>
        IEnumerator scrollTo(ScrollRect scroll, float pos)
        {
            float startV = scroll.verticalNormalizedPosition;
            int steps = 15;
            for (int i = 0; i <= steps; i++)
            {
                float lerpVal = ((float)i / (float)steps);
                scroll.verticalNormalizedPosition = Mathf.Lerp(startV, pos, lerpVal);
                yield return null;
            }
        }
    }


}
