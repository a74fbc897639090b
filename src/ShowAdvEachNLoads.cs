using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows an interstitial ad on every N-th load of its scene, unless the player bought no-ads.
/// IsADV is true while that ad is on screen.
/// </summary>
public class ShowAdvEachNLoads : MonoBehaviour
{
    private const string InterstitialPlacement = "video";

    [SerializeField] private int N = 3;

    private static bool isShowing;

    public static bool IsADV()
    {
        return isShowing;
    }

    private void Start()
    {
        if (ProfileData.Instance.GetIsNoADS())
            return;

        int loads = PlayerPrefs.GetInt("AdvLoadsCounter", 0) + 1;
        PlayerPrefs.SetInt("AdvLoadsCounter", loads);

        if (loads % N == 0 && Advertisement.IsReady(InterstitialPlacement))
        {
            isShowing = true;
            ShowOptions options = new ShowOptions();
            options.resultCallback = result => isShowing = false;
            Advertisement.Show(InterstitialPlacement, options);
        }
    }
}
