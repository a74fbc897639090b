/*
 * Traffic bot that turns into a chasing police car. While inactive it runs the normal bot update
 * until, busy in traffic, it has the player within 2 units behind it or ahead of it. Activate then
 * takes it out of traffic and turns on siren and strobe. From then on it accelerates and steers
 * with the player's own steering input, with x clamped to ±6.4. Touching a Bot-tagged trigger
 * stops it, and after 3 s it returns to traffic.
 */
using System.Collections;
using UnityEngine;

public class PoliceBotController : BotController
{
    public bool isActive { get; private set; }

    private CarController player { get; set; }

    public float speedMS { get; private set; }

    private AudioSource policeSoundSource { get; set; }

    private GameObject policeSignalsContainer { get; set; }

    private bool policeCollided { get; set; }

    private void setActiveParticles(bool active)
    {
        this.policeSoundSource.enabled = active;
        this.policeSignalsContainer.SetActive(active);
    }

    private void deactivate()
    {
        this.player = null;
        // Clearing player doubles updateSpeed's cap, and policeCollided makes customUpdate skip
        // all movement, so the car stands still until the coroutine returns it.
        GameEventsManager.FinishEvent();
        this.StartCoroutine(this.waitAndReturnBot());
        this.speedMS = 0.0f;
        this.policeCollided = true;
    }

    private IEnumerator waitAndReturnBot()
    {
        yield return new WaitForSeconds(3f);
        this.isActive = false;
        TrafficManager.ReturnBotToTraffic(this);
        this.setActiveParticles(false);
    }

    private void updateMovement()
    {
        // A full unit of steering change takes steeringReactionTime seconds toward the input, or
        // aligningTime back to 0; with no player it always recentres.
        float steeringInput = this.player != null ? this.player.inputSteering : 0.0f;
        if (steeringInput == 0.0f)
            this.steeringValue = Mathf.MoveTowards(this.steeringValue, steeringInput, (float) (1.0 / (double) this.aligningTime * (double) Time.deltaTime));
        else
            this.steeringValue = Mathf.MoveTowards(this.steeringValue, steeringInput, (float) (1.0 / (double) this.steeringReactionTime * (double) Time.deltaTime));
        // Lateral speed scales with speedMS / truckMaxSpeed, so at half top speed the car slides
        // half as fast; positions past ±6.4 are clamped, for example x = 7 becomes 6.4.
        Vector3 velocity = Vector3.forward * this.speedMS + new Vector3(this.steeringValue * this.steeringSpeedTruck * (this.speedMS / this.truckMaxSpeed), 0.0f, 0.0f);
        this.t.position += velocity * Time.deltaTime;
        if (Mathf.Abs(this.t.position.x) <= 6.4f)
            return;
        Vector3 position = this.t.position;
        position.x = 6.4f * Mathf.Sign(this.t.position.x);
        this.t.position = position;
    }

    private void updateSpeed()
    {
        float speedFactor = this.player == null ? 2f : 1f;
        this.speedMS += this.accelerationTruck * Time.deltaTime;
        this.speedMS = Mathf.Clamp(this.speedMS, 0.0f, this.truckMaxSpeed * speedFactor);
    }

    protected override void Awake()
    {
        base.Awake();
        this.IsPoliceBot = true;
        this.policeSoundSource = this.GetComponent<AudioSource>();
        this.policeSignalsContainer = this.transform.Find("BodyPivot/Police_Strob").gameObject;
        // Top speed and acceleration are 1.2× and 1.5× those of the player's current car, with c =
        // 150; Mathf.Max with one argument returns it unchanged.
        CarConfig config = new CarConfig(Mathf.Max(ProfileData.CurrentCar.Config.ms * 1.2f), Mathf.Max(ProfileData.CurrentCar.Config.a * 1.5f), 150f, 1f);
        this.ConfigurateCar(config);
        this.setActiveParticles(false);
    }

    public bool Activate(CarController player)
    {
        if (this.isActive)
            return false;
        this.player = player;
        this.policeCollided = false;
        this.isActive = true;
        // Dividing by 3.6 converts km/h to m/s, so the chase starts at the bot's traffic speed.
        this.speedMS = this.speed / 3.6f;
        TrafficManager.RemoveBotFromTraffic(this);
        this.setActiveParticles(true);
        return true;
    }

    public override void customUpdate()
    {
        if (!RaceManager.ReadyToStart || RaceManager.RaceFinished)
            return;
        if (this.isActive)
        {
            if (this.policeCollided)
                return;
            this.updateMovement();
            this.updateSpeed();
            this.updateWheels();
            this.updateBodyAngles();
        }
        else
        {
            base.customUpdate();
            // Activates when bot z − 2 < player z; for example, bot at 100 and player at 99 give
            // −1 and trigger, while player at 97 gives 1 and waits.
            if (!this.IsBusy || CarController.Player.t == null || (double) this.t.position.z - 2.0 - (double) CarController.Player.t.position.z >= 0.0)
                return;
            this.Activate(CarController.Player);
        }
    }

    private float truckMaxSpeed { get; set; }

    private float accelerationTruck { get; set; }

    private float steeringSpeedTruck { get; set; }

    private float steeringValue { get; set; }

    private float steeringReactionTime { get; set; }

    private float aligningTime { get; set; }

    public void ConfigurateCar(CarConfig config)
    {
        Debug.Log("CONF " + this.gameObject.name + ": " + config.ms.ToString() + " " + config.a.ToString() + " " + config.c.ToString());
        // Example for ms 180, a 130, c 150: top speed 50 m/s, acceleration 3, steering speed
        // 330/26 − 4 ≈ 8.69, reaction 0.13 s, aligning 0.2 s.
        this.truckMaxSpeed = config.ms / 3.6f;
        this.accelerationTruck = config.a / 26f - 2f;
        this.steeringSpeedTruck = (config.c + config.ms) / 26f - 4f;
        this.steeringReactionTime = 20f / config.c;
        this.aligningTime = 20f / (config.c - 50f);
        Debug.Log(config.a.ToString() + " " + config.ms.ToString() + " " + config.c.ToString());
    }

    /// <summary>
    /// While active, only the first "Bot" trigger matters. Inactive cars use the normal bot handling.
    /// </summary>
    protected override void OnTriggerEnter(Collider col)
    {
        if (this.isActive)
        {
            if (col.tag == "Bot" && !this.policeCollided)
                this.deactivate();
        }
        else
            base.OnTriggerEnter(col);
    }
}
