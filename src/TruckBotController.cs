/*
 * A special traffic bot that carries the player's car once Activate hands it over. Each frame,
 * customUpdate slides the car onto the pivot, drives the truck from the player's steering input
 * and counts down ten seconds for the UI bar. When time runs out, deactivate blows up nearby bots,
 * releases the player, finishes the event, and after three more seconds deactivates the truck
 * through TrafficManager. While not active, it behaves as the base bot.
 */
using System.Collections;
using UnityEngine;

public class TruckBotController : BotController
{
    private const float ACTIVE_TIME = 10;

    public bool isActive { get; private set; }

    private Transform truckPivot;
    private Transform truckColaPivot;
    private CarController player;
    private float activeTime;
    private float playerPositionLerp;
    private Vector3 playerPositionBeforeLerp;
    private Quaternion playerRotationBeforeLerp;
    private float accelerationTruck;
    private float steeringSpeedTruck;
    private float steeringReactionTime;
    private float aligningTime;
    private float truckMaxSpeed;
    private float steeringValue;
    
    [SerializeField]
    private ParticleSystem[] fireParticles;

    protected override void Awake()
    {
        base.Awake();
        IsTruckBot = true;
        truckPivot = t.Find("BodyPivot/TruckPivot");
        truckColaPivot = t.Find("BodyPivot/TruckColaPivot");

		// Max speed is the current car's ms × 1.2 but at least 150.
		CarConfig config = new CarConfig(Mathf.Max(ProfileData.CurrentCar.Config.ms * 1.2f, 150), 500, 100, 1);
        ConfigurateCar(config);

        setActiveParticles(false);
    }

    /// <summary>
    /// Returns false if already active. The car's local pose is captured after reparenting so the
    /// blend in customUpdate starts from it. Removing the truck from lane lists keeps lane logic
    /// away from it, while it stays in activeBots.
    /// </summary>
    public bool Activate(CarController player)
    {
        if(!isActive)
        {
            this.player = player;
            activeTime = ACTIVE_TIME;
            isActive = true;
            playerPositionLerp = 0;
            speedMS = speed / 3.6f;
			// This car id rides on the other pivot.
			if(ProfileData.CurrentCar.carId == 34)
			{
				player.t.SetParent(truckColaPivot);
			}
			else
			{
				player.t.SetParent(truckPivot);
			}
           
            playerPositionBeforeLerp = player.t.localPosition;
            playerRotationBeforeLerp = player.t.localRotation;
            TrafficManager.RemoveBotFromTraffic(this);
            setActiveParticles(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// explodeNearBots reads the player's position, so it must run before player is cleared.
    /// </summary>
    private void deactivate()
    {
        explodeNearBots();
        player.t.SetParent(null);
        player.DisableTruck();
        player = null;
        GameEventsManager.FinishEvent();
        StartCoroutine(waitAndReturnBot());
    }

    /// <summary>
    /// Skips truck bots and explodes every other active bot within 7 units of the player's car.
    /// </summary>
    private void explodeNearBots()
    {
        foreach (BotController bot in TrafficManager.Instance.activeBots)
        {
            if (bot.IsTruckBot) continue;
            if (Vector3.Distance(player.t.position, bot.t.position) < 7)
            {
                bot.explodeBot();
            }
        }
    }

    /// <summary>
    /// isActive stays true for these 3 seconds, so customUpdate keeps moving the truck with no
    /// player: steering input is 0 and the speed cap doubles. Since player is null, deactivate does
    /// not repeat.
    /// </summary>
    private IEnumerator waitAndReturnBot()
    {
        yield return new WaitForSeconds(3);
        isActive = false;
        TrafficManager.ReturnBotToTraffic(this);
        setActiveParticles(false); ;
    }

    private void setActiveParticles(bool active)
    {
        foreach(ParticleSystem p in fireParticles)
        {
            if(active)
            {
                // Particles only play above the lowest quality level; stopping happens at every
                // level.
                if (QualitySettings.GetQualityLevel() > 0)
                {
                    p.Play(true);
                }
            }
            else
            {
                p.Stop(true);
            }
            
        }
    }

    public override void customUpdate()
    {
        if (!RaceManager.ReadyToStart || RaceManager.RaceFinished) return;
        if (isActive)
        {
            // First slides the car's x toward 0 at 5 units per second until within 0.2, refreshing
            // the start pose so the blend begins where the slide ended. Then it blends position
            // and rotation to the pivot origin over 0.5 seconds.
            if (playerPositionLerp < 1)
            {
                if (Mathf.Abs(player.t.localPosition.x) > 0.2f)
                {
                    Vector3 localPosCar = player.t.localPosition;
                   
                    player.t.localPosition = new Vector3(Mathf.MoveTowards(localPosCar.x, 0, Time.deltaTime * 5),
                                                            localPosCar.y, localPosCar.z);

                    playerPositionBeforeLerp = player.t.localPosition;
                    playerRotationBeforeLerp = player.t.localRotation;
                }

                else
                {
                    playerPositionLerp += Time.deltaTime * 2;

                    Quaternion endRotation = Quaternion.identity;
                    Vector3 endPosition = Vector3.zero;

                    player.t.localPosition = Vector3.Lerp(playerPositionBeforeLerp, endPosition, playerPositionLerp);
                    player.t.localRotation = Quaternion.Lerp(playerRotationBeforeLerp, endRotation, playerPositionLerp);
                }
            }
            updateMovement();
            updateSpeed();
            updateWheels();
            updateBodyAngles();
            
            activeTime -= Time.deltaTime;
            InGameEventsUI.SetTruckValue(activeTime / ACTIVE_TIME);
            if (activeTime < 0 && player != null)
            {
                deactivate();
                InGameEventsUI.SetFlasherValue(0);
            }
        }
        else
        {
            base.customUpdate();
        }
    }
    
    /// <summary>
    /// For max speed 150: truckMaxSpeed is about 41.7 m/s, acceleration 500/26 - 2 ≈ 17.2, steering
    /// speed 250/26 - 4 ≈ 5.6, reaction time 20/100 = 0.2 s and aligning time 20/50 = 0.4 s.
    /// </summary>
    public void ConfigurateCar(CarConfig config)
    {
        Debug.Log("CONF " + gameObject.name + ": " + config.ms + " " + config.a + " " + config.c);

        truckMaxSpeed = config.ms / 3.6f;

        accelerationTruck = config.a / 26 - 2;
        steeringSpeedTruck = (config.c + config.ms) / 26 - 4;

        steeringReactionTime = 20 / config.c;
        aligningTime = 20 / (config.c - 50);
        Debug.Log(config.a + " " + config.ms + " " + config.c);
    }

    public float speedMS { get; private set; }
    private void updateMovement()
    {
        // Steering eases toward the input over steeringReactionTime, or back to 0 over
        // aligningTime, e.g. 0.2 s to full lock. Sideways speed scales with speedMS /
        // truckMaxSpeed, and x is clamped to ±6.4.
        float inS = player != null ? player.inputSteering : 0;
        if (inS == 0)
        {
            steeringValue = Mathf.MoveTowards(steeringValue, inS, 1 / aligningTime * Time.deltaTime);
        }
        else
        {
            steeringValue = Mathf.MoveTowards(steeringValue, inS, 1 / steeringReactionTime * Time.deltaTime);

        }

        Vector3 movement = Vector3.forward * speedMS;
        movement += new Vector3(steeringValue * steeringSpeedTruck * (speedMS / truckMaxSpeed), 0, 0);
        t.position += movement * Time.deltaTime;

        if (Mathf.Abs(t.position.x) > 6.4f)
        {
            Vector3 position = t.position;
            position.x = 6.4f * Mathf.Sign(t.position.x);
            t.position = position;
        }
    }

    private void updateSpeed()
    {
        // Without a player the cap doubles, so the empty truck keeps accelerating.
        float speedCof = player == null ? 2 : 1;
        speedMS += accelerationTruck * Time.deltaTime;
        speedMS = Mathf.Clamp(speedMS, 0, truckMaxSpeed * speedCof);
    }


    /// <summary>
    /// While active, touching a bot gives a crash bonus only outside checkpoint mode and with a
    /// player-controlled car, shown one unit above the bot; base trigger handling is skipped.
    /// </summary>
    protected override void OnTriggerEnter(Collider col)
    {
        if (isActive)
        {
            if (col.tag == "Bot")
            {
                if (RaceManager.Config.GameType != GameType.Checkpoint && player != null && player.isControllerByPlayer)
                {
                    Vector3 pos = col.transform.position + Vector3.up;
                    Vector3 posOnScreen = Camera.main.WorldToScreenPoint(pos);

                    InGameBonusesManager.AddTruckCrashBonus(posOnScreen, player.CarK);
                }
            }
        }
        else
        {
            base.OnTriggerEnter(col);
        }
    }

    /// <summary>
    /// While active, trigger exits are ignored.
    /// </summary>
    protected override void OnTriggerExit(Collider col)
    {
        if (isActive)
        {

        }
        else
        {
            base.OnTriggerExit(col);
        }
    }
}
