/*
 * Shows the race goal panel that fits the current race. Start reads the game type and whether a
 * tournament or campaign is active, shows one of four containers, and loads either the best score
 * or the campaign quest data. Update then refreshes only the chosen panel each frame: tournament
 * scores, best-score distance, or campaign cup progress. In campaign races, currentQuestIndex
 * tracks which cup is being chased and moves forward as its target is passed, which swaps the cup
 * sprite. A one-second request window after each swap freezes the fill bar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class RaceGoalUI : MonoBehaviour
{
    [SerializeField] private GameObject containerBestScore;
    [SerializeField] private GameObject containerCheckpoints;
    [SerializeField] private GameObject containerTime;
    [SerializeField] private GameObject containerTournament;

    [Header("Best score goal")]
    [SerializeField] private Text bestScoreField;
    [SerializeField] private GameObject newRecordMarker;

    [Header("Career time")]
    [SerializeField] private Image[] cupTopImages;
    [SerializeField] private Animator[] cupAnimators;
    [SerializeField] private Text careerTimeScoreField;
    [SerializeField] private Text careerTimeCarK;
    [SerializeField] private Text careerTimeTargetScore;

    [Header("Career checkpoints")]
    [SerializeField] private Image[] cupTopImagesCheckpoints;
    [SerializeField] private RectTransform checkpointsProgressRt;
    [SerializeField] private Image checkpointsProgressImage;
    [SerializeField] private Animator cupAnimatorTimeCheckpoints;
    [SerializeField] private Text percentageField;
    [SerializeField] private Text checkpointsValueField;
    [SerializeField] private Animator checkPointAnimator;


    [Header("Tournament score")]
    [SerializeField] private Text opponentScoreField;
    [SerializeField] private Text opponentCarXField;
    [SerializeField] private Text myScoreField;
    [SerializeField] private Text myCarXField;

    [SerializeField] private Sprite[] careerCupsSprites;

    //local
    bool isTournament, isCamp;
    /// <summary>
    /// Cached in Start so Update does not read the race config each frame.
    /// </summary>
    GameType gType;


    /// <summary>
    /// The current campaign quest, found by chapter and quest index. Its Cups give the targets and
    /// its checkpoint config gives the checkpoint distances.
    /// </summary>
    QuestCampain questData;


    /// <summary>
    /// Index of the cup now being chased. It only moves forward, at most one step per frame.
    /// </summary>
    int currentQuestIndex;
    int bestScore;
    bool bestScoreHasBeenReached;

    int prevCheckpointIndex;

    /// <summary>
    /// Seconds left, in unscaled time, before checkpoint progress is redrawn after a checkpoint is
    /// passed.
    /// </summary>
    float waitTime = 0;
    /// <summary>
    /// Stays true for one second after a cup icon change. While it is set, the cup fill bars are
    /// not updated.
    /// </summary>
    bool updateQuestIconRequest;
    float updateQuestIconRequestTimer;
    void Start()
    {
        gType = RaceManager.Config.GameType;

        isCamp = CampainManager.Instance.IsACampain;

        switch (gType)
        {
            case GameType.Checkpoint:
                break;
            case GameType.Endless:
                break;
            case GameType.Time:
                break;
        }

        isTournament = TournamentController.Instance.IsActiveTournament;

        // Tournaments take priority. Outside tournaments, normal races show the best score, and
        // campaign races show the checkpoint or time panel that matches the game type.
        containerBestScore.SetActive(!isCamp && !isTournament);
        containerCheckpoints.SetActive(isCamp && gType == GameType.Checkpoint && !isTournament);
        containerTime.SetActive(isCamp && gType == GameType.Time && !isTournament);
        containerTournament.SetActive(isTournament);

        if (!isCamp)
        {
            bestScore = ProfileData.Instance.PlayerData.GetBestScore(RaceManager.Config.GameType, RaceManager.Config.Mode);
            bestScoreField.text = bestScore.ToString();
            newRecordMarker.SetActive(false);
        }
        else
        {
            questData = GameData.Instance.GameDataBase.ChaptersCampain[CampainManager.Instance.CurrentChapter].QuestCampain[CampainManager.Instance.CurrentQuest];
            currentQuestIndex = 0;
            updateQuestIcon();
            if (RaceManager.Config.GameType == GameType.Checkpoint)
            {
                updateCheckpointsField(0);
            }
            // The car's Stars value is displayed as its rating, with two decimals.
            careerTimeCarK.text = ProfileData.CurrentCar.Stars.ToString("0.00");

            updateCampainTargetScore();
        }



        if (isTournament)
        {
            opponentCarXField.text = TournamentRaceManager.RecordForReading.carK.ToString("00.00");
            myCarXField.text = ProfileData.CurrentCar.Stars.ToString("00.00");
        }
    }


    /// <summary>
    /// Shows the current cup target as "/2500", to sit after the live score text.
    /// </summary>
    private void updateCampainTargetScore()
    {
        careerTimeTargetScore.text = "/" + questData.Cups[currentQuestIndex].ScoreToWin;
    }



    void Update()
    {
        // The opponent score is looked up at the current normalized race time, so both scores are
        // compared at the same point in the race.
        if (isTournament)
        {
            opponentScoreField.text = TournamentRaceManager.GetOpponentScore(ScoreManager.NormalizedRaceTime).ToString();
            myScoreField.text = ScoreManager.Score.ToString();
        }
        else if (isCamp)
        {
            switch (gType)
            {
                case GameType.Checkpoint:
                    campainCheckpointsBehaviour();
                    break;
                case GameType.Time:
                    campainTimeBehaviour();
                    break;
            }

            if (updateQuestIconRequest)
            {
                if (updateQuestIconRequestTimer > 0)
                {
                    updateQuestIconRequestTimer -= Time.unscaledDeltaTime;
                }
                else
                {
                    updateQuestIconRequest = false;
                }
            }
        }
        else
        {
            // Shows how far the player is from the stored best. With a best of 1000, a score of
            // 700 shows 300, and 1200 shows +200. The new-record marker switches on once, the
            // first time the best is exceeded.
            int scoreToBestScore = ScoreManager.Score;

            if (scoreToBestScore > bestScore)
            {
                if (!bestScoreHasBeenReached)
                {
                    bestScoreHasBeenReached = true;
                    newRecordMarker.SetActive(true);
                }

                bestScoreField.text = string.Format("+{0}", scoreToBestScore - bestScore);
            }
            else
            {
                bestScoreField.text = string.Format("{0}", bestScore - scoreToBestScore);
            }

        }
    }

    /// <summary>
    /// During the one-second pause after a checkpoint, only cup progress updates. The progress dial
    /// resumes once waitTime runs out. prevCheckpointIndex is updated every frame.
    /// </summary>
    private void campainCheckpointsBehaviour()
    {
        if(waitTime > 0)
        {
            waitTime -= Time.unscaledDeltaTime;
        }

        int currentPoint = ScoreManager.CurrentCheckpointIndex;

        if (waitTime <=0)
        {
            updateCheckpointProgress(currentPoint);
        }
        updateCheckpointsCupsProgress(currentPoint);

        prevCheckpointIndex = currentPoint;
    }


    /// <summary>
    /// A new checkpoint index fires the animation, starts the one-second pause and updates the
    /// count text. Otherwise the dial shows progress between the previous and the next checkpoint.
    /// With distances [500, 1200], index 1 and 850 travelled, the progress is (850-500)/700 = 0.5.
    /// That gives a rotation of 102.5 degrees and the text 50%. Past the last checkpoint the dial
    /// is left as it was.
    /// </summary>
    private void updateCheckpointProgress(int currentPoint)
    {
        if (currentPoint != prevCheckpointIndex)
        {
            checkPointAnimator.SetTrigger("go");
            waitTime = 1f;
            updateCheckpointsField(currentPoint);
        }
        if (waitTime <=0)
        {
            if (currentPoint < questData.CheckPointConfig.CheckPointDistance.Length)
            {
                float d = ScoreManager.DistanceTraveled;

                float leftLimit = 0;
                if (currentPoint > 0)
                {
                    leftLimit = questData.CheckPointConfig.CheckPointDistance[currentPoint - 1];
                }

                float rightLimit = questData.CheckPointConfig.CheckPointDistance[currentPoint];

                float prog = Mathf.Clamp01((d - leftLimit) / (rightLimit - leftLimit));

                // The fill switches from 0.6 to full once progress reaches 40%.
                checkpointsProgressImage.fillAmount = prog < 0.4f ? 0.6f : 1;

                checkpointsProgressRt.eulerAngles = new Vector3(0, 0, Mathf.Lerp(205f, 0f, prog));

                percentageField.text = string.Format("{0}%", Mathf.CeilToInt(prog * 100));
            }
        }
    }

    /// <summary>
    /// In checkpoint races a cup's ScoreToWin is a checkpoint count, so ScoreToWin - 1 indexes the
    /// distance array. A target of 4 means the distance at index 3. Travelling past that distance
    /// moves on to the next cup, unless this is the last one.
    /// </summary>
    private void updateCheckpointsCupsProgress(int currentPoint)
    {
        if(ScoreManager.DistanceTraveled > questData.CheckPointConfig.CheckPointDistance[questData.Cups[currentQuestIndex].ScoreToWin - 1])
        {
            if (currentQuestIndex < questData.Cups.Length - 1)
            {
                currentQuestIndex++;
                updateQuestIcon(true);
                Debug.Log("update current quest to " + currentQuestIndex +" " + ScoreManager.Score);
            }
        }

        float leftLimit = 0;
        if (currentQuestIndex > 0)
        {
            leftLimit = questData.CheckPointConfig.CheckPointDistance[questData.Cups[currentQuestIndex - 1].ScoreToWin - 1];
        }

        // The bar is measured between the previous cup's checkpoint distance and the current one.
        // Mathf.Lerp clamps its t, so the fill stays between 0.1 and 0.9 even outside that range.
        float rightLimit = questData.CheckPointConfig.CheckPointDistance[questData.Cups[currentQuestIndex].ScoreToWin - 1];

        float dScore = ScoreManager.DistanceTraveled - leftLimit;

        float progress = (dScore) / (rightLimit - leftLimit);

        if (!updateQuestIconRequest)
        {
            cupTopImagesCheckpoints[2].fillAmount = cupTopImagesCheckpoints[0].fillAmount = Mathf.Lerp(0.1f, 0.9f, progress);
        }
    }

    /// <summary>
    /// Shows checkpoints passed out of the total, such as 2/5.
    /// </summary>
    private void updateCheckpointsField(int currentPoint)
    {
        checkpointsValueField.text = string.Format("{0}/{1}", currentPoint, questData.CheckPointConfig.CheckPointDistance.Length);
    }

    /// <summary>
    /// Cups are score targets here. Going strictly above the current target moves to the next cup
    /// and updates the target text. For example, with targets [1000, 2500, 5000] and a score of
    /// 1800 at index 1, progress is (1800-1000)/1500 ≈ 0.53, so the fill is about 0.53.
    /// </summary>
    private void campainTimeBehaviour()
    {
        if (ScoreManager.Score > questData.Cups[currentQuestIndex].ScoreToWin)
        {
            if (currentQuestIndex < questData.Cups.Length - 1)
            {
                currentQuestIndex++;
                updateQuestIcon(true);
                Debug.Log("update current quest to " + currentQuestIndex +" " + ScoreManager.Score);

                updateCampainTargetScore();
            }
        }

        int leftLimit = 0;
        if (currentQuestIndex > 0)
        {
            leftLimit = questData.Cups[currentQuestIndex - 1].ScoreToWin;
        }

        int rightLimit = questData.Cups[currentQuestIndex].ScoreToWin;

        int dScore = ScoreManager.Score - leftLimit;

        // The cast to float keeps the division from truncating to 0 or 1.
        float progress = (dScore) / (float)(rightLimit - leftLimit);

        if (!updateQuestIconRequest)
        {
            cupTopImages[2].fillAmount = cupTopImages[0].fillAmount = Mathf.Lerp(0.1f, 0.9f, progress);
        }

        careerTimeScoreField.text = ScoreManager.Score.ToString();
    }

    /// <summary>
    /// Gives every cup image for the current mode the sprite of the current cup. Animated calls
    /// also trigger cupAnimators in both modes. Each call opens the one-second fill freeze that
    /// Update counts down.
    /// </summary>
    private void updateQuestIcon(bool withAnimation = false)
    {
        foreach(Image img in gType == GameType.Checkpoint ? cupTopImagesCheckpoints : cupTopImages)
        {
            img.sprite = careerCupsSprites[currentQuestIndex];
        }

        if (withAnimation)
        {
            foreach (Animator anim in cupAnimators)
            {
                anim.SetTrigger("go");
            }
        }

        updateQuestIconRequest = true;
        updateQuestIconRequestTimer = 1;

    }
}
