/*
 * Shows a button that grants a reward for watching a rewarded ad. The button is usable only when
 * more than the configured interval has passed since the last reward, and only while fewer than
 * five rewards fall on the current network-time day; both values are kept in PlayerPrefs. On
 * enable, check() sets the button state, and a coroutine refreshes the countdown each second and
 * re-enables the button when the wait ends. onClick shows the ad, and onWatch grants the reward,
 * saves the new time and index, and checks again. Rewards cycle through VideoRewards using a saved
 * index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AdvRewardButton : MonoBehaviour
{
    [SerializeField] private Text timer;
    [SerializeField] private Button btn;
    [SerializeField] private Text free;
    [SerializeField] private Image goldIcon;

    private Reward reward;

    bool isEnable = false;
    /// <summary>
    /// Holds the last countdown value written to the timer, so the text is only rebuilt when the
    /// number of seconds changes.
    /// </summary>
    long timeToTheNextReward = 0;

    /// <summary>
    /// True from onClick until onWatch, so updateTimeUI does not re-enable the button while the ad
    /// is playing.
    /// </summary>
    bool clicked = false;

    bool buttonEnabled
    {
        get
        {
            return btn.interactable;
        }
    }

    /// <summary>
    /// Stored as a string because PlayerPrefs has no long setter. The default of 0 makes the first
    /// interval test compare against the whole current timestamp.
    /// </summary>
    long lastRewardTime
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString("lastFreeRewardTime", "0"));
        }
        set
        {
            PlayerPrefs.SetString("lastFreeRewardTime", value.ToString());
        }
    }

    [Serializable]
    struct AdvRewardStats
    {
        public List<long> all;
    }

    /// <summary>
    /// Each read parses a new copy of the stored JSON, so a change only sticks once the struct is
    /// assigned back, as onWatch does.
    /// </summary>
    AdvRewardStats rewardsStats
    {
        get
        {
            return JsonUtility.FromJson<AdvRewardStats>(PlayerPrefs.GetString("allRewards", "{}"));
        }
        set
        {
            Debug.Log(JsonUtility.ToJson(value));
            PlayerPrefs.SetString("allRewards", JsonUtility.ToJson(value));
        }
    }

    /// <summary>
    /// Counts stored timestamps whose year, month and day match the current network time. For
    /// example, a reward at 23:59 is not counted once the time is 00:01 on the next day.
    /// </summary>
    int rewardsToday
    {
        get
        {
            var rewardsStats = this.rewardsStats;
            var rewardsToday = 0;
            foreach (var rewardTime in rewardsStats.all)
            {
                var rewardDateTime = NetworkTime.FromTimestamp(rewardTime);
                var nowTime = NetworkTime.NowCached;
                var nowDateTime = NetworkTime.FromTimestamp(nowTime);
                if (rewardDateTime.Year == nowDateTime.Year
                    && rewardDateTime.Month == nowDateTime.Month
                    && rewardDateTime.Day == nowDateTime.Day)
                {
                    rewardsToday += 1;
                }
            }

            return rewardsToday;
        }
    }

    /// <summary>
    /// onWatch can push this past the list length; updateReward resets it to 0 before using it.
    /// </summary>
    int lastRewardIndex
    {
        get
        {
            return PlayerPrefs.GetInt("lastRewardIndex", 0);
        }
        set
        {
            PlayerPrefs.SetInt("lastRewardIndex", value);
        }
    }

    void Start()
    {
        Localizator.onLanguageUpdated += updateTranslations;
    }

    /// <summary>
    /// Reading this calls check() first, so a read can change the button and even deactivate the
    /// object.
    /// </summary>
    public bool IsEnable
    {
        get
        {
            check();
            return isEnable;
        }

        set
        {
            isEnable = value;
        }
    }

    /// <summary>
    /// The interval test is strict. With an interval of 3600, a last reward at 1000 and a current
    /// time of 4600, the difference is 3600, which is not greater, so the button stays disabled.
    /// Without initialized network time, the whole object is hidden.
    /// </summary>
    void check()
    {
        Debug.Log("AdvRewardButton check");
        if (NetworkTime.Initialized)
        {
            Debug.Log("AdvRewardButton check 1");
            if (NetworkTime.NowCached - lastRewardTime > GameData.Instance.GameDataBase.AdvRewardInterval && rewardsToday < 5)
            {
                Debug.Log("AdvRewardButton check 2 1");
                updateReward();
                enableButton();
            }
            else
            {
                Debug.Log("AdvRewardButton check 2 2");

                disableButton();
            }
        }
        else
        {
            Debug.Log("AdvRewardButton check 1 1");

            gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        Localizator.onLanguageUpdated -= updateTranslations;
    }

    /// <summary>
    /// Wraps the saved index. With three rewards and an index of 3, it becomes 0 and the first
    /// reward is picked.
    /// </summary>
    void updateReward()
    {
        if (lastRewardIndex >= GameData.Instance.GameDataBase.VideoRewards.Count)
        {
            lastRewardIndex = 0;
        }

        reward = GameData.Instance.GameDataBase.VideoRewards[lastRewardIndex];

        updateTranslations();
    }

    /// <summary>
    /// Deactivating the GameObject also stops the updateTime coroutine that was started on it.
    /// </summary>
    void disableButton()
    {
        btn.interactable = false;

        goldIcon.color = new Color(1, 1, 1, 0.6f);

        IsEnable = false;

        gameObject.SetActive(false);

        var color = free.color;
        color.a = 0.6f;
        free.color = color;
        Debug.Log("disable");
        Debug.Log(System.Environment.StackTrace);
    }

    void enableButton()
    {
        btn.interactable = true;

        goldIcon.color = new Color(1, 1, 1, 1f);

        IsEnable = true;

        var color = free.color;
        color.a = 1f;
        free.color = color;
        Debug.Log("enable");
        Debug.Log(System.Environment.StackTrace);


    }

    /// <summary>
    /// Interactable is cleared at once so the ad cannot be requested twice.
    /// </summary>
    public void onClick()
    {
        Debug.Log("on click");
        clicked = true;

        btn.interactable = false;

        // Show ad
        AdvController.ShowRewardedAd(onWatch);
    }

    /// <summary>
    /// The index and time are updated before the timestamp is added, so the stored entry matches
    /// lastRewardTime. The reward field still holds the reward just granted when it is shown in
    /// RewardPanel.
    /// </summary>
    void onWatch()
    {
        Debug.Log("on watch");
        Debug.Log(System.Environment.StackTrace);
        clicked = false;
        reward.TakeReward(MoneySource.AdvBonusGarage);

        lastRewardIndex++;
        lastRewardTime = NetworkTime.NowCached;

        var rewardsStats = this.rewardsStats;
        rewardsStats.all.Add(lastRewardTime);
        this.rewardsStats = rewardsStats;

        disableButton();

        check();

        updateTimeUI();

        RewardPanel.Show(reward, 1);
        OffersButtonsController.UpdateQueue();
    }

    void updateTranslations()
    {
        if (reward != null)
        {
        }
    }

    /// <summary>
    /// Runs until Unity stops it, for example when the object is deactivated.
    /// </summary>
    IEnumerator updateTime()
    {
        Debug.Log("updateTime");
        Debug.Log(System.Environment.StackTrace);
        while (true)
        {
            updateTimeUI();

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Works only while the button is not interactable. Normally the wait is lastRewardTime plus
    /// the interval minus now. Once five rewards have been taken today, it is the time left until
    /// the next network-time midnight. Seconds are split into hours, minutes and seconds: 3725
    /// gives 1, 2 and 5.
    /// </summary>
    void updateTimeUI()
    {
        if (!buttonEnabled)
        {
            var timeToTheNextReward = lastRewardTime + GameData.Instance.GameDataBase.AdvRewardInterval - NetworkTime.NowCached;
            if (rewardsToday == 5)
            {
                var now = NetworkTime.FromTimestamp(NetworkTime.NowCached);
                var nextDay = NetworkTime.FromTimestamp(NetworkTime.NowCached).Date.AddDays(1);
                timeToTheNextReward = (long)nextDay.Subtract(now).TotalSeconds;
            }

            if (timeToTheNextReward > 0)
            {
                if (this.timeToTheNextReward != timeToTheNextReward)
                {
                    timer.text = string.Format(Localizator.Get("adv_reward_time"), timeToTheNextReward / (60 * 60), (timeToTheNextReward / 60) % 60, timeToTheNextReward % 60);
                    this.timeToTheNextReward = timeToTheNextReward;
                }
            }
            else if (!clicked)
            {
                // The wait is over and no ad is playing, so a reward is picked and the button is
                // turned back on.
                updateReward();
                enableButton();
            }
        }
    }

    /// <summary>
    /// check() may deactivate the object, and in that case no coroutine is started.
    /// </summary>
    void OnEnable()
    {
        Debug.Log("OnEnable");
        check();
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(updateTime());
        }
    }
}
