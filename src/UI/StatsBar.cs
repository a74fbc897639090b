/*
 * Shows a car's ownership status, stars and three stats. OnEnable registers the bar in a static
 * field and refreshes it for the GameManager's current car, and the static UpdateCar lets other
 * code refresh it by id. AcceptAction first sets the status from the player's rent type. It then
 * overwrites the three stat texts with the car's config values and colors each stat by the tier of
 * one upgrade. Max speed is colored by the motor, acceleration by the turbo and clutch by the
 * wheels.
 */
using System;
using UI.Interfaces;
using UnityEngine;
using UnityEngine.UI;

namespace UI {

    public class StatsBar : MonoBehaviour, IStatsUpdate {

        /// <summary>
        /// The most recently enabled bar is the one UpdateCar refreshes.
        /// </summary>
        private static StatsBar Instance;

        public Text StarsText;
        public Text TempStarsText;
        public Text TempTextAcseleration;
        public Text TextStatus;
        public Text TempTextMaxSpeed;
        public Text TempTextClutch;

        public GameObject StatusPanel;
        public Text AccelerationValue;
        public Text MaxSpeedValue;
        public Text ClutchValue;

        public Image ImageStatus;
        public Image[] StatImages;

        public Sprite LockStatus;
        public Sprite PurchasedStatus;
        public Sprite RentStatus;

        public GameObject TempStats;
        public GameObject Panel;
        public GameObject StarsPanel;
        public TypeStats Type = TypeStats.DontMain;

        private int carID;


        public enum TypeStats {
            Main, DontMain
        }

        public enum TypeCarParams {
            MAXSPEED, ACCELERATION, CLUTCH
        }
        private void OnEnable() {
            // Resets any rotation every time the bar is enabled.
            transform.rotation = Quaternion.Euler(0, 0, 0);
            Instance = this;
            if (Singleton<GameManager>.Instance.CurrentCar != null)
                AcceptAction(Singleton<GameManager>.Instance.CurrentCar.CarId);

        }

        /// <summary>
        /// Type codes: 0 hides the icon, 1 shows rent, 2 shows purchased and 3 shows locked. Any
        /// other value keeps the current icon. The status panel is hidden only for purchased cars.
        /// </summary>
        public void SetStatus(string status, int type) {
            TextStatus.text = status;
            switch (type) {
                case 0:
                    ImageStatus.sprite = null;
                    ImageStatus.enabled = false;
                    break;
                case 1:
                    ImageStatus.enabled = true;
                    ImageStatus.sprite = RentStatus;
                    break;
                case 2:
                    ImageStatus.enabled = true;
                    ImageStatus.sprite = PurchasedStatus;
                    break;
                case 3:
                    ImageStatus.enabled = true;
                    ImageStatus.sprite = LockStatus;
                    break;
                default:
                    break;
            }
            StatusPanel.SetActive(type != 2);
        }

        public void AcceptAction(int carId) {
            // statsBar is a StatsBar found on this same object.
            StatsBar statsBar = transform.gameObject.GetComponent<StatsBar>();
            CarData playerCarData = ProfileData.Instance.PlayerData.GetCarById((carId));
            Automobile currentCarRef = GameData.Instance.GameDataBase.GetCarById((carId));

            // FULL is shown as purchased. RENT shows the rents left: Max 5 with Current 2 shows 3.
            // Other cars are locked when PlayerLevel+1 is below LevelLock: at level 4 a LevelLock
            // of 6 locks the car, while a LevelLock of 5 shows not purchased.
            switch (playerCarData.RentType) {
                case RentType.FULL:
                    statsBar.StarsText.text = string.Format("{0:0.00}", ProfileData.Instance.PlayerData.GetCarById(carId).Stars);
                    statsBar.SetStatus(Localizator.Get("car_is_purchased"), 2);
                    // These three texts are replaced further down by the car's config values.
                    AccelerationValue.text = string.Format("{0}", ShowCarParams(TypeCarParams.ACCELERATION, Singleton<GameManager>.Instance.CurrentCar.Acceleration));
                    MaxSpeedValue.text = string.Format("{0}", ShowCarParams(TypeCarParams.MAXSPEED, Singleton<GameManager>.Instance.CurrentCar.MaxSpeed));
                    ClutchValue.text = string.Format("{0}", ShowCarParams(TypeCarParams.CLUTCH, Singleton<GameManager>.Instance.CurrentCar.Clutch));
                    break;
                case RentType.RENT:
                    statsBar.SetStatus(string.Format(Localizator.Get("rent_current"), playerCarData.MaxIndexRent - playerCarData.CurrentIndexRent), 1);
                    break;
                default:
                    if ((ProfileData.Instance.PlayerData.PlayerLevel + 1) < currentCarRef.LevelLock) {
                        statsBar.SetStatus(string.Format(Localizator.Get("level_is_required"), currentCarRef.LevelLock), 3);
                    } else {
                        statsBar.SetStatus(Localizator.Get("does_not_purchased"), 0);
                    }
                    break;
            }

            CarData playerData = ProfileData.Instance.PlayerData.GetCarById((carId));

            AccelerationValue.text = playerData.Config.a.ToString();
            // Upgrade indices are clamped to the current auto's list length: IndexLevelMotor 7
            // with 5 motors uses 4, and negative values use 0.
            int tearIndex = Mathf.Clamp(playerData.IndexLevelMotor, 0, (ProfileData.CurrentAuto.Motor.Count - 1));
            int currentTear = UpgradeItemUI.GetCurrentTear(tearIndex);
            Color color = UpgradeItemUI.GetColorByTear(currentTear);
            MaxSpeedValue.color = color;
            // StatImages needs at least three entries, indexed 0 for max speed, 1 for acceleration
            // and 2 for clutch.
            StatImages[0].color = color;
            MaxSpeedValue.text = playerData.Config.ms.ToString();
            tearIndex = Mathf.Clamp(playerData.IndexLevelTurbo, 0, (ProfileData.CurrentAuto.Turbo.Count - 1));
            currentTear = UpgradeItemUI.GetCurrentTear(tearIndex);
            color = UpgradeItemUI.GetColorByTear(currentTear);
            AccelerationValue.color = color;
            StatImages[1].color = color;
            ClutchValue.text = playerData.Config.c.ToString();
            tearIndex = Mathf.Clamp(playerData.IndexLevelWheels, 0, (ProfileData.CurrentAuto.Wheels.Count - 1));
            currentTear = UpgradeItemUI.GetCurrentTear(tearIndex);
            color = UpgradeItemUI.GetColorByTear(currentTear);
            ClutchValue.color = color;
            StatImages[2].color = color;

            // Two decimals for every rent type: 3.5 is shown as "3.50".
            statsBar.StarsText.text = string.Format("{0:0.00}", playerData.Stars);
        }

        /// <summary>
        /// type does not affect the result. Mathf.RoundToInt sends halves to the even integer, so
        /// 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public int ShowCarParams(TypeCarParams type, float value) {
            return Mathf.RoundToInt(value);
        }

        /// <summary>
        /// The cast truncates toward zero: 2.5 × 3 = 7.5 gives 7, and -7.5 gives -7.
        /// </summary>
        public int CalculateUpgradeStats(float function, float value) {
            return (int)(function * value);
        }

        public static void UpdateCar(int carId) {
            if (Instance != null) {
                Instance.AcceptAction(carId);
            }
        }
    }
}
