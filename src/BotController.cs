/*
 * Moves one pooled traffic car along z. After placement, customUpdate runs each frame while
 * IsBusy: it updates speed and position, steps a lane-change state machine, times the brake lights
 * and deactivates the bot once it leaves a window around the player. It also animates the wheels,
 * body yaw and headlights. ChangeLineTo picks a target x, and updateLineChanging eases toward it
 * with SmoothStep. Speeds are in km/h until movement converts them. Trigger callbacks set the
 * collided, exploded and isInTunnel flags that the per-frame steps read.
 */
using UnityEngine;

public class BotController : MonoBehaviour
{
    /// <summary>
    /// Despawn window on z around the player: this far behind and forwardDistance ahead. Cortege
    /// bots use twice these values and truck bots one and a half times.
    /// </summary>
    protected float backDistance = 20;
    protected float forwardDistance = 100;
    /// <summary>
    /// In km/h; for non-cortege bots customUpdate caps maxSpeed at 120 unless a lane-change search
    /// is pending.
    /// </summary>
    public float maxSpeed = 50;
    public float speed = 25;
    private float acceleration = 60;
    private float steeringSpeed = 5;

    private float[] wheelsRotationSpeed = new float[4];

    private static Transform CarShadowPrefab;

    public int botId {
        get;
        private set;
    }

    /// <summary>
    /// Incremented in PlaceRelativeTo, so each placement of a pooled bot gets a fresh botId.
    /// </summary>
    private static int LastBotId = 0;

    [SerializeField]
    public int carId;

    public RoadLineInfo currentLine {
        get;
        protected set;
    }

    public bool IsPoliceBot {
        get;
        protected set;
    }

    public bool IsCortegeBot {
        get;
        protected set;
    }

    public bool IsTruckBot {
        get;
        protected set;
    }

    /// <summary>
    /// 1 for traffic heading to +z, -1 for oncoming; it flips motion, wheel spin and turn-signal
    /// sides.
    /// </summary>
    protected float direction = 1;

    private Renderer[] childRenderers;

    private bool collided;

    public Rigidbody rb {
        get;
        private set;
    }

    public Transform t {
        get;
        private set;
    }

    public bool IsBusy {
        get;
        set;
    }

    public int SpeedKMH {
        get {
            return (int)speed;
        }
    }

    public bool isOppositeDirection {
        get {
            return direction < 0;
        }
    }

    public float carLength {
        get;
        private set;
    }

    private CarLighting lightingController;

    private float stopSignalTimer = 0;
    
    private Transform[] wheelsT;

    protected Transform bodyPivot;

    protected Transform wheelsPivot;

    public bool isChangingLine {
        get;
        private set;
    }

    private bool findWayToChangeLine;

    private int findWayTargetDirection;

    private bool fastChanging;

    private enum ChangingLineState
    {
        None,
        Wait,
        Turn,
        Finish
    }

    private float startX;

    private float xLerp;

    private float changeLineWaitTime;

    private ChangingLineState changingLineState;

    /// <summary>
    /// Reads 0 while the pre-turn wait counts down, otherwise the eased progress xLerp.
    /// </summary>
    public float changingLingTime {
        get {
            return changeLineWaitTime > 0 ? 0 : xLerp;
        }
    }

    public float targetX {
        get;
        private set;
    }

    private Vector3 prevPosition;

    private bool exploded = false;

    private bool carLightingValue = false;

    private bool isInTunnel;

    /// <summary>
    /// Expects children BodyPivot and WheelsPivot (at least four wheel children), a Collider and a
    /// CarLighting; carLength is the world-space collider bounds along z.
    /// </summary>
    protected virtual void Awake()
    {
        t = transform;
        rb = GetComponent<Rigidbody>();
        childRenderers = GetComponentsInChildren<Renderer>(true);
        lightingController = GetComponent<CarLighting>();
        bodyPivot = t.Find("BodyPivot");
        wheelsPivot = t.Find("WheelsPivot");
        wheelsT = new Transform[] { wheelsPivot.GetChild(0), wheelsPivot.GetChild(1), wheelsPivot.GetChild(2), wheelsPivot.GetChild(3) };
        carLength = GetComponent<Collider>().bounds.size.z;
        initializeShadow();
        setDisks();
    }

    /// <summary>
    /// An exploded bot freezes until its delayed deactivation. Movement runs before the lane-change
    /// step, which overwrites only x, so z follows speed and x follows the eased lane position.
    /// </summary>
    public virtual void customUpdate()
    {
        if (IsBusy)
        {
            if (exploded)
                return;

            updateSpeed();
            updateMovement();

            if (!IsCortegeBot)
            {
                // Repeated every frame until ChangeLineTo clears findWayToChangeLine.
                if (findWayToChangeLine)
                {
                    tryToChangeLine(findWayTargetDirection);
                }else if(maxSpeed > 120)
                {
                    maxSpeed = 120;
                }
            }
            updateLineChanging();
            updateStopSignals();
            deactivateBotIfNeeded();
            updateWheels();
            updateBodyAngles();
            updateLighting();
        }
    }

    /// <summary>
    /// Wait counts down, Turn eases x, and Finish clears the flag and both signals before returning
    /// to None. Example at speed 90 toward +z: xLerp gains 0.6 per second, so a turn takes about
    /// 1.7 s. A fast oncoming change gains 0.6 × 1.3 × 1.7 ≈ 1.33 per second. SmoothStep clamps any
    /// overshoot past 1, so x lands on targetX.
    /// </summary>
    private void updateLineChanging()
    {
        switch (changingLineState)
        {
            case ChangingLineState.Wait:
                changeLineWaitTime -= Time.deltaTime;
                if(changeLineWaitTime < 0)
                {
                    changingLineState = ChangingLineState.Turn;
                }
                break;

            case ChangingLineState.Turn:
                
                float linePercent = 1;

                if(direction < 0)
                {
                    linePercent = 1.3f;
                }

                if (fastChanging)
                    linePercent *= 1.7f;

                // The rate scales with speed: at 45 km/h the plain rate halves to 0.3 per second.
                xLerp += Time.deltaTime * 0.6f * (speed / 90) * linePercent;
                Vector3 pos = t.position;
                pos.x = Mathf.SmoothStep(startX, targetX, xLerp);
                t.position = pos;

                if (xLerp >= 1)
                {
                    changingLineState = ChangingLineState.Finish;
                }

                break;

            case ChangingLineState.Finish:

                isChangingLine = false;
                setActiveRightTurn(false);
                setActiveLeftTurn(false);
                changingLineState = ChangingLineState.None;

                break;

            default:
            break;
        }
    }

    /// <summary>
    /// Checks only z against the player. Truck bots also finish the current game event. A cortege
    /// bot deactivates the whole cortege rather than itself.
    /// </summary>
    private void deactivateBotIfNeeded()
    {
        if (IsCortegeBot)
        {
            if (CarController.Player.t.position.z - backDistance * 2 > t.position.z || CarController.Player.t.position.z + forwardDistance * 2 < t.position.z)
            {
                TrafficManager.DeactivateCortege();
            }
        }
        else if(IsTruckBot)
        {
            if (CarController.Player.t.position.z - backDistance * 1.5f > t.position.z || CarController.Player.t.position.z + forwardDistance * 1.5f < t.position.z)
            {
                GameEventsManager.FinishEvent();
                TrafficManager.DeactivateBot(this);
            }
        }
        else
        {
            if (CarController.Player.t.position.z - backDistance > t.position.z || CarController.Player.t.position.z + forwardDistance < t.position.z)
            {
                TrafficManager.DeactivateBot(this);
            }
        }
    }

    /// <summary>
    /// After a hit, oncoming bots stop dead, and same-direction non-cortege bots lose 2% per frame
    /// down to 30. Otherwise speed moves toward maxSpeed at 210 km/h per second (60 × 3.5). Cortege
    /// bots keep the speed set by SetSpeed or PlaceRelativeTo.
    /// </summary>
    private void updateSpeed()
    {
        if (collided)
        {
            if (isOppositeDirection)
            {
                speed = 0;
            }
            else
            {
                if(!IsCortegeBot)
                    speed = Mathf.Max(speed * 0.98f, 30);
            }
        }
        else
        {
            if(!IsCortegeBot)
            speed = Mathf.MoveTowards(speed, maxSpeed, acceleration * 3.5f * Time.deltaTime);
        }
    }

    private void updateMovement()
    {
        Vector3 direct = SpeedVector();
        Vector3 pos = t.position;
        pos += direct * Time.deltaTime;
        pos.y = 0;

        t.position = pos;
    }

    private void updateStopSignals()
    {
        if (stopSignalTimer > 0)
        {
            stopSignalTimer -= Time.deltaTime;
            if (stopSignalTimer <= 0)
            {
                setStopSignalActive(false);
            }
        }
    }

    /// <summary>
    /// Must run after direction is set. A wheel whose local forward faces +z spins at -1000 degrees
    /// per second on a +z bot; wheel facing and direction each flip the sign.
    /// </summary>
    protected void initializeWheelsData()
    {
        for(int i = 0; i < wheelsT.Length; i++)
        {
            wheelsRotationSpeed[i] = 1000 * -Mathf.Sign(wheelsT[i].forward.z) * Mathf.Sign(direction);
        }
    }

    protected void updateWheels()
    {
        for (int i = 0; i < wheelsT.Length; i++)
        {
            wheelsT[i].Rotate(new Vector3(0, 0, Time.deltaTime * wheelsRotationSpeed[i]), Space.Self);
        }
    }

    /// <summary>
    /// km/h to units per second: 90 gives 25 units per second along z, negated for oncoming bots.
    /// </summary>
    protected virtual Vector3 SpeedVector()
    {
        return Vector3.forward * (speed / 3.6f) * direction;
    }

    public void setMaxSpeed(float newMaxSpeed)
    {
        maxSpeed = Mathf.Clamp(newMaxSpeed, 30, 170);
    }

    /// <summary>
    /// Slowing a +z bot lights the brake lamps for one second, counted down in updateStopSignals.
    /// Speed and maxSpeed both jump at once, unclamped.
    /// </summary>
    public void SetSpeed(float speedKMH)
    {
        if(speedKMH < speed)
        {
            if(direction > 0)
            {
                setStopSignalActive(true);
                stopSignalTimer = 1;
            }
        }
        maxSpeed = speed = speedKMH;
    }

    /// <summary>
    /// Resets a pooled bot for reuse. With twoDirections, lanes with negative lineX carry oncoming
    /// bots rotated 180 degrees. Mathf.Sign returns 1 for zero, so a lane at x 0 is +z. xLerp 1
    /// with no wait makes changingLingTime report a finished change. Clearing carLightingValue
    /// makes updateLighting resend the headlight state.
    /// </summary>
    public void PlaceRelativeTo(float posZ, RoadLineInfo line, float offset, float targetSpeed, bool twoDirections)
    {
        float direction = twoDirections ? Mathf.Sign(line.lineX) : 1;

        exploded = false;

        currentLine = line;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        t.position = new Vector3(line.lineX + offset, 0, posZ);
        t.rotation = Quaternion.Euler(0, (direction == 1 ? 0 : 180), 0);
        targetX = t.position.x;
        xLerp = 1;
        changeLineWaitTime = 0;
        maxSpeed = speed = targetSpeed;
        this.direction = direction;
        lightingController.SetActiveFrontLightBilboard(RaceManager.Config.Track == TrackType.Night && this.direction < 0 && twoDirections);
        setStopSignalActive(false);
        setActiveLeftTurn(false);
        setActiveRightTurn(false);
        carLightingValue = false;
        lightingController.SetActiveFrontLight(false);
        initializeWheelsData();

        isChangingLine = false;
        changingLineState = ChangingLineState.None;

        botId = ++LastBotId;
    }

    /// <summary>
    /// Targets a random x within 0.7 of the lane centre. Only +z bots honour withWaiting, waiting
    /// one second with the signal on. A change that ends a pending search uses the fast rate.
    /// Signal side follows the bot's heading, so for an oncoming bot moving toward +x is a left
    /// turn.
    /// </summary>
    public void ChangeLineTo(RoadLineInfo line, bool withWaiting)
    {
        isChangingLine = true;

        fastChanging = false;
        if (findWayToChangeLine)
        {
            findWayToChangeLine = false;
            fastChanging = true;
        }

        currentLine = line;
        float lineSizePart = UnityEngine.Random.Range(-0.7f, 0.7f);

        targetX = currentLine.lineX + lineSizePart;
        startX = t.position.x;
        xLerp = 0;

        if (direction > 0 && withWaiting)
        {
            changingLineState = ChangingLineState.Wait;
            changeLineWaitTime = 1;
        }
        else
        {
            changingLineState = ChangingLineState.Turn;
        }

        if ((targetX < startX && direction > 0) || (targetX > startX && direction < 0))
        {
            setActiveLeftTurn(true);
        }
        else
        {
            setActiveRightTurn(true);
        }
    }

    /// <summary>
    /// Deactivating parks the bot at (-999, -999, -999), stops collision detection and hides all
    /// renderers, including those inactive in Awake. Activating restores only flags and visibility;
    /// placement is left to PlaceRelativeTo.
    /// </summary>
    public virtual void SetBotActive(bool active)
    {
        rb.detectCollisions = active;

        if (active == false)
        {
            t.position = new Vector3(-999, -999, -999);
            t.rotation = Quaternion.identity;
        }

        IsBusy = active;
        collided = false;

        for(int i = 0; i < childRenderers.Length; i++)
        {
            childRenderers[i].enabled = active;
        }
    }

    private void tryToChangeLine(int targetDirection)
    {
        TrafficManager.RequestToChangeLine(this, false, targetDirection);
    }

    /// <summary>
    /// Ignored while a change is under way.
    /// </summary>
    public void ActivateFindWayToChangeLine(int targetDirection)
    {
        if (!isChangingLine )
        {
            findWayToChangeLine = true;
            findWayTargetDirection = targetDirection;
        }
    }

    /// <summary>
    /// Oncoming bots are removed at once. Same-direction bots slow in updateSpeed until
    /// OnTriggerExit with the player clears collided.
    /// </summary>
    public void PlayerCollision()
    {
        collided = true;
        if (isOppositeDirection)
        {
            TrafficManager.DeactivateBot(this);
        }
    }

    /// <summary>
    /// Yaws the body and wheels toward the frame's actual travel, so a lane change shows as a turn.
    /// When deltaTime is 0, the angles and prevPosition stay as they are.
    /// </summary>
    protected void updateBodyAngles()
    {
        if (Time.deltaTime > 0)
        {
            Vector3 velocity = t.position - prevPosition;
            float angle = 0;
            if (direction > 0)
            {
                angle = Vector3.SignedAngle(velocity, Vector3.forward, Vector3.down);
            }
            else
            {
                angle = Vector3.SignedAngle(velocity, Vector3.back, Vector3.down);
            }
            bodyPivot.localEulerAngles = new Vector3(0, angle, 0);
            wheelsPivot.localEulerAngles = new Vector3(0, angle, 0);
            prevPosition = t.position;
        }
    }

    /// <summary>
    /// Layer 13 is ignored. Between two unexploded bots, this one explodes if the other is an
    /// active truck (read through TruckBotController), otherwise it is deactivated at once. Layer 0
    /// objects with a TunnelLightTrigger set isInTunnel.
    /// </summary>
    protected virtual void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.layer == 13)
            return;

        if (col.tag == "Bot")
        {
            BotController otherBot = col.GetComponent<BotController>();
            if (!exploded && !otherBot.exploded)
            {
                collided = true;
                if (otherBot.IsTruckBot == true && (otherBot as TruckBotController).isActive)
                {
                    explodeBot();
                }
                else
                {
                    TrafficManager.DeactivateBot(this);
                }
            }
        }
        else if(col.gameObject.layer == 0)
        {
            TunnelLightTrigger trigger = col.GetComponent<TunnelLightTrigger>();
            if (trigger != null)
            {
                isInTunnel = true;
            }
        }
    }

    /// <summary>
    /// The guard makes repeat calls do nothing and halts customUpdate. Deactivation follows half a
    /// second later, and PlaceRelativeTo clears the flag on reuse.
    /// </summary>
    public void explodeBot()
    {
        if (!exploded)
        {
            exploded = true;
            ExplosionAnimationsManager.Explode(t);
            StartCoroutine(waitAndDeactivate());
        }
    }

    private System.Collections.IEnumerator waitAndDeactivate()
    {
        yield return new WaitForSeconds(0.5f);
        TrafficManager.DeactivateBot(this);
    }

    protected virtual void OnTriggerExit(Collider col)
    {
        if (col.gameObject.layer == 13)
            return;

        if (col.tag == "Player")
        {
            collided = false;
        }
        else if(col.gameObject.layer == 0)
        {
            TunnelLightTrigger trigger = col.GetComponent<TunnelLightTrigger>();
            if(trigger != null)
            {
                isInTunnel = false;
            }
        }
    }

    protected void updateLighting()
    {
        bool newLightValue = false;

        if (isInTunnel || RaceManager.Config.Track == TrackType.Night)
            newLightValue = true;

        if (newLightValue != carLightingValue)
        {
            lightingController.SetActiveFrontLight(newLightValue);
        }
        carLightingValue = newLightValue;
    }

    private void setActiveLeftTurn(bool active)
    {
        lightingController.SetActiveLeftTurn(active);
    }

    private void setActiveRightTurn(bool active)
    {
        lightingController.SetActiveRightTurn(active);
    }

    private void setStopSignalActive(bool active)
    {
        lightingController.SetActiveStopSignals(active);
    }

    /// <summary>
    /// One disk per child of WheelsPivot, not only the four kept in wheelsT.
    /// </summary>
    private void setDisks()
    {
        Transform disksParent = t.Find("WheelsPivot");

        Transform[] wheels = new Transform[disksParent.childCount];
        GameObject[] disks = new GameObject[wheels.Length];

        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i] = disksParent.GetChild(i);
            
            disks[i] = Instantiate(GameManager.Instance.LoadedOther("Disks/Disk_19"), wheels[i], false);
            disks[i].tag = "Disks";
        }
    }
    
    
    /// <summary>
    /// carId is serialized, so it is already set when Awake calls this; carId 66 gets its own scale
    /// and a one-unit backward offset.
    /// </summary>
    private void initializeShadow()
    {
        if (CarShadowPrefab == null)
            CarShadowPrefab = Resources.Load<Transform>("CarShadowPlane");

        Transform shadow = Instantiate(CarShadowPrefab, t);
        shadow.localPosition = new Vector3(0, 0.04f, 0);

        if(carId == 66)
        {
            shadow.localScale = new Vector3(0.34f, 0.77f, 1);
            shadow.localPosition = new Vector3(0, 0.04f, -1f);
        }
    }
}
