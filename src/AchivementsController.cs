using UnityEngine;

/// <summary>
/// Reports the game's achievements to the signed-in platform through Social; nothing is reported
/// while no one is signed in.
/// </summary>
public static class AchivementsController
{
    private const string TrackPurchase = "track_purchase";
    private const string CarPurchase = "car_purchase";
    private const string CarUpgrade = "car_upgrade_";
    private const string ColorPurchase = "color_purchase";
    private const string Campain = "campain_complete";

    public static void TriggerTrackPurchase()
    {
        report(TrackPurchase);
    }

    public static void TriggerCarPurchase()
    {
        report(CarPurchase);
    }

    /// <summary>
    /// One achievement per upgrade level reached.
    /// </summary>
    public static void TriggerCarUpgrade(int level)
    {
        report(CarUpgrade + level);
    }

    public static void TriggerColorPurchase(int carId)
    {
        report(ColorPurchase);
    }

    public static void TriggerCampain()
    {
        report(Campain);
    }

    private static void report(string id)
    {
        if (!Social.localUser.authenticated)
            return;

        Social.ReportProgress(id, 100.0, success => Debug.Log("AchivementsController: " + id + " " + success));
    }
}
