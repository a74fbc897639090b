/*
 * Keeps the race setup in static properties that SetGameMode, SetCheckPointData and SetCardConfig
 * must fill before this component's Awake reads them. Awake resets the per-race counters and, for
 * Checkpoint or Cards games, creates that mode's manager from Resources. Start waits for the road
 * and then shows the countdown that sets ReadyToPlay. RaceOver, CompleteRace, ContinueRace and
 * OnPlayerCrash move the race between playing, a single save-me offer and the finish screen.
 */
using System;
using UnityEngine;

[Serializable]
public struct RaceConfig
{
    public GameType GameType;
    public TrafficMode Mode;
    public TrackType Track;
    public float timeLimit;
    public int lives;

    public RaceConfig(GameType type, TrafficMode mode, TrackType track, float timeLimit, int lives)
    {
        this.GameType = type;
        this.Mode = mode;
        this.timeLimit = timeLimit;
        this.lives = lives;
        this.Track = track;
    }
}

[Serializable]
public struct CheckPointConfig
{
    public float[] CheckPointDistance;
    public float[] CheckPointTime;

    public CheckPointConfig(float[] checkPointDistance, float[] checkPointTime)
    {
        this.CheckPointDistance = checkPointDistance;
        this.CheckPointTime = checkPointTime;
    }
}

[Serializable]
public struct CardConfig
{
    public TrafficCardType CardType;
    public int PenaltyTime;
    public int ConditionValue;
    public float MinDistance;
    public float MaxDistance;

    public CardConfig(TrafficCardType cardType, int penaltyTime, int conditionValue, float minDictance, float maxDistance)
    {
        this.CardType = cardType;
        this.PenaltyTime = penaltyTime;
        this.ConditionValue = conditionValue;
        this.MinDistance = minDictance;
        this.MaxDistance = maxDistance;
    }
}

public class RaceManager : MonoBehaviour
{
    public static bool ReadyToStart
    {
        // True once RoadManager reports it is initialized; PoliceBotController also waits on this.
        get { return RoadManager.Initialized; }
    }

    public static bool ReadyToPlay = false;

    public static bool RaceFinished { get; private set; }

    public static int SaveMeUsesNumber { get; private set; }
    private static int livesUsed = 0;

    public static RaceConfig Config { get; private set; }
    public static CheckPointConfig CheckPointData { get; private set; }
    public static CardConfig[] CardConfig { get; private set; }

    private void Awake()
    {
        // Static values survive scene loads, so each race resets them here.
        ReadyToPlay = false;
        RaceFinished = false;
        SaveMeUsesNumber = 0;
        livesUsed = 0;
        if (Config.GameType == GameType.Checkpoint)
        {
            var prefab = Resources.Load<CheckpointMode>("Modes/CheckPointMode/CheckPointManager");
            var cpMode = Instantiate(prefab);
            var cpPerfab = Resources.Load<CheckPoint>("Modes/CheckPointMode/CheckPoint");
            cpMode.checkPoint = Instantiate(cpPerfab);
        }

        if (Config.GameType == GameType.Cards)
        {
            var prefab = Resources.Load<CardMode>("Modes/CardMode/CardManager");
            var cardMode = Instantiate(prefab);
            var cardPerfab = Resources.Load<DistanceInspector>("Modes/CardMode/Card");

            // One card object per CardConfig entry, each given its own entry as Data.
            cardMode.Cards = new Card[CardConfig.Length];

            for (int i = 0; i < CardConfig.Length; i++)
            {
                cardMode.Cards[i] = Instantiate(cardPerfab).GetComponentInChildren<Card>();
                cardMode.Cards[i].Data = CardConfig[i];
                var color = Color.white;
                // The first three cards get red, green and blue emission; any card from the fourth
                // on stays white.
                switch (i)
                {
                    case 0:
                        color = Color.red;
                        break;
                    case 1:
                        color = Color.green;
                        break;
                    case 2:
                        color = Color.blue;
                        break;
                }

                cardMode.Cards[i].GetComponent<Renderer>().material.SetColor("_Emission", color);
            }
        }
    }

    System.Collections.IEnumerator Start()
    {
        while (!ReadyToStart)
        {
            yield return null;
        }

        // One second's pause after the road is ready, then the countdown; its callback is what
        // sets ReadyToPlay.
        yield return new WaitForSeconds(1f);
        InGameUI.ShowTimer(() => { ReadyToPlay = true; });
    }

    public static void SetGameMode(RaceConfig config)
    {
        RaceManager.Config = config;
        // Also tells traffic whether to run in both directions.
        TrafficManager.WithTwoDirections = RaceManager.Config.Mode == TrafficMode.TwoDirections;
    }

    public static void SetCheckPointData(CheckPointConfig data)
    {
        CheckPointData = data;
    }

    public static void SetCardConfig(CardConfig[] config)
    {
        CardConfig = config;
    }

    public static void RaceOver(GameOverType gameOverType)
    {
        // Records a result on every call, before the finished check, unlike CompleteRace.
        ScoreManager.NewResult();
        if (RaceFinished)
            return;
        RaceFinished = true;
        // Save-me appears at most once per race and never in an active tournament; a RaceOver
        // after ContinueRace goes straight to the finish UI.
        if (SaveMeUsesNumber < 1 && !TournamentController.Instance.IsActiveTournament)
        {
            SaveMeUsesNumber++;
            InGameUI.ShowSaveMe(gameOverType);
        }
        else
        {
            FinishUICreator.FinishShow();
        }
    }

    public static void CompleteRace()
    {
        if (RaceFinished)
            return;
        ScoreManager.NewResult();
        RaceFinished = true;
        FinishUICreator.FinishShow();
    }

    public static void ContinueRace()
    {
        // Save-me adds time only in Time and Checkpoint modes.
        if (Config.GameType == GameType.Time || Config.GameType == GameType.Checkpoint)
            ScoreManager.AddRaceTime(GameData.Instance.GameDataBase.SaveMeAddTime);
        // Clearing RaceFinished lets a later RaceOver or CompleteRace run again.
        RaceFinished = false;
        CarController.Player.Respawn(true);
    }

    /// <summary>
    /// With lives at 0 or below the player always respawns. Otherwise the player respawns until
    /// the crashes reach lives, so lives = 3 ends on the third crash.
    /// </summary>
    public static void OnPlayerCrash()
    {
        livesUsed++;
        if (Config.lives > 0)
        {
            if (Config.lives <= livesUsed)
                RaceManager.RaceOver(GameOverType.Crash);
            else
                CarController.Player.WaitAndRespawn();
        }
        else
        {
            CarController.Player.WaitAndRespawn();
        }

        // The crash sound plays whether the player respawns or the race ends.
        AudioController.CarCrashSound();
    }
}
