/*
 * Holds one player's saved profile: level and experience, currencies, fuel, chests, per-car
 * details, offers, modes, best scores and premiums, plus the collections behind them. Most methods
 * that change state write the fields and then call JsonManager.Serialize at once, so the saved
 * data follows each change. Experience and money changes also stamp LastActionTime and raise
 * onDataUpdated, and fuel changes raise OnChangeFuelCount with the new count. Purchases go through
 * SpendMoney, which asks CheckMoney first and then applies a negative AddMoney or SpendDetails.
 * Many collections start null, are created on their first write and are read as empty while null.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace DataBase
{
    [Serializable]
    public class PlayerData
    {
        public long version;

        public string _PlayerName;

        /// <summary>
        /// A null or empty stored name reads back as "Player". The setter stores the value
        /// unchanged, so _PlayerName can still hold an empty string.
        /// </summary>
        public string PlayerName
        {
            get
            {
                if (string.IsNullOrEmpty(_PlayerName))
                    return "Player";
                return _PlayerName;
            }
            set
            {
                _PlayerName = value;
            }
        }

        public int PlayerLevel;
        public int PlayerExp;
        public int PlayerSilver;
        public int PlayerGold;
        public int ContractFuel;
        public int PlayerKeys;
        public int FuelCount;
        /// <summary>
        /// UTC tick count of the last fuel restore. RestoreFuel and AddFuel set it from their
        /// argument, and SpendFuel resets it to now when spending from a full tank.
        /// </summary>
        public long LastFuelRestore;
        public long prevFreeCaseTime;
        public int FarmMigration;
        public long PremiumEndTime;
        /// <summary>
        /// UTC ticks written by dataHasBeenUpdated, so in this class it moves only when experience
        /// or money changes.
        /// </summary>
        public long LastActionTime;
        public int TimeWarningsCount;
        public int IdCurrentCar;
        public List<int> purchasedTraces;
        /// <summary>
        /// Searched linearly by id. AddOfferData keeps at most one entry per id.
        /// </summary>
        public List<TakenOffer> takenOffers;
        public int classicChestsNumber;
        public int premiumChestsNumber;
        public int superPremiumChestsNumber;

        public long PlayerNextUnixTime;
        public int PlayerDayCounter;
        public bool[] DailyRewardGetted;
        public bool[] CompletedQuests;
        public int IsTutorialComplete;

        public Dictionary<string, bool> UnlockedCars;
        public CampainProgress CarrerProgress;

        /// <summary>
        /// Car lookups and counts in this class read only CarsFixed, which is keyed by GetCarKey
        /// strings; the int-keyed Cars is not read here.
        /// </summary>
        public Dictionary<int, CarData> Cars = new Dictionary<int, CarData>();
        public Dictionary<string, CarData> CarsFixed = new Dictionary<string, CarData>();
        /// <summary>
        /// Detail counts per car, keyed by GetCarKey. A Price whose MoneyType is Detail is paid
        /// from here through SpendDetails.
        /// </summary>
        public Dictionary<string, int> CarDetails;
        public List<int> purchasedWeekendOffers;
        public List<string> applyedProducts;
        /// <summary>
        /// Keyed like unlockedModes ("mode_" + mode + gameType), and holds only the highest score
        /// seen for each key.
        /// </summary>
        public Dictionary<string, int> bestScores;
        public List<int> ActivatedPremiums;
        /// <summary>
        /// Entries are the year, month and day numbers joined with no padding or separator, as
        /// built in IsChestAlreadyTaken and AddPremiumChest.
        /// </summary>
        public List<string> takenPremiumChests;
        public List<string> unlockedModes;
        public Dictionary<string, int[]> ContractInProgressCars;
        public Dictionary<string, int> ContractPlaces;

        public string GeneratedPlayerId;

        /// <summary>
        /// [NonSerialized] keeps this out of serializers that honor the attribute. LevelUp sets it
        /// to true, and nothing in this class clears it.
        /// </summary>
        [NonSerialized]
        public bool levelRewardFlag;

        /// <summary>
        /// UTC tick count that GetInstallDate turns back into a DateTime.
        /// </summary>
        public long installDate;
        public long NextQuestTime;
        public long NextChainTime;
        public bool[] IsSeasonQuestComplete;
        public bool IsNoAds;
        public TournamentQuestData QuestData;

        /// <summary>
        /// Raised by dataHasBeenUpdated after experience or money changes, once the timestamp is
        /// written.
        /// </summary>
        public event Action onDataUpdated;
        /// <summary>
        /// Receives FuelCount after the change, already capped at the maximum on restores.
        /// </summary>
        public event Action<int> OnChangeFuelCount;

        /// <summary>
        /// Only Cars and CarsFixed start as empty dictionaries through their initializers. Every
        /// other collection stays null until a method creates it.
        /// </summary>
        public PlayerData()
        {
           
        }

        /// <summary>
        /// For example, id 7 gives "car_7". CarsFixed and CarDetails share this key format.
        /// </summary>
        public static string GetCarKey(int id)
        {
            return "car_" + id;
        }

        #region Track

        /// <summary>
        /// Charges the track price through GameManager.Purchase first. It then records the id in
        /// the profile's purchasedTraces and fires the achievement only the first time. It saves
        /// either way.
        /// </summary>
        public void PurchaseTrack(Trace track)
        {
            Singleton<GameManager>.Instance.Purchase(track.PriceCount, track.MoneyType, MoneySource.Track);

            if (!ProfileData.Instance.PlayerData.purchasedTraces.Contains(track.Id))
            {
                ProfileData.Instance.PlayerData.purchasedTraces.Add(track.Id);

                AchivementsController.TriggerTrackPurchase();
            }

            JsonManager.Serialize();
        }

        #endregion

        #region Modes

        /// <summary>
        /// The key joins both enum names, e.g. TrafficMode.OneDirection with GameType.Time gives
        /// "mode_OneDirectionTime". A null list means nothing is unlocked.
        /// </summary>
        public bool IsModeUnlocked(GameType gameType, TrafficMode mode)
        {
            string key = "mode_" + mode.ToString() + gameType.ToString();

            if (unlockedModes == null)
                return false;

            return unlockedModes.Contains(key);
        }

        /// <summary>
        /// Creates the list on first use, appends the key and saves.
        /// </summary>
        public void UnlockMode(GameType gameType, TrafficMode mode)
        {
            string key = "mode_" + mode.ToString() + gameType.ToString();

            if (unlockedModes == null)
                unlockedModes = new List<string>();

            unlockedModes.Add(key);
            JsonManager.Serialize();
        }

        #endregion

        #region Scores

        /// <summary>
        /// Returns 0 both when nothing is stored and for a stored zero, so callers cannot tell the
        /// two apart.
        /// </summary>
        public int GetBestScore(GameType gameType, TrafficMode mode)
        {
            string key = "mode_" + mode.ToString() + gameType.ToString();

            if (bestScores == null)
                return 0;

            if (!bestScores.ContainsKey(key))
                return 0;

            return bestScores[key];
        }

        /// <summary>
        /// Only raises the stored value. With 1200 stored, a score of 900 leaves it at 1200 and a
        /// score of 1500 replaces it. A new key starts at 0, so scores of 0 or below leave it at 0.
        /// It saves even when nothing changed.
        /// </summary>
        public void SetBestScore(GameType gameType, TrafficMode mode, int score)
        {
            string key = "mode_" + mode.ToString() + gameType.ToString();

            if (bestScores == null)
                bestScores = new Dictionary<string, int>();

            if (!bestScores.ContainsKey(key))
                bestScores.Add(key, 0);

            if (bestScores[key] < score)
                bestScores[key] = score;

            JsonManager.Serialize();
        }

        #endregion

        /// <summary>
        /// Private, and called only from AddExp and AddMoney. Each call updates LastActionTime
        /// before subscribers run, so they see the fresh stamp.
        /// </summary>
        private void dataHasBeenUpdated()
        {
            LastActionTime = DateTime.UtcNow.Ticks;

            if (onDataUpdated != null)
                onDataUpdated();
        }

        #region WeekendOfferHacking

        public bool WeekendOfferPurchased(int id)
        {
            if (purchasedWeekendOffers == null)
                return false;

            return purchasedWeekendOffers.Contains(id);
        }

        /// <summary>
        /// Records the week id and saves. TriggerWeekendOffer calls it before granting rewards, so
        /// the offer is already marked when the rewards are applied.
        /// </summary>
        public void PurchaseWeekendOffer(int id)
        {
            if (purchasedWeekendOffers == null)
                purchasedWeekendOffers = new List<int>();

            purchasedWeekendOffers.Add(id);

            JsonManager.Serialize();
        }

        public bool IsProductAlreadyApplyed(string id)
        {
            if (applyedProducts == null)
                return false;

            return applyedProducts.Contains(id);
        }

        /// <summary>
        /// Creates the list on first use, appends the product id and saves; IsProductAlreadyApplyed
        /// reads the same list.
        /// </summary>
        public void ApplyProduct(string id)
        {
            if (applyedProducts == null)
                applyedProducts = new List<string>();

            applyedProducts.Add(id);

            JsonManager.Serialize();
        }


        /// <summary>
        /// Runs only when offer data is loaded and its weekId has not been recorded. It marks the
        /// week as purchased, then grants every reward with MoneySource.Unknown.
        /// </summary>
        public void TriggerWeekendOffer()
        {
            Debug.Log("Trigger weekend offer");
            if (OffersButtonsController.WeekendOfferData != null)
            {
                if (!WeekendOfferPurchased(OffersButtonsController.WeekendOfferData.weekId))
                {
                    PurchaseWeekendOffer(OffersButtonsController.WeekendOfferData.weekId);

                    foreach (Reward reward in OffersButtonsController.WeekendOfferData.rewards)
                    {
                        reward.TakeReward(MoneySource.Unknown);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads only CarsFixed under the "car_&lt;id&gt;" key. Returns null when the car has no
        /// entry.
        /// </summary>
        public CarData GetCarById(int id)
        {
            string key = PlayerData.GetCarKey(id);

            if (CarsFixed.ContainsKey(key))
                return CarsFixed[key];

            return null;
        }

        #region EXP

        /// <summary>
        /// Increments the level before indexing Levels, so the rewards granted belong to the newly
        /// reached level. Each reward is taken with MoneySource.LevelUp, and then the analytics
        /// event is sent.
        /// </summary>
        public void LevelUp()
        {
            PlayerLevel += 1;

            List<Reward> rewards = GameData.Instance.GameDataBase.Levels[PlayerLevel].Reward;
            foreach (Reward reward in rewards)
            {
                reward.TakeReward(MoneySource.LevelUp);
            }

            levelRewardFlag = true;

            Debug.Log("LEVEL_UP");

            SendAnalyticsLevelEvent();
        }

        /// <summary>
        /// installDate is formatted with ToShortDateString, which follows the current culture's
        /// short date pattern.
        /// </summary>
        public void SendAnalyticsLevelEvent()
        {
            Analytics_Level analytics = new Analytics_Level();
            analytics.playerLevel = PlayerLevel;
            analytics.installDate = GetInstallDate().ToShortDateString();
            analytics.daysFromInstall = GetDaysFromInstall();

            AnalyticsManager.Send(analytics);
        }


        /// <summary>
        /// Reads installDate as UTC ticks; a zero value gives DateTime's minimum value.
        /// </summary>
        public DateTime GetInstallDate()
        {
            return new DateTime(installDate, DateTimeKind.Utc);
        }

        /// <summary>
        /// The cast truncates, and 1 is added so the install day counts as day 1. For example, 36
        /// hours after install, TotalDays is 1.5, which truncates to 1 and gives 2.
        /// </summary>
        public int GetDaysFromInstall()
        {
            TimeSpan days = DateTime.UtcNow - GetInstallDate();

            return (int)days.TotalDays + 1;

        }

        /// <summary>
        /// When PlayerLevel + 1 is not below Levels.Count, no level is left to reach and the
        /// experience is dropped. Saving and the update notification still happen. For example,
        /// with 10 levels and PlayerLevel 9, nothing is added.
        /// </summary>
        public void AddExp(int exp)
        {
            if (PlayerLevel + 1 < GameData.Instance.GameDataBase.Levels.Count)
            {
                PlayerExp += exp;
                // Loops so one large gain can pass several levels; surplus carries over, e.g. 250
                // exp against thresholds of 100 and 120 gives two level-ups with 30 left. It stops
                // at the last table entry, keeping the surplus.
                while (PlayerLevel + 1 < GameData.Instance.GameDataBase.Levels.Count && PlayerExp >= GameData.Instance.GameDataBase.Levels[PlayerLevel + 1].ExpToLevel)
                {
                    PlayerExp -= GameData.Instance.GameDataBase.Levels[PlayerLevel + 1].ExpToLevel;
                    LevelUp();
                }
            }

            JsonManager.Serialize();
            dataHasBeenUpdated();
        }

        #endregion

        #region Money

        /// <summary>
        /// Negative amounts are how SpendMoney deducts. A type not listed in the switch changes no
        /// balance, but the method still saves, notifies and sends analytics. moneyCount is sent
        /// with its sign, so spending shows up as a negative amount.
        /// </summary>
        public void AddMoney(int amount, MoneyType type, MoneySource source = MoneySource.Unknown)
        {
            switch (type)
            {
                case MoneyType.Gold:
                    PlayerGold += amount;
                    break;
                case MoneyType.InGame:
                    PlayerSilver += amount;
                    break;
                case MoneyType.ContractFuel:
                    ContractFuel += amount;
                    break;
                case MoneyType.Key:
                    PlayerKeys += amount;
                    break;
            }

            JsonManager.Serialize();
            dataHasBeenUpdated();

            AnalyticsManager.Send(new Analytics_Money
            {
                playerLevel = PlayerLevel,
                moneyCount = amount,
                moneyType = type.ToString(),
                source = source.ToString()
            });
        }

        /// <summary>
        /// Bypass checks come first and return true without deducting anything: the GameManager
        /// debug flag in any scene, or an active tutorial in the "showroom_test" scene. Otherwise
        /// the balance is checked, the negative amount is applied and sound clip 0 plays.
        /// </summary>
        public bool SpendMoney(int amount, MoneyType type, MoneySource source = MoneySource.Unknown)
        {
            if (Singleton<GameManager>.Instance.DebugPurchase)
                return true;

            if (Singleton<GameManager>.Instance.IsActiveTutorial)
            {
                if (SceneManager.GetActiveScene().name == "showroom_test")
                    return true;
            }

            if (CheckMoney(amount, type))
            {
                // AddMoney with a negated amount handles saving, notifying and analytics for the
                // spend.
                AddMoney(-amount, type, source);
                if (SoundSystem.Instance != null)
                    SoundSystem.Instance.AddClipAndPlay(0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same bypass order as the int overload, but this one also accepts Detail prices.
        /// </summary>
        public bool SpendMoney(Price price, MoneySource source = MoneySource.Unknown)
        {
            if (Singleton<GameManager>.Instance.DebugPurchase)
                return true;

            if (Singleton<GameManager>.Instance.IsActiveTutorial)
            {
                if (SceneManager.GetActiveScene().name == "showroom_test")
                    return true;
            }

            if (CheckMoney(price))
            {
                // For a Detail price, MoneySubIndex names the car whose details are spent, and the
                // money-change analytics and notification are not sent.
                if (price.MoneyType == MoneyType.Detail)
                    SpendDetails(price.MoneySubIndex, price.PriceCount);
                else
                    AddMoney(-price.PriceCount, price.MoneyType, source);

                if (SoundSystem.Instance != null)
                    SoundSystem.Instance.AddClipAndPlay(0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles Gold, InGame, Detail and ContractFuel. Any other MoneyType reports that the
        /// player cannot afford it.
        /// </summary>
        public bool CheckMoney(Price price)
        {
            if (Singleton<GameManager>.Instance.DebugPurchase)
                return true;

            switch (price.MoneyType)
            {
                case MoneyType.Gold:
                    return PlayerGold >= price.PriceCount;
                case MoneyType.InGame:
                    return PlayerSilver >= price.PriceCount;
                case MoneyType.Detail:
                    return GetDetailByCar(price.MoneySubIndex) >= price.PriceCount;
                case MoneyType.ContractFuel:
                    return ContractFuel >= price.PriceCount;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Handles Gold, InGame, ContractFuel and Key. Detail is not handled here and falls to
        /// false.
        /// </summary>
        public bool CheckMoney(int amount, MoneyType type)
        {
            if (Singleton<GameManager>.Instance.DebugPurchase)
                return true;

            switch (type)
            {
                case MoneyType.Gold:
                    return PlayerGold >= amount;
                case MoneyType.InGame:
                    return PlayerSilver >= amount;
                case MoneyType.ContractFuel:
                    return ContractFuel >= amount;
                case MoneyType.Key:
                    return PlayerKeys >= amount;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the shortfall, which is zero or negative when the player can afford the price.
        /// For example, a 500 gold price with 320 gold gives 180. Types not listed give 0.
        /// </summary>
        public int GetNotEnoughMoneyPart(Price price)
        {
            switch (price.MoneyType)
            {
                case MoneyType.Gold:
                    return price.PriceCount - PlayerGold;
                case MoneyType.InGame:
                    return price.PriceCount - PlayerSilver;
                case MoneyType.Detail:
                    return price.PriceCount - GetDetailByCar(price.MoneySubIndex);
                case MoneyType.ContractFuel:
                    return price.PriceCount - ContractFuel;
                default:
                    return 0;
            }
        }

        #endregion

        #region Offers

        /// <summary>
        /// Returns the first entry whose id matches, or null.
        /// </summary>
        public TakenOffer GetOfferData(int id)
        {
            if (takenOffers == null)
                return null;

            foreach (var item in takenOffers)
            {
                if (item.id == id)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// An id that already exists is ignored, so the first start time is kept and nothing is
        /// saved.
        /// </summary>
        public void AddOfferData(int id, DateTime start)
        {
            if (takenOffers == null)
                takenOffers = new List<TakenOffer>();

            if (GetOfferData(id) != null)
                return;

            TakenOffer offer = new TakenOffer();

            offer.id = id;
            offer.dateTicks = start.Ticks;
            takenOffers.Add(offer);

            JsonManager.Serialize();
        }

        /// <summary>
        /// An unknown id returns without marking or saving.
        /// </summary>
        public void TakeOffer(int id)
        {
            if (takenOffers == null)
                takenOffers = new List<TakenOffer>();

            TakenOffer offer = GetOfferData(id);

            if (offer == null)
                return;

            offer.taken = true;

            JsonManager.Serialize();
        }

        #endregion

        #region Garage

        /// <summary>
        /// Unlike most setters here, it does not save. It refreshes RentInfoUI right after the
        /// change.
        /// </summary>
        public void SetCurrentCarID(int id)
        {
            IdCurrentCar = id;
            RentInfoUI.UpdateInfo();
        }

        /// <summary>
        /// Counts every car whose RentType is not NONE. GetCarsCount counts only FULL.
        /// </summary>
        public int GetCarsNumber()
        {
            int carsNumber = 0;

            foreach (var carData in CarsFixed)
            {
                if (carData.Value.RentType != RentType.NONE)
                    carsNumber++;
            }

            return carsNumber;
        }

        /// <summary>
        /// A car with no CarsFixed entry counts as not purchased.
        /// </summary>
        public bool IsCarPurchased(int carId)
        {
            CarData carData = GetCarById(carId);

            if (carData == null)
                return false;

            return carData.RentType != RentType.NONE;
        }

        #endregion

        #region Fuel

        /// <summary>
        /// Adds fuel and caps it at the configured maximum. For example, 4 fuel plus 3 with a
        /// maximum of 5 gives 5. The restore time is stamped even when the cap cuts the gain.
        /// </summary>
        public void RestoreFuel(int count, DateTime lastRestore)
        {
            FuelCount = Mathf.Min(FuelCount + count, GameData.Instance.GameDataBase.FuelData.MaxCount);
            LastFuelRestore = lastRestore.Ticks;

            if (OnChangeFuelCount != null)
                OnChangeFuelCount(FuelCount);

            JsonManager.Serialize();
        }

        /// <summary>
        /// Same capping, stamping, event and save as RestoreFuel.
        /// </summary>
        public void AddFuel(int count, DateTime lastRestore)
        {
            FuelCount = Mathf.Min(FuelCount + count, GameData.Instance.GameDataBase.FuelData.MaxCount);
            LastFuelRestore = lastRestore.Ticks;

            if (OnChangeFuelCount != null)
                OnChangeFuelCount(FuelCount);

            JsonManager.Serialize();
        }

        /// <summary>
        /// Returns false with nothing changed when fuel is short. Otherwise the event fires and the
        /// data is saved.
        /// </summary>
        public bool SpendFuel(int number)
        {
            if (FuelCount < number)
                return false;

            // A full tank starts its restore timer from this spend.
            if (FuelCount >= GameData.Instance.GameDataBase.FuelData.MaxCount)
                LastFuelRestore = DateTime.UtcNow.Ticks;
            FuelCount -= number;

            if (OnChangeFuelCount != null)
                OnChangeFuelCount(FuelCount);

            JsonManager.Serialize();
            return true;
        }

        #endregion

        #region Chests

        /// <summary>
        /// Any type not listed reports 0.
        /// </summary>
        public int GetChestsNumber(ChestType type)
        {
            switch (type)
            {
                case ChestType.General:
                    return classicChestsNumber;
                case ChestType.Premium:
                    return premiumChestsNumber;
                case ChestType.SuperPremium:
                    return superPremiumChestsNumber;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A type not listed changes no count, but the data is still saved.
        /// </summary>
        public void AddChests(ChestType type, int number)
        {
            switch (type)
            {
                case ChestType.General:
                    classicChestsNumber += number;
                    break;
                case ChestType.Premium:
                    premiumChestsNumber += number;
                    break;
                case ChestType.SuperPremium:
                    superPremiumChestsNumber += number;
                    break;
            }

            JsonManager.Serialize();
        }

        /// <summary>
        /// Each count stops at zero instead of going negative. The data is saved even when nothing
        /// was decremented.
        /// </summary>
        public void DecreaseChestsNumber(ChestType type)
        {
            switch (type)
            {
                case ChestType.General:
                    if (classicChestsNumber > 0)
                        classicChestsNumber--;
                    break;
                case ChestType.Premium:
                    if (premiumChestsNumber > 0)
                        premiumChestsNumber--;
                    break;
                case ChestType.SuperPremium:
                    if (superPremiumChestsNumber > 0)
                        superPremiumChestsNumber--;
                    break;
            }

            JsonManager.Serialize();
        }

        #endregion

        #region Details

        /// <summary>
        /// A missing dictionary or key reads as 0 details.
        /// </summary>
        public int GetDetailByCar(int carId)
        {
            string key = GetCarKey(carId);

            if (CarDetails == null)
                return 0;

            if (!CarDetails.ContainsKey(key))
                return 0;

            return CarDetails[key];
        }

        /// <summary>
        /// Creates the dictionary and a zero entry on demand, then adds count, which may be
        /// negative.
        /// </summary>
        public void AddCarDetails(int carId, int count)
        {
            string key = GetCarKey(carId);

            if (CarDetails == null)
                CarDetails = new Dictionary<string, int>();

            if (!CarDetails.ContainsKey(key))
                CarDetails.Add(key, 0);

            CarDetails[key] += count;

            JsonManager.Serialize();
        }

        /// <summary>
        /// Returns false when the car has no entry, even for a count of 0.
        /// </summary>
        public bool CheckDetailsCount(int carId, int count)
        {
            string key = GetCarKey(carId);

            if (CarDetails == null)
                return false;

            if (!CarDetails.ContainsKey(key))
                return false;

            return count <= CarDetails[key];
        }

        /// <summary>
        /// Rejects counts of zero or below before checking the balance. On success it subtracts and
        /// saves, but does not notify or send analytics.
        /// </summary>
        public bool SpendDetails(int carId, int count)
        {
            if (count <= 0)
                return false;

            if (!CheckDetailsCount(carId, count))
                return false;

            string key = GetCarKey(carId);
            CarDetails[key] -= count;

            JsonManager.Serialize();

            return true;
        }

        #endregion

        #region Boost

        /// <summary>
        /// Returns the highest Stars value among FULL-rented cars, or 0 when there are none.
        /// </summary>
        public float GetBestCarRating()
        {
            float result = 0.0f;

            foreach (var carData in CarsFixed)
            {
                if (carData.Value.RentType == RentType.FULL) //Show only full cars
                {
                    if (result < carData.Value.Stars)
                    {
                        result = carData.Value.Stars;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts only FULL-rented cars. GetCarsNumber also counts other non-NONE rent types.
        /// </summary>
        public int GetCarsCount()
        {
            int carsCount = 0;

            foreach (var carData in CarsFixed)
            {
                if (carData.Value.RentType == RentType.FULL)
                {
                    carsCount++;
                }
            }
            return carsCount;
        }

        #endregion

        #region Premium

        public bool IsPremiumActive(int type)
        {
            if (ActivatedPremiums == null)
                return false;

            return ActivatedPremiums.Contains(type);
        }

        /// <summary>
        /// Adds the type only once, but saves on every call.
        /// </summary>
        public void ActivatePremium(int type)
        {
            if (ActivatedPremiums == null)
                ActivatedPremiums = new List<int>();

            if (!ActivatedPremiums.Contains(type))
                ActivatedPremiums.Add(type);

            JsonManager.Serialize();
        }

        /// <summary>
        /// Builds the same date id as AddPremiumChest from the date's year, month and day numbers.
        /// </summary>
        public bool IsChestAlreadyTaken(DateTime date)
        {
            if (takenPremiumChests == null)
                return false;

            string dateId = date.Year + string.Empty + date.Month + string.Empty + date.Day;
            return takenPremiumChests.Contains(dateId);
        }

        /// <summary>
        /// Appends the date id but does not call JsonManager.Serialize itself.
        /// </summary>
        public void AddPremiumChest(DateTime date)
        {
            if (takenPremiumChests == null)
                takenPremiumChests = new List<string>();

            string dateId = date.Year + string.Empty + date.Month + string.Empty + date.Day;
            takenPremiumChests.Add(dateId);
        }

        #endregion
    }
}
