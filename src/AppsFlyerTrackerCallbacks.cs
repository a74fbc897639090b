using UnityEngine;

/// <summary>
/// The object AppsFlyer answers by name (AppsFlyer_Analytics.Start registers
/// "AppsFlyerTrackerCallbacks" for the receipt validation): a valid receipt grants the purchase
/// waiting at the head of AppsFlyer_Analytics' queue, a failure leaves it queued for a retry.
/// </summary>
public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
    private void Awake()
    {
        // AppsFlyer sends its messages to the object with this name, for the whole session.
        gameObject.name = "AppsFlyerTrackerCallbacks";
        DontDestroyOnLoad(this);
    }

    public void onInAppBillingSuccess(string message)
    {
        Debug.Log("AppsFlyerTrackerCallbacks: onInAppBillingSuccess " + message);
        AppsFlyer_Analytics.OnValidate(true);
    }

    public void onInAppBillingFailure(string error)
    {
        Debug.Log("AppsFlyerTrackerCallbacks: onInAppBillingFailure " + error);
        AppsFlyer_Analytics.OnValidate(false);
    }
}
