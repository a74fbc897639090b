/*
 * A countdown for one part upgrade, saved as UTC end ticks so it survives a restart. The activated
 * flag and the DateTime copy are not serialized, and the Json constructor rebuilds the date from
 * the ticks. update returns true once the time has passed or the timer was skipped. skip charges a
 * price scaled by the time left, and reduceTime moves the end 30 minutes earlier and saves.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class UpgradeTimer {
    public TypeDetail detailType;
    public long upgradeTimeTicks;
    public Price skipPrice;
    public int secondsBeforeUpdate;

    [JsonIgnore]
    public bool activated = false;
    [JsonIgnore]
    private DateTime upgradeDateTime;

    /// <summary>
    /// A new timer ends secondsBeforeUpdate seconds from now.
    /// </summary>
    public UpgradeTimer(TypeDetail detailType, int secondsBeforeUpdate, Price skipPrice) {
        this.secondsBeforeUpdate = secondsBeforeUpdate;
        this.detailType = detailType;
        this.upgradeTimeTicks = DateTime.UtcNow.AddSeconds(secondsBeforeUpdate).Ticks;
        this.skipPrice = skipPrice;
        this.upgradeDateTime = new DateTime(upgradeTimeTicks, DateTimeKind.Utc);
    }

    /// <summary>
    /// Used when loading: the end time comes from the saved ticks instead of the clock.
    /// </summary>
    [JsonConstructor]
    public UpgradeTimer (TypeDetail detailType, int secondsBeforeUpdate, long upgradeTimeTicks, Price skipPrice) {
        this.secondsBeforeUpdate = secondsBeforeUpdate;
        this.detailType = detailType;
        this.upgradeTimeTicks = upgradeTimeTicks;
        this.skipPrice = skipPrice;
        this.upgradeDateTime = new DateTime(upgradeTimeTicks, DateTimeKind.Utc);
    }

    /// <summary>
    /// Example: price 100, duration 3600 s, 900 s left gives timeK 0.25 and a price of 25. Once the
    /// time has passed, timeK goes to zero or below and the minimum of 1 applies.
    /// </summary>
    [JsonIgnore]
    public int skipPriceCountWithTimeK
    {
        get {
            DateTime now = DateTime.UtcNow;
            float secondsLeft = (float)((upgradeDateTime - now).TotalSeconds);
            float timeK = secondsLeft / secondsBeforeUpdate;
            return Mathf.Max(Mathf.CeilToInt(skipPrice.PriceCount * timeK), 1);
        }
    }

    public void reduceTime() {
        // Can push the end into the past, and the next update then completes the timer.
        upgradeDateTime = upgradeDateTime.AddMinutes(-30);
        this.upgradeTimeTicks = upgradeDateTime.Ticks;
        JsonManager.Serialize(true);
    }

    /// <summary>
    /// Refuses when the timer is already done or its time has passed. The price is read once, so
    /// the money check and the spend use the same amount.
    /// </summary>
    public bool skip () {
        if (activated || checkTime()) {
            return false;
        }
        int _skipPriceCountWithTimeK = skipPriceCountWithTimeK;
        if (Singleton<GameManager>.Instance.CheckMoney(_skipPriceCountWithTimeK, skipPrice.MoneyType, true ) && ProfileData.Instance.PlayerData.SpendMoney(_skipPriceCountWithTimeK, skipPrice.MoneyType, MoneySource.SkipUpgrade))
        {
            activated = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Once true, stays true through the activated flag.
    /// </summary>
    public bool update () {
        if (activated) {
            return true;
        }else {
            if (checkTime()) {
                activated = true;
                return true;
            }else {
                return false;
            }
        }
    }

    public bool checkTime () {
        int compare = DateTime.Compare(upgradeDateTime, DateTime.UtcNow);
        
        // True when the end time is now or past, or the timer was skipped.
        return compare <= 0 || activated ? true : false;
    }
}
