/*
 * Drives a police car that trails the player's car along a Dreamteck spline and then runs one of
 * two randomly chosen patterns. OnEnable picks a rear spline by the player's lane and starts two
 * coroutines. LateCustom runs the follower forward while the scanner sees no nearby car and
 * backward otherwise. CustomUpdate waits for the spline's end and then runs a timed speed and
 * lateral pattern. Update moves SplinePoint toward a target ahead of the player, and disabling the
 * object resets the state that the next enable relies on.
 */
using System.Collections;
using Dreamteck.Splines;
using UnityEngine;

public class PoliceAI : BotController
{
    private TypePosition typePosition = TypePosition.BACK;
    private CarController CarController;
    private Coroutine UpdateRoutine;
    private Coroutine slowUpdate;
    private Coroutine LateRoutine;
    public Transform SplinePoint;
    public SplineComputer RightBack;
    public SplineComputer LeftBack;
    public SplineComputer RightForward;
    public SplineComputer LeftForward;
    public PoliceScanner Scanner;
    private PoliceType Type;
    private float Xpos;
    private float X;
    private float ZRight;
    private bool IsStartEvent;
    private bool IsType1Complete;
    private float lastSpeedCarType;
    private bool IsType2Complete;
    private RaycastHit hit;
    /// <summary>
    /// Position of the second control point (index 1) of the LeftBack spline.
    /// </summary>
    private Vector3 PoliceLeftPosition { get { return LeftBack.GetPointPosition(1); } }

    /// <summary>
    /// Target for SplinePoint: lateral position Xpos, the player's height, and 5 units ahead of the
    /// player on z.
    /// </summary>
    private Vector3 CPPosition
    {
        get { return new Vector3(Xpos, CarController.transform.position.y, CarController.transform.position.z + 5); }
    }

    /// <summary>
    /// Looked up with GetComponent on every access.
    /// </summary>
    private SplineFollower PoliceSplineFollower { get { return GetComponent<SplineFollower>(); } }

    private void SplineDirectionForward(bool trigger)
    {
        PoliceSplineFollower.direction = trigger ? Spline.Direction.Forward : Spline.Direction.Backward;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    private void OnEnable()
    {
        CarController = GameManager.Instance.CurrentCar.GetComponent<CarController>();
        // The layer ignore is global, and OnDisable does not turn it back off.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Police"), LayerMask.NameToLayer("Bot"), true);
        TrafficManager.Instance.IsPoliceTime = true;
        Xpos = CarController.transform.position.x;
        // Player lane numbers up to 2 get RightBack and 3 or more get LeftBack; for example, lane
        // 3 gives LeftBack.
        PoliceSplineFollower.computer = GetSideComputer();
        SplinePoint.position = CarController.transform.position;
        // Keeps x and z but drops the car to height 0.
        this.transform.position = new Vector3(this.transform.position.x, 0,
            this.transform.position.z);
        initializeWheelsData();
        direction = 1;
        // backDistance is the gap to the player at which CustomUpdate disables the car.
        backDistance = 50;
        SetBotActive(true);
        UpdateRoutine = StartCoroutine(CustomUpdate());
        // Both handles are kept so that OnDisable can stop them.
        LateRoutine = StartCoroutine(LateCustom());
    }

    private SplineComputer GetSideComputer()
    {
        if (CarController.GetCarLine() <= 2)
        {
          return   RightBack;
        }
        return LeftBack;
    }

    private void OnDisable()
    {
        if (UpdateRoutine != null)
            StopCoroutine(UpdateRoutine);
        if (LateRoutine != null)
            StopCoroutine(LateRoutine);
        // Type back to NONE and the follower at percent 0 with no spline, so the next enable
        // starts again from the spline's beginning; the two flags that switch Move to the stored
        // speed are cleared too.
        Type = PoliceType.NONE;
        Xpos = 0;
        PoliceSplineFollower.Restart(0);
        PoliceSplineFollower.computer = null;
        // Clearing IsPoliceTime stops Move from moving SplinePoint.
        TrafficManager.Instance.IsPoliceTime = false;
        IsType1Complete = false;
        IsType2Complete = false;
        TrafficManager.Instance.GeneratePoliceTime();
    }

    private void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }

    /// <summary>
    /// Runs once per frame after rendering and drives the spline follower, not SplinePoint.
    /// </summary>
    private IEnumerator LateCustom()
    {
        var late = new WaitForEndOfFrame();
        bool IsRighted = false;
        bool IsLefted = false;
        while (true)
        {
            float posX = CarController.transform.position.x;
            SetSpeed(CarController.SpeedKMH);
            // IsClearRoad is false when any traffic car is within 20 units of the scanner; then
            // the follower reverses at 5, and Xpos snaps back to the player's x so that CPPosition
            // lines up with the player again.
            if (Scanner.IsClearRoad(TrafficManager.Instance.linesInfo))
            {
                SplineDirectionForward(true);
                PoliceSplineFollower.followSpeed = 2f;
                if (!IsRightFree() && IsLeftFree())
                {
                    IsLefted = true;
                }
            }
            else
            {
                SplineDirectionForward(false);
                Xpos = CarController.transform.position.x;
                PoliceSplineFollower.followSpeed = 5f;
                IsRighted = false;
                IsLefted = false;
            }

            yield return late;
        }
    }

    void Move()
    {
        if (!TrafficManager.Instance.IsPoliceTime)
            return;
        // Speed in units per second: the player's speedMS until a pattern starts, then
        // lastSpeedCarType; for example, a player at 30 gives 27 in the first phase and 9 after
        // it.
        float speed = IsType1Complete || IsType2Complete ? lastSpeedCarType : CarController.speedMS;
        SplinePoint.transform.position = Vector3.MoveTowards(SplinePoint.transform.position,
            CPPosition, Time.deltaTime * speed);
        updateWheels();
        updateBodyAngles();
        updateLighting();
    }

    void Update()
    {
        Move();
    }

    /// <summary>
    /// State machine run once per frame. Type is never reset inside the loop, so a chosen pattern
    /// repeats every pass until the backDistance check disables the object.
    /// </summary>
    private IEnumerator CustomUpdate()
    {
        while (true)
        {
            switch (Type)
            {
                case PoliceType.NONE:
                    // Percent 1 is the end of the spline; Random.Range with int bounds excludes 3,
                    // so the value is 1 or 2.
                    if (PoliceSplineFollower.result.percent == 1.0f)
                        Type = (PoliceType) Random.Range(1, 3);
                    break;
                // After 5 s, slow to 90% of the player's current speed, then after 2 s to 30%;
                // each repeat starts again at 90%.
                case PoliceType.TYPE_1:
                    yield return new WaitForSeconds(5f);
                    IsType1Complete = true;
                    lastSpeedCarType = CarController.speedMS * 0.9f;
                    yield return new WaitForSeconds(2f);
                    lastSpeedCarType = CarController.speedMS * 0.3f;

                    // SetActive(false) fires OnDisable, which stops this coroutine.
                    if (Vector3.Distance(transform.position, CarController.transform.position) >= backDistance) gameObject.SetActive(false);
                    break;

                case PoliceType.TYPE_2:
                    IsType2Complete = true;
                    lastSpeedCarType = CarController.speedMS * 0.9f;
                    // Xpos slides toward the player's side at 5 units per second; the loop tests
                    // the car's own x, so it ends only when the car itself passes -4 or 4.
                    if (CarController.transform.position.x < transform.position.x)
                    {
                        while (transform.position.x > -4)
                        {
                            Xpos -= Time.deltaTime * 5;
                            yield return null;
                        }
                    }
                    else
                    {
                        while (transform.position.x < 4)
                        {
                            Xpos += Time.deltaTime * 5;
                            yield return null;
                        }
                    }

                    lastSpeedCarType = CarController.speedMS * 0.3f;
                    if (Vector3.Distance(transform.position, CarController.transform.position) >= backDistance) gameObject.SetActive(false);
                    break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Uses world axes for player lanes up to 2: nothing within 2 units to the right, and nothing
    /// within 30 units ahead of a point 2 units to the right. It writes the shared hit field.
    /// </summary>
    private bool IsRightFree()
    {
        return CarController.GetCarLine() <= 2 && !Physics.Raycast(transform.position, Vector3.right, out hit, 2f) && !Physics.Raycast(transform.position + Vector3.right * 2f, Vector3.forward, out hit, 30f);
    }

    /// <summary>
    /// Only TYPE_1 acts: for 5 s the car moves at 60 units per second toward x = X at the player's
    /// z, then after 2 s more it disables itself and clears IsStartEvent.
    /// </summary>
    private IEnumerator Event(PoliceType type)
    {
        if (type == PoliceType.TYPE_1)
        {
            var timer = 0.0f;
            while (timer < 5)
            {
                this.transform.position =
                    Vector3.MoveTowards(this.transform.position, new Vector3(X, this.transform.position.y, CarController.transform.position.z), Time.deltaTime * 60);

                timer += Time.deltaTime;
                yield return null;
            }

            yield return new WaitForSeconds(2.0f);
            gameObject.SetActive(false);
            IsStartEvent = false;
        }
    }

    /// <summary>
    /// Mirror of IsRightFree for player lanes 3 and up, checking to the left.
    /// </summary>
    private bool IsLeftFree()
    {
        return CarController.GetCarLine() >= 3 && !Physics.Raycast(transform.position, Vector3.left, out hit, 2f) && !Physics.Raycast(transform.position + Vector3.left * 2f, Vector3.forward, out hit, 30f);
    }

    private bool IsForwardFree()
    {
        // Uses the car's own forward axis, unlike the side checks, which use world axes.
        return !Physics.Raycast(transform.position, transform.forward, out hit, 30f);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.localPosition, transform.localPosition + Vector3.right * 5);
        Gizmos.DrawLine(transform.localPosition, transform.localPosition + Vector3.forward * 20);
    }

    /// <summary>
    /// Every 0.2 s, finds the road line whose allCars holds this car and multiplies the speed of
    /// every other car in it by 10. The break leaves only the inner loop, so a later line holding
    /// this car replaces the earlier match.
    /// </summary>
    private IEnumerator SlowUpdate()
    {
        var wait = new WaitForSeconds(0.2f);
        while (true)
        {
            yield return wait;
            RoadLineInfo ownLine = null;
            foreach (var info in TrafficManager.Instance.linesInfo)
                foreach (var bot in info.allCars)
                    if (bot == this)
                    {
                        ownLine = info;
                        break;
                    }

            foreach (var bot in ownLine.allCars)
                if (bot != this)
                    bot.speed *= 10;
        }
    }
}
