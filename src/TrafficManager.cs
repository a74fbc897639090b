/*
 * Spawns and steers traffic on four lanes. Awake builds the lanes and their neighbour links, and
 * Start separates the cortege, truck and police bots from the pooled bots and deactivates the
 * whole pool. Every frame, Update ticks each pooled bot and lane. Once the race runs, it raises
 * the bot target with player speed, activates a pooled bot into the least-filled free lane on a
 * timer, and periodically moves a random bot to a neighbouring lane. Static entry points spawn
 * special bots, replay recorded bots, or remove and deactivate bots through the Instance set in
 * Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrafficManager : MonoBehaviour
{
    /// <summary>
    /// When true, special bots spawn only in lanes 2 and 3, and regular or cortege bots in lanes 0
    /// and 1 get a fixed speed of 40.
    /// </summary>
    public static bool WithTwoDirections;
    
	public static TrafficManager Instance;
    
    private BotController[] botsPool;
    private List<CortegeBotController> cortegeBots;
    private TruckBotController truckBot;
    private PoliceBotController policeBot;
    public List<BotController> activeBots;
    public RoadLineInfo[] linesInfo;
    /// <summary>
    /// Recomputed every running frame by updateTargetBotsNumber; activation stops once activeBots
    /// reaches it.
    /// </summary>
    private int targetBotsNumber = 10;

    /// <summary>
    /// Bounds of the random wait between automatic lane changes, drawn again on every
    /// changeCarLine.
    /// </summary>
    private float changeLineEachNSecondsMin = 2.1f;
    private float changeLineEachNSecondsMax = 3.5f;

    private float botActivationPeriod = 1;

    public bool IsPoliceTime = false;


    public PoliceAI PoliceAI;
    /// <summary>
    /// Activates PoliceAI after a random whole 10 to 29 seconds, since the integer Random.Range
    /// excludes its upper bound.
    /// </summary>
    public void GeneratePoliceTime()
    {
        int time = UnityEngine.Random.Range(10, 30);
        TimerToPolice = StartCoroutine(TimeToPolice(time));
    }

    IEnumerator TimeToPolice(int val)
    {
        yield return new WaitForSeconds(val);
        if (PoliceAI != null)
        {
            PoliceAI.gameObject.SetActive(true);
        }
    }

    private float changeLineTimer;
    /// <summary>
    /// When set, Update skips automatic activation and lane changes, and initializeBot skips
    /// spacing behind the lane's previous car, so recorded bots land at their exact positions.
    /// </summary>
    private bool tournamentTrafficActive;

    private Coroutine TimerToPolice;
    private void Awake()
    {
        Instance = this;
		botsPool = FindObjectsOfType<BotController>();

		// Lanes at x -5.5 and -2 get direction -1 in two-direction mode; lanes at 2 and 5.5 always
		// get +1.
		linesInfo = new RoadLineInfo[4];
		linesInfo[0] = new RoadLineInfo(RaceManager.Config.Mode == TrafficMode.TwoDirections ? -1 : 1, -5.5f) ;
		linesInfo[1] = new RoadLineInfo(RaceManager.Config.Mode == TrafficMode.TwoDirections ? -1 : 1, -2);
		linesInfo[2] = new RoadLineInfo(+1, 2);
		linesInfo[3] = new RoadLineInfo(+1, 5.5f);

		// Lane 0 gets no left neighbour and lane 3 no right neighbour here.
		linesInfo[0].rightLine = linesInfo[1];
		linesInfo[1].leftLine = linesInfo[0]; linesInfo[1].rightLine = linesInfo[2];
		linesInfo[2].leftLine = linesInfo[1]; linesInfo[2].rightLine = linesInfo[3];
		linesInfo[3].leftLine = linesInfo[2];
    }

    /// <summary>
    /// Order matters: findSpecialBots reads the pool filled in Awake, and the pool is deactivated
    /// before anything spawns; playerCars is only filled once ReadyToStart, the same flag that
    /// gates spawning in Update.
    /// </summary>
    IEnumerator Start()
	{
		findSpecialBots ();
		disableAllBots ();
		initializeActiveBots ();

		changeLineTimer = changeLineEachNSecondsMax;

        while (!RaceManager.ReadyToStart)
        {
            yield return null;
        }

        generatePlayerCars();
    }

    private void generatePlayerCars()
    {
        playerCars = FindObjectsOfType<CarController>();
    }

    private void findSpecialBots()
	{
		cortegeBots = new List<CortegeBotController> ();
		foreach (BotController bot in botsPool)
		{
			if (bot.IsCortegeBot)
			{
				cortegeBots.Add (bot as CortegeBotController);
			}
		}

        // Ascending cortegeIndex, so spawnCortege places them in that order, each 8 units further
        // ahead.
        cortegeBots.Sort((CortegeBotController x, CortegeBotController y) => { return x.cortegeIndex - y.cortegeIndex; });

        // The true argument includes inactive children, so these bots are found under this object
        // even while disabled.
        truckBot = transform.GetComponentInChildren<TruckBotController>(true);
        policeBot = transform.GetComponentInChildren<PoliceBotController>(true);
	}

	public void disableAllBots()
	{
		foreach (BotController bot in botsPool)
		{
			bot.SetBotActive (false);
		}
	}

	private void initializeActiveBots()
	{
		activeBots = new List<BotController> (32);
	}

	private float botActivationTimer = 0;
	private float timeImpact;
    private bool[] readyLines = new bool[4];
    private CarController[] playerCars;

    /// <summary>
    /// Wraps around: with 5 pooled bots, index 4 goes to 0.
    /// </summary>
    private int getNextBotIndex(int botIndex)
	{
		botIndex++;
		if(botIndex >= botsPool.Length)
		{
			botIndex = 0;
		}
		return botIndex;
	}
    
	/// <summary>
	/// Deactivates every cortege bot and clears the cortege flag on every lane so
	/// getLineForBotSpawning can use those lanes again, then reports the event finished.
	/// </summary>
	public static void DeactivateCortege()
	{
		foreach(CortegeBotController bot in Instance.cortegeBots)
		{
			DeactivateBot (bot);
		}

		foreach(RoadLineInfo line in Instance.linesInfo)
		{
			line.isCortegeLine = false;
		}
        GameEventsManager.FinishEvent();
    }

	/// <summary>
	/// If the bot was a lane's prevCarController, the lane falls back to its last remaining car, so
	/// later spawn spacing follows that car.
	/// </summary>
	public static void DeactivateBot(BotController bot)
	{
		bot.SetBotActive (false);
		Instance.activeBots.Remove (bot);
		foreach (RoadLineInfo line in Instance.linesInfo)
		{
			line.allCars.Remove (bot);
			if (line.prevCarController == bot)
			{
				line.prevCarController = line.getLastCar ();
			}
		}
	}

	/// <summary>
	/// Tries the right neighbour first, then the left; targetDirection 1 allows only right, -1 only
	/// left, and 0 either. If neither fits and the lane direction is positive, every list entry
	/// from the end back to the bot itself gets max speed bot speed + 50, e.g. 60 gives 110.
	/// </summary>
	public static void RequestToChangeLine(BotController bot, bool withWaiting = true, int targetDirection = 0)
	{
        if (bot.isChangingLine) return;
        if (bot.IsCortegeBot) return;
        RoadLineInfo curLine = bot.currentLine;
		if (curLine == null) return;
		if ((targetDirection == 0 || targetDirection == 1) && curLine.isLineOkayForChange(bot, Instance.playerCars, curLine.rightLine, false))
		{
			Instance.changeCarLine (bot, curLine, curLine.rightLine, withWaiting);
			return;
		}
		else if ((targetDirection == 0 || targetDirection == -1) && curLine.isLineOkayForChange(bot, Instance.playerCars, curLine.leftLine, false))
		{
			Instance.changeCarLine (bot, curLine, curLine.leftLine, withWaiting);
			return;
		}
		else
		{
			if (bot.currentLine.direction > 0)
			{
				int carsNum = bot.currentLine.allCars.Count;
				float speed = bot.speed;
				for (int i = carsNum - 1; i >= 0; i--)
				{
                    BotController car = bot.currentLine.allCars[i];
					car.setMaxSpeed(speed + 50);
					if (car == bot) break;
				}
			}
		}
	}

	/// <summary>
	/// Bots and lanes are ticked even before the race starts and after it ends; only spawning, lane
	/// changes and speed checks wait for the race.
	/// </summary>
	private void Update()
	{
        bool enoughSpeedForTraffic = isEnoughSpeedForTraffic();

        foreach (BotController bot in botsPool)
        {
            bot.customUpdate();
        }
        foreach (RoadLineInfo line in linesInfo)
		{
			line.CheckChangingLineBots();
		}

        if (!RaceManager.ReadyToStart || RaceManager.RaceFinished) return;

        updateTargetBotsNumber();

        botActivationTimer += Time.deltaTime;
        // Grows by 0.005 per second, e.g. 0.5 after 100 seconds, shortening botActivationPeriod by
        // that much down to its floor.
        timeImpact += Time.deltaTime * 0.005f;
        
        if (!tournamentTrafficActive)
        {
            // The timer is not reset when another condition fails, so it keeps accumulating and
            // the first frame where all conditions hold activates at once.
            if (botActivationTimer >= botActivationPeriod && enoughSpeedForTraffic && activeBots.Count < targetBotsNumber &&
            activeBots.Count < botsPool.Length)
            {
                botActivationTimer = 0;
                activateBot();
            }

            if (!CarFlasher.IsFlasherActiveStatic)
            {
                changeLineTimer -= Time.deltaTime;
                // Only a successful changeCarLine resets the timer, so after a failed attempt
                // tryToChangeLine runs again every frame.
                if (changeLineTimer <= 0)
                {
                    tryToChangeLine();
                }
            }
        }

        foreach (RoadLineInfo line in linesInfo)
        {
            line.CheckBotsSpeed(playerCars);
        }
    }

	/// <summary>
	/// An active tournament always counts as enough; otherwise the player needs at least 60 km/h.
	/// </summary>
	private static bool isEnoughSpeedForTraffic()
	{
		return TournamentController.Instance.IsActiveTournament || CarController.Player.SpeedKMH >= 60;
	}

	/// <summary>
	/// Only one cortege at a time.
	/// </summary>
	public static bool TryToSpawnCortege()
	{
		if (!CortegeBotController.IsCortegeActive && isEnoughSpeedForTraffic())
		{
			Instance.spawnCortege ();
            return true;
		}
        return false;
    }

	public static bool TryToSpawnTruck()
	{
		if (isEnoughSpeedForTraffic())
		{
			Instance.spawnTruck ();
            return true;
		}
        return false;
    }

    public static bool TryToSpawnPolice()
    {
        if (isEnoughSpeedForTraffic())
        {
            Instance.spawnPolice();
            return true;
        }
        return false;
    }

    private void spawnTruck()
	{
		spawnSpecialBot (truckBot);
	}

    private void spawnPolice()
    {
        spawnSpecialBot(policeBot);
    }

	/// <summary>
	/// A busy bot is ignored. Speed is max(70% of player speed, 30), e.g. 100 gives 70 and 30 gives
	/// 30, and the bot is placed 140 ahead of the player. Unlike initializeBot, it is recorded for
	/// replay even outside tournaments.
	/// </summary>
	private void spawnSpecialBot(BotController bot)
	{
		if (!bot.IsBusy)
		{
			int line = UnityEngine.Random.Range (WithTwoDirections ? 2 : 0, 4);
			bot.SetBotActive (true);

			float speed = Mathf.Max (CarController.Player.SpeedKMH * 0.7f, 30);
			float position = CarController.Player.transform.position.z + 140;

			linesInfo [line].allCars.Add (bot);
			linesInfo [line].prevCarController = bot;
			bot.PlaceRelativeTo (position, linesInfo[line], 0, speed, WithTwoDirections);
			activeBots.Add (bot);
            GameRecorder.AddTrafficBot(bot.carId, speed, line, 0, position);
        }
	}

	private void spawnCortege()
	{
		// Any of the four lanes can be picked, even in two-direction mode.
		int line = UnityEngine.Random.Range (0, 4);
		float distanceBetweenCortegeCars = 0;
		foreach(CortegeBotController bot in cortegeBots)
		{
			bot.SetBotActive (true);

			float speed = Mathf.Max(CarController.Player.SpeedKMH * 0.8f, 30);
			if (WithTwoDirections && line < 2) speed = 40;

			float position = CarController.Player.transform.position.z + 140 + distanceBetweenCortegeCars * 8;

			linesInfo[line].allCars.Add (bot);
			linesInfo[line].prevCarController = bot;
			// Marking the lane keeps getLineForBotSpawning from putting regular bots into it.
			linesInfo[line].isCortegeLine = true;
            bot.PlaceRelativeTo(position, linesInfo[line], 0, speed, WithTwoDirections);
			activeBots.Add (bot);

            GameRecorder.AddTrafficBot(bot.carId, speed, line, 0, position);
            distanceBetweenCortegeCars += 1;
        }
	}

	public static bool TryToSpawnFlasher()
	{
		if(isEnoughSpeedForTraffic())
		{
			// Flasher goes 100 units ahead of the player at a random lane's x and height 0.35.
			Vector3 pos = new Vector3(Instance.linesInfo[UnityEngine.Random.Range(0, Instance.linesInfo.Length)].lineX, 0.35f, CarController.Player.t.position.z + 100);
            FlasherController.Activate(pos);
            return true;
		}
        return false;
	}

    /// <summary>
    /// At 120 km/h the target is 10 + 3 = 13, or (int)11.05 = 11 with a cortege. minPeriod is max(2
    /// - 1.71, 0.35) = 0.35, and the period is clamp(1.6 - 20/60 - timeImpact, 0.35, 5), about 1.27
    /// s at first. At 60 km/h, the floor 1.14 is under the 2.27 s period.
    /// </summary>
    private void updateTargetBotsNumber()
	{
		targetBotsNumber = 10 + (int)(CarController.Player.SpeedKMH / 40);
		if (CortegeBotController.IsCortegeActive)
		{
			targetBotsNumber = (int)(targetBotsNumber * 0.85f);
		}

		float minPeriod = Mathf.Max (2f - CarController.Player.SpeedKMH / 70, 0.35f);
		botActivationPeriod = Mathf.Clamp (1.6f - (CarController.Player.SpeedKMH - 100) / 60 - timeImpact, minPeriod, 5);
	}

	/// <summary>
	/// Starts at a random lane and visits every lane cyclically. In each non-empty lane, it tries
	/// every car once from a random start, checking right before left, and stops at the first
	/// change made.
	/// </summary>
	private void tryToChangeLine()
	{
		int line = UnityEngine.Random.Range(0, linesInfo.Length);

		for(int i = 0; i < linesInfo.Length; i++)
		{
			RoadLineInfo curLine = linesInfo[(line + i) % linesInfo.Length];
			if(curLine.carsNumber > 0)
			{
				int carIndex = UnityEngine.Random.Range(0, curLine.carsNumber);
				int attempts = 0;
				while(true)
				{
                    BotController bot = curLine.allCars[(carIndex + attempts) % curLine.carsNumber];
					if (curLine.isLineOkayForChange(bot, playerCars, curLine.rightLine, true))
					{
						changeCarLine (bot, curLine, curLine.rightLine);
						return;
					}
					else if (curLine.isLineOkayForChange(bot, playerCars, curLine.leftLine, true))
					{
						changeCarLine (bot, curLine, curLine.leftLine);
						return;
					}

					attempts++;
					if(attempts >= curLine.carsNumber)
					{
						break;
					}
				}
			}
		}
	}

	public void changeCarLine(BotController car, RoadLineInfo from, RoadLineInfo to, bool withWaiting = true)
	{
		changeLineTimer = UnityEngine.Random.Range(changeLineEachNSecondsMin, changeLineEachNSecondsMax);

		// Inserts before the first car with a larger z, so a list kept in rising z stays sorted.
		// The car is appended when nothing lies ahead or the lane is empty.
		if (to.carsNumber > 0)
		{
			for(int i = 0; i < to.allCars.Count; i++)
			{
				if (car.transform.position.z < to.allCars[i].transform.position.z)
				{
					to.allCars.Insert (i, car);
					break;
				}
			}
			if(!to.allCars.Contains(car))
			{
				to.allCars.Add(car);
			}
		}
		else
		{
			to.allCars.Add(car);
		}

		car.ChangeLineTo (to, withWaiting);
		to.prevCarController = to.getLastCar ();
	}

	/// <summary>
	/// Debug helper logging each lane's x and its cars' positions.
	/// </summary>
	private void printLines()
	{
		Debug.Log ("BEGIN =======");
		foreach(RoadLineInfo line in linesInfo)
		{
			string list = string.Empty;
			foreach(BotController car in line.allCars)
			{
				list += car.transform.position;
			}
			Debug.Log ("Line " + line.lineX + ": " + list);
		}
	}

	/// <summary>
	/// From a random pool index, steps cyclically at most pool-length times past busy or special
	/// bots. The check is repeated after the loop because the loop can run out without finding a
	/// free bot.
	/// </summary>
	private void activateBot()
	{
		int line = getLineForBotSpawning();
		if(line > -1)
		{
			
			int index = UnityEngine.Random.Range (0, botsPool.Length);
			int attempts = botsPool.Length;
			while(attempts > 0 && (botsPool[index].IsBusy || botsPool[index].IsCortegeBot || botsPool[index].IsTruckBot || botsPool[index].IsPoliceBot))
			{
				attempts--;
				index = getNextBotIndex (index);
			}
			if(!botsPool[index].IsBusy && !botsPool[index].IsCortegeBot && !botsPool[index].IsTruckBot && !botsPool[index].IsPoliceBot)
			{
				int lineMinSpeed = linesInfo [line].MaxCarSpeed;
				// Speed is max(player × 0.5–0.8, lane MaxCarSpeed, 20), clamped to 20–120; e.g.
				// player 150 × 0.6 = 90 beats a lane value of 70.
				float speed = Mathf.Max (CarController.Player.SpeedKMH * UnityEngine.Random.Range(0.5f, 0.8f), lineMinSpeed, 20);
				speed = Mathf.Clamp(speed, 20, 120);
				if (WithTwoDirections && line < 2) speed = 40;
				float position = CarController.Player.transform.position.z + 90;
				initializeBot (position, line, botsPool [index].carId, speed);
			}
		}
	}

	/// <summary>
	/// Outside tournament traffic, pushes the spawn to at least 15 units past the lane's previous
	/// car, e.g. 1090 becomes 1115 behind a car at 1100. The bot is recorded for replay only during
	/// a tournament.
	/// </summary>
	private void initializeBot(float positionZ, int line, int carId, float speed, float randomOffset)
	{
		if(!tournamentTrafficActive && linesInfo[line].prevCarController != null)
		{
			Vector3 trafficBack = linesInfo[line].prevCarController.transform.position + new Vector3(0, 0, 15);
			if (trafficBack.z > positionZ)
			{
				positionZ = trafficBack.z;
			}
		}

		BotController bot = getBotById (carId);
		if(bot != null)
		{
			bot.SetBotActive (true);
			activeBots.Add (bot);
			linesInfo [line].allCars.Add (bot);
			linesInfo [line].prevCarController = bot;
			bot.PlaceRelativeTo (positionZ, linesInfo[line], randomOffset, speed, WithTwoDirections);
			if(TournamentController.Instance.IsActiveTournament)
			{
				GameRecorder.AddTrafficBot(bot.carId, speed, line, randomOffset, positionZ);
			}
		}
		else
		{
			Debug.LogWarning("There is no bot with id " + carId);
		}
	}

	private void initializeBot(float positionZ, int line, int botId, float speed)
	{
		// Random lateral offset in [-0.7, 0.7].
		float offset = UnityEngine.Random.Range (-0.7f, 0.7f);
		initializeBot (positionZ, line, botId, speed, offset);
	}

	/// <summary>
	/// Returns the first non-busy pooled bot with the id, or null when every bot with it is busy.
	/// </summary>
	private BotController getBotById(int id)
	{
		for (int i = 0; i < botsPool.Length; i++)
		{
			if(!botsPool[i].IsBusy && botsPool[i].carId == id)
			{
				return botsPool[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A lane is excluded when its last spawned car is more than 80 units ahead of the player or it
	/// carries a cortege. Any ready lane holding at most one car more than the emptiest ready lane
	/// qualifies, scanning from a random start. With counts 2, 3, 4, 1, lanes 0 and 3 qualify. If
	/// no lane is ready, the increment wraps int.MaxValue, but nothing passes the ready check and
	/// -1 is returned.
	/// </summary>
	private int getLineForBotSpawning()
	{
		int minCarsInLine = int.MaxValue;
		for (int i = 0; i < linesInfo.Length; i++)
		{
			readyLines [i] = true;
			if (linesInfo [i].prevCarController != null)
			{
				if(linesInfo[i].prevCarController.transform.position.z > CarController.Player.transform.position.z + 80)
				{
					readyLines [i] = false;
				}
			}
			if (linesInfo [i].isCortegeLine)
			{
				readyLines [i] = false;
			}
			if(readyLines[i] && linesInfo[i].carsNumber < minCarsInLine)
			{
				minCarsInLine = linesInfo [i].carsNumber;
			}
		}
		int index = UnityEngine.Random.Range (0, readyLines.Length);
		minCarsInLine++;
		for (int i = 0; i < readyLines.Length; i++)
		{
			int line = (index + i) % readyLines.Length;
			if(readyLines[line] && linesInfo[line].carsNumber <= minCarsInLine)
			{
				return line;
			}
		}
		return -1;
	}

    /// <summary>
    /// Replays a recorded bot with its recorded z, lane, id, speed and offset.
    /// </summary>
    public static void SpawnBotFromRecord(TrafficCarRecord record)
    {
        Instance.initializeBot(record.pz, record.l, record.id, record.s, record.ox);
    }

	public static void SetTournamentTrafficActive(bool active)
	{
		Instance.tournamentTrafficActive = active;
	}
    
	/// <summary>
	/// Only clears lane lists; the bot stays active and in activeBots, and no lane's
	/// prevCarController is changed.
	/// </summary>
	public static void RemoveBotFromTraffic(BotController bot)
	{
		foreach(RoadLineInfo line in Instance.linesInfo)
		{
			line.allCars.Remove (bot);
		}
	}

    /// <summary>
    /// Fully deactivates the bot through DeactivateBot.
    /// </summary>
    public static void ReturnBotToTraffic(BotController bot)
    {
        DeactivateBot(bot);
    }
}
