/*
 * Fills one leaderboard row from either entry type; both overloads pass the same fields to
 * _initialize. When cups are drawn, places 1 to 3 show a cup sprite instead of a number. The cup
 * sprites are loaded from Resources and cached in static fields shared by all rows. The player's
 * own row gets a highlight sprite from LeaderboardController.Instance when it exists, and
 * otherwise from the tournament leaderboard panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardTableRow : MonoBehaviour {

    public static RectTransform MineRow;
    private static Sprite FirstPlace;
    private static Sprite SecondPlace;
    private static Sprite ThirdPlace;

    [SerializeField]
    private Image cup;
    [SerializeField]
    private Text place;
    [SerializeField]
    private Text username;
    [SerializeField]
    private Text score;
    [SerializeField]
    private Image carImage;
    [SerializeField]
    private Text carRating;
    [SerializeField]
    private Image background;

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    public void Initialize(LeaderboardScoreData data, int palceNumber, bool isMine, bool drawCups = true) {
        _initialize(data.Username, data.CarRating, data.CarId, data.Score, palceNumber, isMine, drawCups);
    }
    public void Initialize(T_LeaderboardScoreData data, int palceNumber, bool isMine, bool drawCups = true) {
        _initialize(data.Username, data.CarRating, data.CarId, data.Score, palceNumber, isMine, drawCups);
    }

    private void _initialize(string usernameValue, float carRatingValue, int carIdValue, int scoreValue, int palceNumber, bool isMine, bool drawCups = true) {
        if (drawCups) {
            // Each cup sprite loads on first use and is then reused by every row. A null result is
            // loaded again on the next call.
            if (FirstPlace == null) FirstPlace = Resources.Load<Sprite>("UI/Leaderboard/FirstPlace");
            if (SecondPlace == null) SecondPlace = Resources.Load<Sprite>("UI/Leaderboard/SecondPlace");
            if (ThirdPlace == null) ThirdPlace = Resources.Load<Sprite>("UI/Leaderboard/ThirdPlace");
            // Any other place, including 0 or a negative value, shows the number and hides the
            // cup.
            switch (palceNumber) {
                case 1:
                    place.gameObject.SetActive(false);
                    cup.gameObject.SetActive(true);
                    cup.sprite = FirstPlace;
                    break;
                case 2:
                    place.gameObject.SetActive(false);
                    cup.gameObject.SetActive(true);
                    cup.sprite = SecondPlace;
                    break;
                case 3:
                    place.gameObject.SetActive(false);
                    cup.gameObject.SetActive(true);
                    cup.sprite = ThirdPlace;
                    break;
                default:
                    place.gameObject.SetActive(true);
                    place.text = palceNumber.ToString();
                    cup.gameObject.SetActive(false);
                    break;
            }
        } else {
            place.gameObject.SetActive(true);
            place.text = palceNumber.ToString();
            cup.gameObject.SetActive(false);
        }

        username.text = usernameValue;
        // The rating is shown with two decimals, so 4.5 becomes 4.50.
        carRating.text = carRatingValue.ToString("0.00");
        score.text = scoreValue.ToString();
        Automobile car = GameData.Instance.GameDataBase.GetCarById(carIdValue);
        // The icon path is built from the car's NameId, looked up by id in the game database.
        carImage.sprite = Resources.Load<Sprite>("Cars/Icons/" + car.NameId);
        // Rows that are not the player's clear the override, so a reused row drops an earlier
        // highlight.
        if (LeaderboardController.Instance != null) background.overrideSprite = isMine ? LeaderboardController.Instance.activeStrip : null;
        else background.overrideSprite = isMine ? TournamentLeaderboard.TournamentLeaderboardPanel.ActiveStrip : null;

        // The row is activated only after all its fields are set.
        gameObject.SetActive(true);
    }

}
