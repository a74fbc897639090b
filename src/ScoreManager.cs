/*
 * Tracks the current race's score, time and counters in a static Instance and exposes them through
 * static getters that return 0 when there is no instance. While the race is ready, not finished
 * and has a target car, each frame turns the car's travelled distance into points and advances
 * race time. The time display is then refreshed, and the race ends with TimeOver once a nonzero
 * time limit is exceeded. In a campaign, non-checkpoint score is clamped to the third cup's
 * target, and reaching that target completes the race.
 */
using UnityEngine;

public class ScoreManager : TimerAudio
{
    public const float MinScoreSpeed = 100;
    public static ScoreManager Instance;

    public static int Score
    {
        get { return Instance == null ? 0 : Instance.score; }
    }

    public static float DistanceTraveled
    {
        get { return Instance == null ? 0 : Instance.distanceTraveled; }
    }

    public static float SpeedBonusTime
    {
        get { return Instance == null ? 0 : Instance.speedBonusTime; }
    }

    public static float OppositeBonusTime
    {
        get { return Instance == null ? 0 : Instance.oppositeBonusTime; }
    }

    public static float RaceTime
    {
        get { return Instance == null ? 0 : Instance.raceTime; }
    }

    public static int CurrentCheckpointIndex
    {
        get { return Instance == null ? 0 : Instance.currentCheckPointsCounter; }
    }

    /// <summary>
    /// A time limit of 0 means no limit.
    /// </summary>
    public static bool IsRaceOver
    {
        get { return raceTimeLimit != 0 && Instance.raceTime > raceTimeLimit; }
    }

    public RaceResult result;
    private CarController car;

    /// <summary>
    /// Static and taken from the race config in Awake; AddRaceTime extends it.
    /// </summary>
    private static float raceTimeLimit;

    private int score;
    private float raceTime;
    private float distanceTraveled;
    private float speedBonusTime;
    private float oppositeBonusTime;
    private int campainTargetScore;
    private int currentCheckPointsCounter;
    private float timeFromLastScoreUpdate;
    private GameType currentType;
    /// <summary>
    /// Carries the fractional points left between frames so that small earnings add up; each Awake
    /// resets it.
    /// </summary>
    private static float scoreSum;

    public static float NormalizedRaceTime
    {
        get { return Instance.raceTime / raceTimeLimit; }
    }

    public static void NewResult()
    {
        if (Instance != null)
        {
            Instance.result = new RaceResult(Score, DistanceTraveled, InGameBonusesManager.TotalOvertakes, SpeedBonusTime, OppositeBonusTime, CurrentCheckpointIndex);
        }
    }

    /// <summary>
    /// Checkpoint races rank by checkpoints passed, all other types by points.
    /// </summary>
    public static int GetActualScore()
    {
        if (Instance != null)
        {
            switch (Instance.currentType)
            {
                case GameType.Checkpoint:
                    return CurrentCheckpointIndex;
                default:
                    return Score;
            }
        }

        return 0;
    }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        scoreSum = 0;
        currentType = RaceManager.Config.GameType;
        raceTimeLimit = RaceManager.Config.timeLimit;

        if (CampainManager.Instance.IsACampain)
        {
            // Index 2 picks the third cup of the current quest; its ScoreToWin is the cap that
            // AddScore applies.
            campainTargetScore = GameData.Instance.GameDataBase.ChaptersCampain[CampainManager.Instance.CurrentChapter].QuestCampain[CampainManager.Instance.CurrentQuest].Cups[2].ScoreToWin;
        }
    }

    public static void SetTarget(CarController car)
    {
        if (Instance != null)
        {
            Instance.car = car;
        }
    }

    public static void AddRaceTime(float time)
    {
        Debug.Log("ADD TIME");
        raceTimeLimit += time;
    }

    public static void SetCarCounters(float distanceTraveled, float speedBonusTime, float oppositeBonusTime)
    {
        if (Instance != null)
        {
            Instance.distanceTraveled = distanceTraveled;
            Instance.speedBonusTime = speedBonusTime;
            Instance.oppositeBonusTime = oppositeBonusTime;
        }
    }

    public static void AddScore(int score)
    {
        if (Instance != null)
        {
            Instance.score += score;

            if (CampainManager.Instance.IsACampain)
            {
                // Checkpoint races are never clamped or completed by score.
                if (RaceManager.Config.GameType != GameType.Checkpoint)
                {
                    if (Instance.score > Instance.campainTargetScore)
                    {
                        Instance.score = Instance.campainTargetScore;
                    }

                    if (Instance.score == Instance.campainTargetScore)
                    {
                        RaceManager.CompleteRace();
                    }
                }
            }
        }
    }

    protected override void Update()
    {
        CheckAudioTimer();
        // The timer and the UI update outside this block, so the time-over check still runs while
        // scoring is paused.
        if (RaceManager.ReadyToPlay && !RaceManager.RaceFinished && car != null)
        {
            updateScore();
            updateRaceTime();
        }

        updateTimeUI();
        base.Update();
    }

    private void CheckAudioTimer()
    {
        // Timer, inherited from TimerAudio, holds the remaining time before base.Update runs; it
        // goes negative once the limit is passed.
        Timer = raceTimeLimit - raceTime;
    }

    private void updateTimeUI()
    {
        if (currentType == GameType.Time || currentType == GameType.Checkpoint)
        {
            // Shown in milliseconds, truncated toward zero.
            InGameUI.SetRaceTimeLeft((int) (Timer * 1000f));
        }

        if (raceTimeLimit != 0 && raceTime > raceTimeLimit)
        {
            InGameUI.SetRaceTimeLeft(0);
            RaceManager.RaceOver(GameOverType.TimeOver);
        }
    }

    public void updateCheckPoint()
    {
        currentCheckPointsCounter++;
    }

    private void updateRaceTime()
    {
        raceTime += Time.deltaTime;
    }

    private void updateScore()
    {
        int distanceScore = GetScoreFromSpeed(car.SpeedKMH, car.IsOppositeLine, car.CarK, Time.deltaTime, car.DeltaDistance);
        AddScore(distanceScore);
        InGameUI.SetScore(score);
    }

    //>= 60  - 2 очка за метр
    //>= 100  - 4 очка за метр
    //встречка >= 60  - 4 очка за метр
    //встречка >= 100  - 6 очка за метр
    public static int GetScoreFromSpeed(int SpeedKMH, bool isOppositeLine, float carK, float deltaTime, float deltaMeters)
    {
        // Distance is scaled by the car's CarK before the per-metre rate applies.
        float distance = deltaMeters * carK;
        float pointsPerMetr = 0;
        // Below 60 km/h no points are earned.
        if (SpeedKMH >= 60 && SpeedKMH < 100)
        {
            if (isOppositeLine)
            {
                pointsPerMetr = 4;
            }
            else
            {
                pointsPerMetr = 2;
            }
        }

        if (SpeedKMH >= 100)
        {
            if (isOppositeLine)
            {
                pointsPerMetr = 6;
            }
            else
            {
                pointsPerMetr = 4;
            }
        }

        // Only whole points are returned and the remainder is kept in scoreSum; for example, 0.3 m
        // at 100 km/h in the own lane with CarK 1 adds 1.2, returns 1 and keeps 0.2 for the next
        // call.
        scoreSum += distance * pointsPerMetr;
        int score = (int)scoreSum;
        scoreSum -= score;
        return score;

    }
}
