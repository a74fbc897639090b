/*
 * Holds one car's saved state: chosen paint, tuning and sticker indexes, upgrade levels for motor,
 * wheels and turbo, a CarConfig with running stats, per-color and per-disk purchase flags, and
 * pending upgrade timers keyed by part type. The constructor looks the car up in the game database
 * and fills in defaults, and after deserialization each stored timer is registered again with
 * UpgrateTimersManager. AddUpgrade starts a timer for the next level of a part. When
 * UpdateUpgradeTimers finds a finished timer, it adds that level's stats to Config, raises the
 * level, marks Stars stale, drops the timer and saves. Stars adds the base K to the K of every
 * reached level and caches the sum.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Rent fields and the rent rules come from RentData.
/// </summary>
[Serializable]
public class CarData : RentData {	
	/// <summary>
	/// Every database lookup in this class (Stars, GetDeatilByType) goes through this id.
	/// </summary>
	public int carId;



    /// <summary>
    /// Set from the car's NameId in the constructor.
    /// </summary>
    public string Id;

    public int ToneColorIndex;
    public int ColorBodyIndex;
    /// <summary>
    /// The constructor sizes TuningIndex to 3, DiskAndColorIndex to 2 and StickerIndex to 3.
    /// </summary>
    public int[] TuningIndex;
    public int[] DiskAndColorIndex;
    public int[] StickerIndex;
    /// <summary>
    /// These three levels are also the indexes of the next entry in the car's Motor, Wheels and
    /// Turbo lists.
    /// </summary>
    public int IndexLevelMotor;
    public int IndexLevelWheels;
    public int IndexLevelTurbo;

    /// <summary>
    /// Holds at most one timer per part type, because AddUpgrade ignores a type that is already
    /// present; it stays null until the first AddUpgrade, and every reader treats null as no timer.
    /// </summary>
    public Dictionary<TypeDetail, UpgradeTimer> UpgradeTimers;

    public CarConfig Config;
    public float Mass;

    
    [JsonIgnore]
    public bool _StarsDirty = false;
    [JsonIgnore]
    private float _Stars;

    /// <summary>
    /// One flag per entry in the car's Colors and Disks arrays.
    /// </summary>
    public bool[] IsColorPurchased;
    public bool[] IsDiskPurchased;

    /// <summary>
    /// Only the car id is set here.
    /// </summary>
    public void MigrateFromIndexes(int id)
    {
        this.carId = id;
    }

    /// <summary>
    /// If the database has no car with this id, every field stays at its default, including a null
    /// Config.
    /// </summary>
    public CarData(int carId, RentType rentType, int value = 0) : base(rentType, value)
    {
        Automobile car = GameData.Instance.GameDataBase.GetCarById(carId);
        if (car != null)
        {
            this.carId = carId;
            Id = car.NameId;

            DiskAndColorIndex = new int[2];
            StickerIndex = new int[3];
            ToneColorIndex = 0;
            TuningIndex = new int[3];

            IndexLevelMotor = 0;
            IndexLevelWheels = 0;
            IndexLevelTurbo = 0;

            // Starts from the base stats; each finished upgrade then adds its deltas in
            // UpdateUpgradeTimers.
            Config = new CarConfig(car.ms, car.a, car.c, car.K);
            Mass = car.mass;
            IsColorPurchased = new bool[car.Colors.Length];
            // The first color and first disk start as owned; an empty Colors or Disks array makes
            // this index throw.
            IsColorPurchased[0] = true;
            IsDiskPurchased = new bool[car.Disks.Length];
            IsDiskPurchased[0] = true;

            RentData baseRent = new RentData(rentType, 0);

            if (UpgradeTimers != null)
            {
                foreach (KeyValuePair<TypeDetail, UpgradeTimer> pair in this.UpgradeTimers)
                {
                    UpgrateTimersManager.AddTimer(pair.Value);
                }
            }
        }
    }

    /// <summary>
    /// Example: base K 1.5 with motor level 2, whose Motor[0].K is 0.25 and Motor[1].K is 0.3,
    /// gives 2.05. The getter also writes the value into Config.K on every read, and a level above
    /// its list length throws.
    /// </summary>
    [JsonIgnore]
    public float Stars
    {
        get
        {

            // A real total of 0 is indistinguishable from the not-computed marker, so it is
            // recomputed on every read.
            if (_Stars == 0 || _StarsDirty == true)
            {
                Automobile car = GameData.Instance.GameDataBase.GetCarById(carId);
                
                _Stars = car.K;

                for ( int i= 0; i < IndexLevelMotor; i++)
                {
                    _Stars += car.Motor[i].K;
                }
                for ( int i = 0; i < IndexLevelWheels; i++)
                {
                    _Stars += car.Wheels[i].K;
                }
                for ( int i = 0; i < IndexLevelTurbo; i++)
                {
                    _Stars += car.Turbo[i].K;
                }

                _Stars = (float)System.Math.Round(_Stars, 2);
            }
            Config.K = _Stars;
            return _Stars;
        }
    }

    /// <summary>
    /// Levels only go up: with motor at 3, ForceUpgrade(Motor, 1) leaves it at 3. Config stats are
    /// not changed here; only Stars is marked for recomputation.
    /// </summary>
    public void ForceUpgrade(TypeDetail type, int detailUpgrade)
    {
        switch(type)
        {
            case TypeDetail.Motor:
                this.IndexLevelMotor = UnityEngine.Mathf.Max(detailUpgrade, IndexLevelMotor);
                break;
            case TypeDetail.Turbo:
                this.IndexLevelTurbo = UnityEngine.Mathf.Max(detailUpgrade, IndexLevelTurbo);
                break;
            case TypeDetail.Wheels:
                this.IndexLevelWheels = UnityEngine.Mathf.Max(detailUpgrade, IndexLevelWheels);
                break;
        }
        _StarsDirty = true;
    }

    /// <summary>
    /// Returns the config of the next level, since the current level is used as the list index:
    /// motor at level 2 with three entries gives Motor[2], and at level 3 the method returns null.
    /// Any other part type also gives null.
    /// </summary>
    public CarConfig GetDeatilByType(TypeDetail type)
    {
        Automobile car = GameData.Instance.GameDataBase.GetCarById(carId);
        switch (type)
        {
            case TypeDetail.Motor:
                if (car.Motor.Count > IndexLevelMotor)
                {
                    return car.Motor[IndexLevelMotor];
                }
                break;
            case TypeDetail.Turbo:
                if (car.Turbo.Count > IndexLevelTurbo)
                {
                    return car.Turbo[IndexLevelTurbo];
                }
                break;
            case TypeDetail.Wheels:
                if (car.Wheels.Count > IndexLevelWheels)
                {
                    return car.Wheels[IndexLevelWheels];
                }
                break;
        }
        return null;
    }

    /// <summary>
    /// Any part type other than the three listed gives 0.
    /// </summary>
    public int GetDetailLevel(TypeDetail type)
    {
        switch (type)
        {
            case TypeDetail.Motor:
                return IndexLevelMotor;
            case TypeDetail.Turbo:
                return IndexLevelTurbo;
            case TypeDetail.Wheels:
                return IndexLevelWheels;
        }
        return 0;
    }

    /// <summary>
    /// Json restores the dictionary without registering timers, so each one is handed back to the
    /// manager here.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    private void onDeserialized(System.Runtime.Serialization.StreamingContext ctx)
    {
        if (UpgradeTimers != null)
        {
            foreach (KeyValuePair<TypeDetail, UpgradeTimer> pair in this.UpgradeTimers)
            {
                UpgrateTimersManager.AddTimer(pair.Value);
            }
        }
    }


    #region Upgrade Timers

    /// <summary>
    /// A timer counts as running until UpdateUpgradeTimers removes it, even once its time has
    /// passed.
    /// </summary>
    public bool UpgradeIsRunning(TypeDetail detailType)
    {
        if (UpgradeTimers == null)
        {
            return false;
        }
        return UpgradeTimers.ContainsKey(detailType);
    }

    /// <summary>
    /// End time in UTC ticks, or 0 when no timer exists for this part.
    /// </summary>
    public long GetUpgradeEndTicks(TypeDetail detailType)
    {
        if(UpgradeTimers == null)
        {
            return 0;
        }
        if (!UpgradeTimers.ContainsKey(detailType)) {
            return 0;
        }
        return UpgradeTimers[detailType].upgradeTimeTicks;
    }


    /// <summary>
    /// Skip price scaled by the time left; see UpgradeTimer.skipPriceCountWithTimeK.
    /// </summary>
    public int GetUpgradePriceWithTimeK(TypeDetail detailType)
    {
        if (UpgradeTimers == null)
        {
            return 0;
        }
        if (!UpgradeTimers.ContainsKey(detailType))
        {
            return 0;
        }
        return UpgradeTimers[detailType].skipPriceCountWithTimeK;
    }

    public int GetUpgradeSkipPrice(TypeDetail detailType)
    {
        if (UpgradeTimers == null)
        {
            return 0;
        }
        if (!UpgradeTimers.ContainsKey(detailType))
        {
            return 0;
        }
        return UpgradeTimers[detailType].skipPrice.PriceCount;
    }

    /// <summary>
    /// Precondition: the part must have a next level, because at max level GetDeatilByType returns
    /// null and reading config.SecondsBeforeUpgrade throws.
    /// </summary>
    public void AddUpgrade(TypeDetail detailType) {
        if(UpgradeTimers == null) {
            UpgradeTimers = new Dictionary<TypeDetail, UpgradeTimer>();
        }
        if (UpgradeTimers.ContainsKey(detailType)) {
            return;
        }

        CarConfig config = GetDeatilByType(detailType);

        UpgradeTimer newTmr = new UpgradeTimer(detailType, config.SecondsBeforeUpgrade, config.SkipPrice);
        this.UpgradeTimers.Add(detailType, newTmr);
        UpgrateTimersManager.AddTimer(newTmr);
    }

    /// <summary>
    /// Meant to be called repeatedly. The keys are copied first because entries are removed inside
    /// the loop, which would break enumeration over the live dictionary.
    /// </summary>
    public void UpdateUpgradeTimers()
    {
        if (UpgradeTimers == null)
        {
            return;
        }
        List<TypeDetail> keys = new List<TypeDetail>(UpgradeTimers.Keys);
        foreach (TypeDetail key in keys)
        {
            UpgradeTimer tmr = UpgradeTimers[key];
            if (tmr.update())
            {
                // Read before the level is raised, so this is the config of the level that just
                // finished.
                CarConfig c = GetDeatilByType(key);
                // Only a, ms and c are added here; K reaches Config through the Stars getter.
                Config.a += c.a;
                Config.ms += c.ms;
                Config.c += c.c;

                switch (key) {
                    case TypeDetail.Motor:
                        IndexLevelMotor++;
                        // The achievement check receives the new level of this part.
                        AchivementsController.TriggerCarUpgrade(IndexLevelMotor);
                        break;
                    case TypeDetail.Wheels:
                        IndexLevelWheels++;
                        AchivementsController.TriggerCarUpgrade(IndexLevelWheels);
                        break;
                    case TypeDetail.Turbo:
                        IndexLevelTurbo++;
                        AchivementsController.TriggerCarUpgrade(IndexLevelTurbo);
                        break;
                }
                this._StarsDirty = true;
                // Unregistered from the manager and removed from the dictionary, then the profile
                // is saved at once.
                UpgrateTimersManager.RemoveTimer(UpgradeTimers[key]);
                UpgradeTimers.Remove(key);
                JsonManager.Serialize(true);
            }
        }
    }
    /// <summary>
    /// If payment succeeds the timer becomes activated, and the next UpdateUpgradeTimers applies
    /// the upgrade.
    /// </summary>
    public void SkipUpgradeTimer(TypeDetail detailType)
    {
        if (UpgradeTimers == null)
        {
            return ;
        }
        if (!UpgradeTimers.ContainsKey(detailType))
        {
            return ;
        }
        UpgradeTimer tmr = UpgradeTimers[detailType];
        tmr.skip();
    }

    /// <summary>
    /// Each call moves the end time 30 minutes earlier.
    /// </summary>
    public void ReduceUpgradeTimer(TypeDetail detailType)
    {
        if (UpgradeTimers == null)
        {
            return;
        }
        if (!UpgradeTimers.ContainsKey(detailType))
        {
            return;
        }
        UpgradeTimer tmr = UpgradeTimers[detailType];
        tmr.reduceTime();
    }

    #endregion
}
