/*
 * Marks the bank lot that currently carries the first-purchase bonus. Lots are walked in order,
 * and the first one whose "bank_lot_taken_" PlayerPrefs key is missing gets the flag. The marking
 * is recomputed on Awake, on Trigger, and on resume from pause, where lot translations are also
 * refreshed.
 */
using UnityEngine.Purchasing;
using UnityEngine;

public class FirstPurchaseBonus : MonoBehaviour
{
    private static FirstPurchaseBonus Instance;
    [SerializeField] private InitializeInAppPrice[] lots;

    void Awake()
    {
        Instance = this;
        update();
    }

    void OnApplicationPause(bool pause)
    {
        if(!pause)
        {
            update();

            foreach(InitializeInAppPrice ip in lots)
            {
                if (ip != null)
                {
                    ip.updateTranslations();
                }
            }
        }
    }

    /// <summary>
    /// Example with lots A, B, C and only A taken: A is cleared, B is flagged, and the walk stops,
    /// leaving C's flag unchanged.
    /// </summary>
    void update()
    {
        if (lots != null)
        {
            foreach (InitializeInAppPrice ip in lots)
            {
                if (ip != null)
                {
                    if (!isTaken(ip.ProductID))
                    {
                        ip.FirstPurchaseBonus = true;
                        return;
                    }
                    else
                    {
                        ip.FirstPurchaseBonus = false;
                    }
                }
            }
        }
    }

    static bool isTaken(string lotId)
    {
        return PlayerPrefs.HasKey("bank_lot_taken_" + lotId);
    }

    public static void Trigger()
    {
        if (Instance != null)
        {
            Instance.update();
        }
    }

    /// <summary>
    /// Returns true only for the first untaken lot, matching the flag set by update: with only A
    /// taken, B gives true and C gives false.
    /// </summary>
    public static bool IsDoubleBonus(string lotId)
    {
        if(Instance != null)
        {
            foreach (InitializeInAppPrice ip in Instance.lots)
            {
                if (ip != null)
                {
                    if (!isTaken(ip.ProductID))
                    {
                        if(lotId == ip.ProductID)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
        }

        return false;
    }
}
