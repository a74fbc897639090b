using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Rewarded video ads over Unity Ads. The reward callback runs only after a view that finished;
/// a skipped or failed view, or no ad ready, gives nothing. Rewarded ads are the player's own
/// choice, so the no-ads purchase does not hide them.
/// </summary>
public static class AdvController
{
    private const string RewardedPlacement = "rewardedVideo";

    public static bool IsReady
    {
        get { return Advertisement.IsReady(RewardedPlacement); }
    }

    public static void ShowRewardedAd(Action onRewarded)
    {
        if (!IsReady)
        {
            Debug.Log("AdvController: rewarded ad is not ready");
            return;
        }

        ShowOptions options = new ShowOptions();
        options.resultCallback = result =>
        {
            Debug.Log("AdvController: rewarded ad " + result);
            if (result == ShowResult.Finished && onRewarded != null)
                onRewarded();
        };
        Advertisement.Show(RewardedPlacement, options);
    }
}
