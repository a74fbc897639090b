/*
 * Drives one car on a straight multi-lane road, whether it is steered by the player, a recorded
 * run or an AI, and the other car scripts are driven from it. Each frame Update reads input from
 * one source, tilts and moves the car, then updates speed, score counters, signal, flasher,
 * lights, wheel smoke and the overtake collider, in that order. Trigger callbacks change the same
 * speed and steering state: contact with a bot either kills the car or locks steering into a short
 * push, and a truck trigger hands speed over to the truck until DisableTruck eases the car back
 * down. Stats come from ConfigurateCar, and the static Player is set in Start to the
 * player-controlled car.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CarController : MonoBehaviour
{
    /// <summary>
    /// Set in Start by a car with neither PlayerAI nor GameRecordReader; bot cars compare their z
    /// position against it when deciding whether to respawn.
    /// </summary>
    public static CarController Player;
    /// <summary>
    /// Loaded once from Resources and shared by every car's shadow instance.
    /// </summary>
    private static Transform CarShadowPrefab;

    /// <summary>
    /// Speed floor in m/s; times 3.6 this is 30 km/h, and braking and coasting never go below it.
    /// </summary>
    public const float minSpeed = 8.333334f;
    public float speedMS = minSpeed;

    public float CarK { get; private set; }
    /// <summary>
    /// Rounded m/s to km/h, e.g. 27.78 m/s × 3.6 = 100.0 → 100; the bonus and crash thresholds all
    /// use this rounded value.
    /// </summary>
    public int SpeedKMH { get { return Mathf.RoundToInt(speedMS * 3.6f); } }
    /// <summary>
    /// Forward z change since the previous frame, written by updateBonusCounters.
    /// </summary>
    public float DeltaDistance { get; private set; }
    public bool IsOppositeLine { get; private set; }
    public bool IsDead { get; private set; }
    /// <summary>
    /// disabledSteeringTimer keeps falling below zero after a push, so this stays true for one
    /// second after a 0.6 s push ends; it also reads true from its start value 0 until the car has
    /// moved for about a second.
    /// </summary>
    public bool IsCollided { get { return disabledSteeringTimer > -1; } }

    public bool inputGas { get; private set; }
    public bool inputBreak { get; private set; }
    public bool inputSignal { get; private set; }
    public float inputSteering { get; private set; }
    public bool isOnTruck { get; private set; }
    /// <summary>
    /// True for the 0.4 s after DisableTruck, during which inputs are zeroed, speed is held at
    /// maxSpeed and bot triggers are ignored.
    /// </summary>
    public bool isGoingFromTuck { get { return disabledInputTimer > 0; } }
    /// <summary>
    /// Depends on updatePlayerAI having looked up the components; before that both fields are null
    /// and the car counts as player-controlled.
    /// </summary>
    public bool isControllerByPlayer { get { return playerAI == null && recordReader == null; } }

    private bool enableParticles;
    private TruckBotController onTruck;
    private CarFlasher carFlasher;
    private CarOvertakeController ovetakesController;
    private GameRecordReader recordReader;
    private PlayerAI playerAI;

    public Transform t;
    public Rigidbody rb;

    // Stats
    public float maxSpeed;
    private float acceleration;
    private float deceleration;
    private float noGasDeceleration;
    public float steeringSpeed;
    /// <summary>
    /// Seconds needed to move steeringValue by 1 toward a held input; aligningTime is the same for
    /// returning to 0 once input is released.
    /// </summary>
    private float steeringReactionTime;
    private float aligningTime;

    /// <summary>
    /// Counts down in updateInput; while it is positive every input reads false or 0.
    /// </summary>
    private float disabledInputTimer;
    /// <summary>
    /// Current steering in roughly -1..1, eased toward the input rather than set directly; it
    /// scales sideways speed, wheel yaw and body tilt.
    /// </summary>
    public float steeringValue;
    private float distanceTraveled;
    /// <summary>
    /// Last frame's z, the base for DeltaDistance.
    /// </summary>
    private float lastSavedDistance;
    /// <summary>
    /// Seconds spent at 100 km/h or more (on the opposite side, for this one); never reset here and
    /// passed to ScoreManager every frame.
    /// </summary>
    private float oppositeBonusTime;
    private float speedBonusTime;
    /// <summary>
    /// Body pitch in -1..1, eased by updateBodyAngles and applied directly as degrees.
    /// </summary>
    private float acceleartionRotationX;

    public Transform bodyPivot;
    private Transform wheelsPivot;
    private Transform[] wheelsT;
    /// <summary>
    /// Rest rotations of the four wheels; front-wheel steering is applied as an offset from these.
    /// </summary>
    private Vector3 [] baseWheelsAngles;

    private bool isWaitingForRespawn;
    /// <summary>
    /// Speed on the last frame the car was not dead; Respawn(true) restores it.
    /// </summary>
    private float lastAliveSpeed;

    private CarLighting carLighting;

    private float deltaTime;

    private ParticleSystem[] wheelsParticles;
    private ParticleSystem contactParticles;

    private bool carLightingValue;
    private bool prevSignalValue;

    // Layers
    private LayerMask botsLayerMask;

    // Disabled steering
    private float disableStreetingSmoothTime;
    /// <summary>
    /// Seconds left of a forced steering push; set to 0.6 on each bot or border hit and keeps
    /// counting past zero afterwards.
    /// </summary>
    private float disabledSteeringTimer;
    /// <summary>
    /// Steering value the push eases toward; its sign points away from whatever was hit.
    /// </summary>
    private float targetDisabledSteering;

    // Truck off
    private float deactivateTruckLerp;
    /// <summary>
    /// deactivateTruckLerp runs down from 1 while exitFromTruckSmooth blends from the pose captured
    /// in these fields to y = 0 with no rotation.
    /// </summary>
    private float deactivateTruckStartYPosition;
    private float deactivateTruckStartXRotation;
    private Quaternion deactivateTruckStartRotation;

    /// <summary>
    /// Maps lateral position to lanes 0–3 with borders at -3.2, 0 and 3.2, e.g. x = -1 → 1, x = 0 →
    /// 1, x = 3.2 → 3.
    /// </summary>
    public int GetCarLine()
    {
        float x = t.localPosition.x;
        if (x <= 0)
        {
            if (x > -3.2f)
                return 1;
            return 0;
        }

        if (x < 3.2f)
            return 2;
        return 3;
    }

    void Awake()
    {
        t = transform;
        rb = GetComponent<Rigidbody>();

        carLighting = GetComponent<CarLighting>();

        bodyPivot = t.Find("BodyPivot");
        wheelsPivot = t.Find("WheelsPivot");
        // Children 0 and 1 are turned by steering in updateWheels and children 2 and 3 carry the
        // smoke emitters, so the pivot needs four children in that order.
        wheelsT = new Transform[] {
            wheelsPivot.GetChild(0),
            wheelsPivot.GetChild(1),
            wheelsPivot.GetChild(2),
            wheelsPivot.GetChild(3) };
        baseWheelsAngles = new Vector3[] {
            wheelsT[0].localEulerAngles,
            wheelsT[1].localEulerAngles,
            wheelsT[2].localEulerAngles,
            wheelsT[3].localEulerAngles };

        botsLayerMask = LayerMask.GetMask("Bot");

        ovetakesController = GetComponent<CarOvertakeController>();

        // Added at runtime, so every car, whoever drives it, gets its own flasher component.
        carFlasher = gameObject.AddComponent<CarFlasher>();

        distanceTraveled = 0;
        lastSavedDistance = 0;

        // Must come after the wheel lookup, since the emitters are parented to wheels 2 and 3.
        initializeParticles();

        // Without a loaded profile the car gets a fallback config; otherwise this method leaves
        // the stats unset.
        if (ProfileData.Instance == null)
        {
            ConfigurateCar(new CarConfig(120, 120, 120, 5));
        }

        initializeShadow();
        tryRaycast();
    }

    void initializeParticles()
    {
        ParticleSystem wheelPrefab = Resources.Load<ParticleSystem>("Cars/Particles/wheel_smoke");
        wheelsParticles = new ParticleSystem[2];

        // Smoke sits on wheels 2 and 3 with its local transform reset, so it follows those wheels
        // exactly.
        wheelsParticles[0] = Instantiate(wheelPrefab, wheelsT[2]);
        wheelsParticles[1] = Instantiate(wheelPrefab, wheelsT[3]);

        wheelsParticles[0].transform.localPosition         = wheelsParticles[1].transform.localPosition = Vector3.zero;
        wheelsParticles[0].transform.localRotation         = wheelsParticles[1].transform.localRotation = Quaternion.identity;
        wheelsParticles[0].transform.localScale            = wheelsParticles[1].transform.localScale    = Vector3.one;

        ParticleSystemRenderer r0 = wheelsParticles[0].GetComponent<ParticleSystemRenderer>();
        ParticleSystemRenderer r1 = wheelsParticles[1].GetComponent<ParticleSystemRenderer>();

        Color smokeColor = ColorConverter.HexToColor("FFFFFF");
        // Smoke is tinted per track type; other tracks keep the first colour.
        if (RaceManager.Config.Track == TrackType.Desert)
            smokeColor = ColorConverter.HexToColor("DFC088");
        else if (RaceManager.Config.Track == TrackType.DesertStorm)
            smokeColor = ColorConverter.HexToColor("AE6736");

        // Renderer.material gives each renderer its own material copy, so the tint does not change
        // the prefab's shared material.
        r0.material.SetColor("_TintColor", smokeColor);
        r1.material.SetColor("_TintColor", smokeColor);

        setActiveWheelsSmoke(false);

        // At the lowest quality level smoke stays off, because Update then skips
        // updateWheelsParticles entirely.
        enableParticles = QualitySettings.GetQualityLevel() > 0;
    }

    void tryRaycast()
    {
        RaycastHit raycast = new RaycastHit();
        Ray ray = new Ray(t.position, t.forward);

        Physics.Raycast(ray, out raycast, 20, botsLayerMask);
    }

    void setActiveWheelsSmoke(bool active)
    {
        if (wheelsParticles != null)
        {
            // Play and Stop are called only on a state change, so a running system is not
            // restarted every frame.
            foreach (ParticleSystem p in wheelsParticles)
            {
                if (active && !p.isPlaying)
                    p.Play();

                if (!active && p.isPlaying)
                    p.Stop();
            }
        }
    }

    void setActiveContactSparkles(bool active)
    {
        if (contactParticles != null)
        {
            if (active && !contactParticles.isPlaying)
                contactParticles.Play();

            if (!active && contactParticles.isPlaying)
                contactParticles.Stop();
        }
    }

    void initializeShadow()
    {
        if (CarShadowPrefab == null)
        {
            CarShadowPrefab = Resources.Load<Transform>("CarShadowPlane");
        }
        
        // Each car gets its own shadow child, raised slightly so it sits just above the road.
        Transform shadow = Instantiate(CarShadowPrefab, t);
        shadow.localPosition = new Vector3(0, 0.04f, 0);
    }

    /// <summary>
    /// Call once PlayerAI or GameRecordReader has been added; Start uses these fields to decide
    /// whether this car becomes Player.
    /// </summary>
    public void updatePlayerAI()
    {
        playerAI = GetComponent<PlayerAI>();
        recordReader = GetComponent<GameRecordReader>();
    }

    void Start()
    {
        if (isControllerByPlayer)
        {
            Player = this;
            InGameUI.SetCarK(CarK);
            ScoreManager.SetTarget(this);
            CameraController.SetTarget(t);
        }

        // In a tournament on the scene named TrafficTest the player's car starts at x = 2, which
        // GetCarLine reads as lane 2.
        if (TournamentController.Instance.IsActiveTournament && isControllerByPlayer)
        {
            if (SceneManager.GetActiveScene().name == "TrafficTest")
            {
                Vector3 p = t.position;
                p.x = 2;
                t.position = p;
            }
        }
    }

    void Update()
    {
        // Before the start, after the finish and during the respawn wait the car is frozen: no
        // input, movement, speed or lighting updates.
        if (!RaceManager.ReadyToStart || RaceManager.RaceFinished || isWaitingForRespawn)
            return;

        updateDeltaTime();
        // Input comes first, so steering, speed and tilt use this frame's values; movement runs
        // before updateSpeed, so the distance covered this frame uses last frame's speed.
        updateInput();
        updateBodyAngles();

        // On a truck the car is carried, so its own translation and wheel spin are skipped while
        // updateSpeed copies the truck's speed.
        if (!isOnTruck)
        {
            updateMovement();
            updateWheels();
        }

        // Runs after DisableTruck until the lerp counter falls to zero, alongside normal movement.
        if (deactivateTruckLerp > 0)
            exitFromTruckSmooth();

        updateSpeed();
        updateBonusCounters();
        updateSignal();
        carFlasher.update();

        updateLighting();


        if (!isOnTruck)
        {
            if (enableParticles)
                updateWheelsParticles();

            ovetakesController.update();
        }
    }



    void updateDeltaTime()
    {
        deltaTime = Time.deltaTime;
    }

    void updateInput()
    {
        // Before play begins the previous inputs are kept as they are rather than cleared.
        if (!RaceManager.ReadyToPlay)
            return;

        // Priority is the input lock, then the player's controls, then a recording, then the AI; a
        // lock left from the truck exit overrides every source.
        if (disabledInputTimer > 0)
        {

            disabledInputTimer -= Time.deltaTime;
            inputGas = false;
            inputBreak = false;
            inputSignal = false;
            inputSteering = 0;
        }
        else if (isControllerByPlayer)
        {
            inputGas = InputManager.IsGo;
            inputBreak = InputManager.IsBreak;
            inputSignal = InputManager.IsSignal;
            inputSteering = InputManager.SteeringValue;
        }
        else if (recordReader != null)
        {
            inputGas = recordReader.IsGo;
            inputBreak = recordReader.IsBreak;
            inputSteering = recordReader.SteeringValue;
            inputSignal = recordReader.IsSignal;
        }
        else if (playerAI != null)
        {
            inputGas = playerAI.IsGo;
            inputBreak = playerAI.IsBreak;
            inputSteering = playerAI.SteeringValue;
            inputSignal = playerAI.IsSignal;
        }
    }

    void updateLighting()
    {
        // Front lights follow the signal button, tunnels and night tracks; the lighting component
        // is touched only when the result changes.
        bool newValue = inputSignal || TunnelLightingGlobal.IsTunnel || RaceManager.Config.Track == TrackType.Night;
        if (newValue != carLightingValue)
        {
            carLighting.SetActiveFrontLight(newValue);
        }

        carLightingValue = newValue;
    }

    void updateSignal()
    {
        // While the signal is held, a bot up to 30 m straight ahead is asked to change lane on
        // every frame.
        if (inputSignal)
        {
            RaycastHit raycast = new RaycastHit();
            Ray ray = new Ray(t.position, t.forward);

            if (Physics.Raycast(ray, out raycast, 30f, botsLayerMask))
            {
                BotController b = raycast.collider.GetComponent<BotController>();
                if (b != null)
                    TrafficManager.RequestToChangeLine(b, true, 0);
            }
        }

        // The sound starts and stops only on the press and release edges, and only for the
        // player's car.
        if (!prevSignalValue && inputSignal && isControllerByPlayer)
        {
            AudioController.CarSignalSoundStart();
        }
        else if (prevSignalValue && !inputSignal && isControllerByPlayer)
        {
            AudioController.CarSignalSoundStop();
        }

        prevSignalValue = inputSignal;
    }

    /// <summary>
    /// Turns config values into per-second rates. If ms, a and c were all 120: maxSpeed 33.3 m/s,
    /// acceleration 2.62, deceleration -14, noGasDeceleration -1.75, steeringSpeed 5.23, reaction
    /// time 0.17 s and aligning time 0.29 s. Braking and coasting add these terms to speed, so they
    /// slow the car only while a and ms are above 50, and aligningTime is positive only while c is
    /// above 50.
    /// </summary>
    public void ConfigurateCar(CarConfig config)
    {
        Debug.Log("CONF " + gameObject.name + ": " + config.ms + " " + config.a + " " + config.c);

        maxSpeed = (config.ms / 3.6f);
        acceleration = (config.a / 26f) - 2f;
        deceleration = 10 - config.a / 5f;
        
        noGasDeceleration = 1.25f - config.ms / 40f;
        
        steeringSpeed = ((config.c + config.ms) / 26f) - 4;
        steeringReactionTime = 20f / config.c;
        aligningTime = 20f / (config.c - 50);

        CarK = config.K;

        Debug.Log(config.a + " " + config.ms + " " + config.c);
    }

    void updateMovement()
    {
        // Counts down on every frame, not only during a push, which is what IsCollided relies on.
        disabledSteeringTimer -= deltaTime;
        if(disabledSteeringTimer <= 0)
		{
            float steer = inputSteering;

            // A released stick recentres at 1/aligningTime per second and a held one moves at
            // 1/steeringReactionTime, e.g. 0.17 s gives 6 units per second.
            if (steer == 0)
                steeringValue = Mathf.MoveTowards(steeringValue, steer, (1 / aligningTime) * deltaTime);
            else
                steeringValue = Mathf.MoveTowards(steeringValue, steer, (1 / steeringReactionTime) * deltaTime);
        }
		else
		{
            // During a push the blend factor grows by deltaTime over the time left, seven times
            // faster when the current steering points the other way, so steering against the push
            // is overruled quickly.
            if (Mathf.Sign(steeringValue) != Mathf.Sign(targetDisabledSteering))
			{
                disableStreetingSmoothTime += (deltaTime / disabledSteeringTimer) * 7f;
			}
            else
			{
                disableStreetingSmoothTime += deltaTime / disabledSteeringTimer;
            }
            steeringValue = Mathf.SmoothStep(steeringValue, targetDisabledSteering, disableStreetingSmoothTime);
        }

        Vector3 forwardVector = Vector3.forward * speedMS;
        // Sideways speed scales with the share of top speed, e.g. steering 1 at half speed with
        // steeringSpeed 5.23 gives 2.6 m/s across.
        forwardVector += new Vector3(steeringValue * steeringSpeed * (speedMS / maxSpeed), 0, 0);

        t.Translate(forwardVector * deltaTime);

        // The road edge is at |x| = 6.4: the car is clamped there and, unless a push is already
        // running, gets a 0.6 s push of 0.2 toward the centre; e.g. x = 7 becomes 6.4 with target
        // -0.2.
        if (Mathf.Abs(t.position.x) > 6.4f)
        {
            Vector3 p = t.position;
            p.x = 6.4f * Mathf.Sign(t.position.x);
            t.position = p;
            
            if (disabledSteeringTimer <= 0)
            {
                disableStreetingSmoothTime = 0;
                disabledSteeringTimer = 0.6f;
                targetDisabledSteering = 0.2f * Mathf.Sign(t.position.x) * -1;
                borderCollisionEffect(t.position);
            }
        }
    }

    void borderCollisionEffect(Vector3 position)
    {

    }

    void updateSpeed()
    {
        // On a truck speed mirrors the truck's; leaving it holds maxSpeed for the 0.4 s input
        // lock.
        if (isOnTruck)
        {
            speedMS = onTruck.speedMS;
        }
        else if (isGoingFromTuck)
        {
            speedMS = maxSpeed;
        }
        else
        {
            // Brake wins over gas. With the example stats braking adds -14 m/s per second down to
            // the 30 km/h floor, gas adds 2.62 up to maxSpeed, and coasting drifts back toward
            // minSpeed from either side.
            if (inputBreak)
            {
                speedMS += deceleration * deltaTime;
                speedMS = Mathf.Clamp(speedMS, minSpeed, maxSpeed); 
            }
            else if (inputGas)
            {
                speedMS += acceleration * deltaTime;
                speedMS = Mathf.Clamp(speedMS, 0, maxSpeed);
            }
            else if (speedMS < minSpeed)
			{
                speedMS += acceleration * deltaTime;
                speedMS = Mathf.Clamp(speedMS, 0, maxSpeed);
            }
            else if (speedMS > minSpeed)
            {
                speedMS += noGasDeceleration * deltaTime;
                speedMS = Mathf.Clamp(speedMS, minSpeed, maxSpeed); 
            }

            // Stop lights follow the brake input directly, even at the speed floor.
            carLighting.SetActiveStopSignals(inputBreak);

            if (!IsDead)
                lastAliveSpeed = speedMS;
        }
    }

    void updateBonusCounters()
    {
        // Progress is measured along z only; sideways movement adds nothing.
        DeltaDistance = t.position.z - lastSavedDistance;
        lastSavedDistance = t.position.z;

        // Distance counts only once play has begun, while lastSavedDistance is updated either way,
        // so no jump is added later.
        if (RaceManager.ReadyToPlay)
            distanceTraveled += DeltaDistance;

        // Only the player's car feeds the HUD and the score.
        if (!isControllerByPlayer)
            return;

        InGameUI.SetDistance((int)distanceTraveled);
        InGameUI.SetSpeed(SpeedKMH);

        // Left of centre counts as the opposite side only when traffic runs both ways.
        IsOppositeLine = t.position.x < 0 && TrafficManager.WithTwoDirections;

        // Both bonus timers grow while SpeedKMH is 100 or more; dropping below sends 0 to the HUD
        // but keeps the totals, which ScoreManager receives every frame.
        if(IsOppositeLine && SpeedKMH >= 100)
        {
            oppositeBonusTime += deltaTime;
            InGameUI.OppositeBonus(oppositeBonusTime);
        }
        else
        {
            InGameUI.OppositeBonus(0);
        }

        if (SpeedKMH >= 100)
        {
            speedBonusTime += deltaTime;
            InGameUI.SpeedBonus(speedBonusTime);
        }
        else
        {
            InGameUI.SpeedBonus(0);
        }

        ScoreManager.SetCarCounters(distanceTraveled, speedBonusTime, oppositeBonusTime);
    }

    void updateWheels()
    {
        foreach(Transform w in wheelsT)
        {
            // Sign times sign is always 1, so every wheel spins at a fixed 720° per second
            // whatever the speed.
            w.Rotate(new Vector3(0, 0, deltaTime * 720f * Mathf.Sign(w.forward.x) * Mathf.Sign(w.forward.x)), Space.Self);
        }

        // Front wheels turn up to 5° from rest; at exactly 0 or ±1 they go back to rest.
        if (steeringValue != 0 && steeringValue < 1 && steeringValue > -1)
        {
            wheelsT[0].localEulerAngles = new Vector3(wheelsT[0].localEulerAngles.x, baseWheelsAngles[0].y + steeringValue * 5, wheelsT[0].localEulerAngles.z);
            wheelsT[1].localEulerAngles = new Vector3(wheelsT[1].localEulerAngles.x, baseWheelsAngles[1].y + steeringValue * 5, wheelsT[1].localEulerAngles.z);
        }
        else
        {
            wheelsT[0].localEulerAngles = new Vector3(wheelsT[0].localEulerAngles.x, baseWheelsAngles[0].y, wheelsT[0].localEulerAngles.z);
            wheelsT[1].localEulerAngles = new Vector3(wheelsT[1].localEulerAngles.x, baseWheelsAngles[1].y, wheelsT[1].localEulerAngles.z);
        }
    }

    void updateWheelsParticles()
    {
        // Smoke shows on wheelspin (gas below 20% of top speed) or hard braking (above 30%), e.g.
        // 5 of 33.3 m/s is 0.15, so with gas it smokes.
        float speedNormalized = (speedMS / maxSpeed);

        if (inputGas && speedNormalized < 0.2f || inputBreak && speedNormalized > 0.3f)
            setActiveWheelsSmoke(true);
        else
            setActiveWheelsSmoke(false);
    }

    /// <summary>
    /// Наклоны корпуса при разгоне, торможении и повороте
    /// </summary>
    void updateBodyAngles()
    {
        float wheelsAngleY = 0;
        float accAngleZ = 0;

        // On a truck yaw and roll drop to 0, but pitch keeps its last value.
        if (!isOnTruck)
        {
            // Pitch leans back toward -1 under gas, forward toward +1 under braking and otherwise
            // levels out; each rate scales with the share of top speed, so a slow car barely
            // tilts.
            if (inputGas && speedMS < maxSpeed)
            {
                acceleartionRotationX = Mathf.MoveTowards(acceleartionRotationX, -1, deltaTime * (speedMS / maxSpeed) * 6f);
            }
            else if (inputBreak && speedMS > minSpeed)
            {
                acceleartionRotationX = Mathf.MoveTowards(acceleartionRotationX, 1, deltaTime * (speedMS / maxSpeed) * 8f);
            }
            else
            {
                acceleartionRotationX = Mathf.MoveTowards(acceleartionRotationX, 0, deltaTime * (speedMS / maxSpeed) * 4f);
            }

            // At full steering and top speed the body yaws 7.5° and rolls 5°; the wheels pivot
            // shares the yaw.
            wheelsAngleY = steeringValue * 7.5f * (speedMS / maxSpeed);
            accAngleZ = steeringValue * 5f * (speedMS / maxSpeed);
        }

        bodyPivot.localEulerAngles = new Vector3(acceleartionRotationX * 1f, wheelsAngleY, accAngleZ);
        wheelsPivot.localEulerAngles = new Vector3(0, wheelsAngleY, 0);
    }

    /// <summary>
    /// Плавный съезд с грузовика
    /// </summary>
    void exitFromTruckSmooth()
    {
        // Falls by 3 per second, so the blend takes about 0.33 s; Lerp and Slerp clamp the factor
        // at 1 if the last frame overshoots.
        deactivateTruckLerp -= Time.deltaTime * 3f;
        float _t = (1 - deactivateTruckLerp);

        Vector3 p = t.position;
        p.y = Mathf.Lerp(deactivateTruckStartYPosition, 0, _t);
        t.position = p;

        t.rotation = Quaternion.Slerp(deactivateTruckStartRotation, Quaternion.identity, _t);
    }

    void OnTriggerEnter(Collider other)
    {
        // Ignored after the race is over and while dead, so one crash cannot fire twice.
        if (ScoreManager.IsRaceOver || IsDead)
            return;

        // Colliders on these two layers are read as bots; while riding or leaving a truck they are
        // ignored.
        if (other.gameObject.layer == 17 || other.gameObject.layer == 18)
        {
            if (isOnTruck || isGoingFromTuck)
                return;

            BotController b = other.GetComponent<BotController>();

            // An active truck bot is ridden, not hit.
            if (b.IsTruckBot && (b as TruckBotController).isActive)
                return;

            // Above 70 km/h, or against oncoming traffic, contact is a crash. A player crash goes
            // to RaceManager; a bot car from 5 m behind to 100 m ahead of the player respawns at
            // once at minSpeed, and other bot cars stay dead.
            if (SpeedKMH > 70 || b.isOppositeDirection)
            {
                IsDead = true;

                if (isControllerByPlayer)
                    RaceManager.OnPlayerCrash();
                else if(t.position.z > (Player.t.position.z -5) && t.position.z < (Player.t.position.z + 100))
                    Respawn(false);
                b.PlayerCollision();
            }
            else if (b.isChangingLine)
            {
                if (b.t.position.z < t.position.z)
                    b.SetSpeed(30f);
                else
                    speedMS = minSpeed;

                disableStreetingSmoothTime = 0;
                disabledSteeringTimer = 0.6f;
                targetDisabledSteering = 0.8f * Mathf.Sign(t.position.x - b.t.position.x);
            }
            else if ((b.t.position.z - t.position.z) > 4f)
            {
                if (SpeedKMH > b.SpeedKMH)
                    speedMS = b.SpeedKMH / 3.6f;
            }
            else
            {
                b.SetSpeed(30);

                disableStreetingSmoothTime = 0;
                disabledSteeringTimer = 0.6f;
                targetDisabledSteering = 0.6f * Mathf.Sign(t.position.x - b.t.position.x);
            }

        }
        else if (other.tag == "TruckTrigger")
        {
            TruckBotController truck = other.GetComponentInParent<TruckBotController>();
            // Activate decides whether boarding happens; only then does the car start copying the
            // truck's speed.
            if (truck.Activate(this))
            {
                onTruck = truck;
                isOnTruck = true;
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        // While staying behind a slower non-truck bot on this layer more than 4 m ahead, speed is
        // cut to 80% of the bot's, e.g. 80 km/h → 17.8 m/s (64 km/h).
        if (other.gameObject.layer == 17 && !isOnTruck && !isGoingFromTuck)
        {
            BotController b = other.GetComponent<BotController>();

            if (!b.IsTruckBot)
            {
                if ((b.t.position.z - t.position.z) > 4f && SpeedKMH > b.SpeedKMH)
                    speedMS = (b.SpeedKMH / 3.6f) * 0.8f;
            }
        }
    }

    public void WaitAndRespawn()
    {
        // Speed 0 and the wait flag freeze Update for 2 s, after which respawn resumes at
        // minSpeed.
        speedMS = 0;
        isWaitingForRespawn = true;
        StartCoroutine(waitAndRespawn());
    }

    public void Respawn(bool withLastCrashSpeed)
    {
        respawn(withLastCrashSpeed);
    }

    System.Collections.IEnumerator waitAndRespawn()
    {
        yield return new WaitForSeconds(2f);
        isWaitingForRespawn = false;
        respawn(false);
    }

    /// <summary>
    /// Resets only speed, steering and the dead flag; position is left as it is.
    /// </summary>
    void respawn(bool withLastCrashSpeed)
    {
        if (withLastCrashSpeed)
            speedMS = lastAliveSpeed;
        else
            speedMS = minSpeed;

        steeringValue = 0;
        IsDead = false;
    }

    /// <summary>
    /// Captures the pose at the moment the truck releases the car so exitFromTruckSmooth can blend
    /// from it, and starts the 0.4 s input lock.
    /// </summary>
    public void DisableTruck()
    {
        isOnTruck = false;
        deactivateTruckStartYPosition = t.position.y;
        deactivateTruckStartXRotation = t.eulerAngles.x;
        deactivateTruckStartRotation = t.rotation;
        deactivateTruckLerp = 1f;
        disabledInputTimer = 0.4f;
    }
}
