/*
 * Fills a tournament loading screen that compares the player's current car on the left with the
 * car from TournamentRaceManager.RecordForReading on the right, then shows load progress. show()
 * sets the title, car images, stats, names, track art and upgrade-tier colors, and activates the
 * object as its last step. setLoadingProgress is then called with a 0–1 fraction. The right side
 * depends on the record being non-null: without it, the right name and stats are blanked, and the
 * right tier colors, header and background keep their earlier values.
 */
using UnityEngine;
using UnityEngine.UI;

public class TournamentLoadingScreen : MonoBehaviour {

    [SerializeField]
    RawImage backgroundImage;
    [SerializeField]
    Image headerImage;

    [SerializeField]
    Text titleField;

    [SerializeField]
    Image[] leftDetails;
    [SerializeField]
    Image[] rightDetails;

    [SerializeField]
    Image leftCarImage;
    [SerializeField]
    Image rightCarImage;

    [SerializeField]
    Text leftCarPlayerName;
    [SerializeField]
    Text[] leftCarNumbers;

    [SerializeField]
    Text rightCarPlayerName;
    [SerializeField]
    Text[] rightCarNumbers;

    [SerializeField]
    RectTransform loaderStrip;
    [SerializeField]
    Text loaderText;

    public void show() {
        titleField.text = (string.Format("{0} {1}", Localizator.Get("track"), Localizator.Get(GameManager.Instance.LoadingRaceName)));
        var carOne = GameData.Instance.GameDataBase.GetCarById(ProfileData.Instance.PlayerData.IdCurrentCar);
        leftCarImage.sprite = carOne.GetCarImage();

        // Falls back to car id 1 when no opponent record exists, so the right car image is still
        // set.
        var carIdForRead = 1;
        if (TournamentRaceManager.RecordForReading != null) {
            carIdForRead = TournamentRaceManager.RecordForReading.carId;
        }
        var carTwo = GameData.Instance.GameDataBase.GetCarById(carIdForRead);
        rightCarImage.sprite = carTwo.GetCarImage();

        // Stat slots 0–2 show ms, a and c rounded up with CeilToInt, so 187.2 shows as 188. Slot 3
        // shows Stars with two decimals.
        leftCarNumbers[0].text = Mathf.CeilToInt(ProfileData.CurrentCar.Config.ms).ToString();
        leftCarNumbers[1].text = Mathf.CeilToInt(ProfileData.CurrentCar.Config.a).ToString();
        leftCarNumbers[2].text = Mathf.CeilToInt(ProfileData.CurrentCar.Config.c).ToString();
        leftCarNumbers[3].text = ProfileData.CurrentCar.Stars.ToString("0.00");

        leftCarPlayerName.text = ProfileData.Instance.PlayerData.PlayerName;
        if (TournamentRaceManager.RecordForReading != null) {
            Debug.Log("UI/TrafficRaceImages/" + TournamentRaceManager.RecordForReading.trackType.ToString());
            // Header and background are loaded from Resources by the record's trackType name, so
            // each track type needs a matching sprite and texture under these folders.
            headerImage.sprite = Resources.Load<Sprite>("UI/TrafficRaceImages/" + TournamentRaceManager.RecordForReading.trackType.ToString());
            backgroundImage.texture = Resources.Load<Texture>("UI/TournamentBackgrounds/" + TournamentRaceManager.RecordForReading.trackType.ToString());

            rightCarPlayerName.text = TournamentRaceManager.RecordForReading.playerName;

            rightCarNumbers[0].text = Mathf.CeilToInt(TournamentRaceManager.RecordForReading.ms).ToString();
            rightCarNumbers[1].text = Mathf.CeilToInt(TournamentRaceManager.RecordForReading.ac).ToString();
            rightCarNumbers[2].text = Mathf.CeilToInt(TournamentRaceManager.RecordForReading.c).ToString();
            rightCarNumbers[3].text = TournamentRaceManager.RecordForReading.carK.ToString("0.00");
        }
        else {
            rightCarPlayerName.text = string.Empty;

            rightCarNumbers[0].text = string.Empty;
            rightCarNumbers[1].text = string.Empty;
            rightCarNumbers[2].text = string.Empty;
            rightCarNumbers[3].text = string.Empty;
        }

        updateLeftTear();
        updatRightTear();
        gameObject.SetActive(true);
    }

    public void setLoadingProgress(float progress) {
        // Progress is a fraction: 0.456 gives the text "45 %" (floored) and a strip width of 45.6%
        // of the parent RectTransform's width.
        loaderText.text = Localizator.Get("loading") + " " + Mathf.FloorToInt(100 * progress) + " %";
        var sizeDelta = loaderStrip.sizeDelta;
        sizeDelta.x = progress * (loaderStrip.parent.transform as RectTransform).rect.width;
        loaderStrip.sizeDelta = sizeDelta;
    }


    void updateLeftTear() {
        var car = ProfileData.CurrentCar;
        var levelMotor = 0;
        var levelWheels = 0;
        var levelTurbo = 0;

        // Each upgrade index is converted to a tier and each tier to a color. The detail slots
        // here are filled in the order motor, turbo, wheels.
        levelMotor = UpgradeItemUI.GetCurrentTear(car.IndexLevelMotor);
        levelWheels = UpgradeItemUI.GetCurrentTear(car.IndexLevelWheels);
        levelTurbo = UpgradeItemUI.GetCurrentTear(car.IndexLevelTurbo);

        leftDetails[0].color = UpgradeItemUI.GetColorByTear(levelMotor);
        leftDetails[1].color = UpgradeItemUI.GetColorByTear(levelTurbo);
        leftDetails[2].color = UpgradeItemUI.GetColorByTear(levelWheels);
    }

    void updatRightTear() {
        if (TournamentRaceManager.RecordForReading != null)
        {
            var car = GameData.Instance.GameDataBase.GetCarById(TournamentRaceManager.RecordForReading.carId);

            // Tiers come from how far the record's carK exceeds the base car K. Each 0.05 step
            // adds one count, dealt round-robin over three slots. For diffK 0.12 the loop runs at
            // 0, 0.05 and 0.10, giving [1,1,1]. A negative diffK leaves [0,0,0].
            var diffK = TournamentRaceManager.RecordForReading.carK - car.K;
            var multTears = new int[3];
            int index = 0;
            for (float i = 0; i <= diffK; i += 0.05f)
            {
                if (index >= multTears.Length)
                {
                    index = 0;
                }

                multTears[index]++;
                index++;
            }
            // The three slot results go to motor, wheels and turbo in a random order, so the same
            // record can show different colors each time.
            int[] shuffledTears = {0, 1, 2};
            Utils.reshuffle(shuffledTears);
            
            for (int i = 0; i < multTears.Length; i++)
            {
                // One count is removed from each non-zero slot, so [1,1,1] becomes [0,0,0] before
                // it is turned into a tier clamped to 0–5.
                multTears[i] = multTears[i] > 0 ? multTears[i] - 1 : multTears[i];
                multTears[i] = Mathf.Clamp(UpgradeItemUI.GetCurrentTear(multTears[i]), 0, 5);
            }
            var levelMotor = multTears[shuffledTears[0]];
            var levelWheels = multTears[shuffledTears[1]];
            var levelTurbo = multTears[shuffledTears[2]];

            rightDetails[0].color = UpgradeItemUI.GetColorByTear(levelMotor);
            rightDetails[1].color = UpgradeItemUI.GetColorByTear(levelWheels);
            rightDetails[2].color = UpgradeItemUI.GetColorByTear(levelTurbo);
        }
    }

    Sprite getDetailSprite(TypeDetail type, int tear) {
        // Builds a Resources path of the form Details/<type>_<tear>, e.g. Details/Motor_2 for a
        // type named Motor and tear 2.
        string detailName = type.ToString() + "_" + tear;
        string spriteFilePath = "Details" + "/" + detailName;
        Sprite sprite = (Sprite)Resources.Load(spriteFilePath, typeof(Sprite));

        return sprite;
    }
}
