/*
 * xUnit facts and theories that check a running race end to end through the RaceWorld base:
 * driving and input, traffic bots, road pieces and props, traffic events, scoring and HUD, and
 * each race mode. Every test builds its scene with StartRace or plain GameObjects, then acts on it
 * by calling input handlers, setting speeds and positions, or sending collider messages with Send.
 * It advances the simulation with Engine.Run, Engine.Frames, Drive or RunUntil and asserts on the
 * cars, bots, static managers and HUD text. State such as PlayerPrefs, ScoreManager,
 * RaceManager.RaceFinished and the TrafficManager spawn calls is global, so settings are written
 * before StartRace and results are read straight from those statics. Each test ends with Clean,
 * which fails it if the engine recorded any exception along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Race jobs 18-23: driving, traffic, road, traffic events, score and HUD, race modes.</summary>
public class RaceTests : RaceWorld
{
    /// <summary>
    /// Fails the test if the engine logged any exception during it; every test calls this last so
    /// an error raised inside a frame is not silently swallowed.
    /// </summary>
    static void Clean() => Assert.Empty(Engine.Exceptions);

    /// <summary>Runs until a traffic car matching <paramref name="match"/> is on the road, the player held at <paramref name="kmh"/>.</summary>
    static BotController WaitForBot(Race race, Func<BotController, bool> match, float kmh = 80)
    {
        // The predicate resets the player's speed every time it is evaluated, so the car holds kmh
        // while traffic builds up, e.g. 80 km/h becomes 80 / 3.6 ≈ 22.2 m/s. Bots in the middle of
        // a lane change are skipped because their currentLine is already the target lane while
        // their position is still between lanes.
        RunUntil(() =>
        {
            race.Player.speedMS = kmh / 3.6f;
            return race.Traffic.activeBots.Any(b => match(b) && !b.isChangingLine);
        });
        // Runs the same query again so the bot returned is the one that ended the wait. The match
        // delegate is called in both places, so it must not have side effects.
        return race.Traffic.activeBots.First(b => match(b) && !b.isChangingLine);
    }

    /// <summary>
    /// Searches inactive children too (the true argument), so a hidden control is still found; the
    /// result is the control's own activeSelf, not whether it shows in the hierarchy. First throws
    /// if no child has that name.
    /// </summary>
    static bool Visible(Race race, string control) => race.Hud.GetComponentsInChildren<Transform>(true).First(t => t.name == control).gameObject.activeSelf;

    // ---- 18. Driving ----

    [Fact]
    public void ButtonsDriveTheCarAndTheHudShowsSpeedAndDistance()
    {
        // A new race starts the player at 30 km/h, which the first assertion checks before any
        // input.
        var race = StartRace();
        var car = race.Player;
        Assert.Equal(30, car.SpeedKMH);
        // Gas and right are pressed inside one Engine.Run so both handlers fire in the same frame;
        // three seconds of driving then move the car into lane 3.
        Engine.Run(() => { race.Input.onDown_go(); race.Input.onDown_right(); });
        Drive(3);
        Assert.True(car.SpeedKMH > 50);
        Assert.Equal(3, car.GetCarLine());
        // The speed and distance fields must show the same values the car and ScoreManager report;
        // the distance is truncated with an int cast, e.g. 31.8 m is shown as "31".
        Assert.Equal(car.SpeedKMH.ToString(), Shown(race.UI, "speedField").text);
        Assert.True(ScoreManager.DistanceTraveled > 30);
        Assert.Equal(((int)ScoreManager.DistanceTraveled).ToString(), Shown(race.UI, "distanceField").text);

        float x = car.t.position.x;
        // Gas and right are released and brake and left pressed together. Braking must bring the
        // car back down to the 30 km/h floor, and left steering must move it more than 2 m in x.
        Engine.Run(() => { race.Input.onUp_go(); race.Input.onUp_right(); race.Input.onDown_left(); race.Input.onDown_break(); });
        Drive(3);
        Assert.Equal(30, car.SpeedKMH);
        Assert.True(car.t.position.x < x - 2);
        Clean();
    }

    /// <summary>
    /// Runs once for each input type; the controllSettings and AutoGas prefs are written before
    /// StartRace so the new race picks them up.
    /// </summary>
    [Theory]
    [InlineData(InputType.BUTTONS)]
    [InlineData(InputType.STEERING)]
    [InlineData(InputType.GYRO)]
    public void EachInputTypeSteersWhileAutoGasDrives(InputType type)
    {
        PlayerPrefs.SetInt("controllSettings", (int)type);
        PlayerPrefs.SetInt("AutoGas", 1);
        var race = StartRace();
        var car = race.Player;
        // Only BUTTONS shows the Left button and only STEERING shows the wheel. With auto gas the
        // Gas button is hidden for every type and the brake covers the full screen.
        Assert.Equal(type == InputType.BUTTONS, Visible(race, "Left"));
        Assert.Equal(type == InputType.STEERING, Visible(race, "Steering"));
        Assert.False(Visible(race, "Gas"));
        Assert.True(Visible(race, "BrakeFullScreen"));

        // Left button, a 100 px drag of the wheel to the left, or the phone tilted 0.3 to the left.
        var touch = new PointerEventData(null) { position = new Vector2(500, 200) };
        // All three steering sources are fed in the same frame: the Left button is pressed only
        // for BUTTONS, while the wheel drag and the tilt are applied every time. Each type should
        // then steer through its own source alone.
        Engine.Run(() =>
        {
            if (type == InputType.BUTTONS) race.Input.onDown_left();
            race.Steer.OnBeginDrag(touch);
            touch.position = new Vector2(400, 200);
            race.Steer.OnDrag(touch);
        });
        // The tilt stays applied while Drive runs, so for GYRO the steering input keeps reading
        // -0.3 g to the left.
        Input.SetAcceleration(new Vector3(-0.3f, 0, 0));
        Drive(3);
        Assert.True(car.SpeedKMH > 50);
        // Buttons steer at full -1, while the 100 px drag from x = 500 to 400 and the -0.3 tilt
        // both give -0.6. The tolerance of 3 decimals allows for float rounding.
        Assert.Equal(type == InputType.BUTTONS ? -1f : -0.6f, car.inputSteering, 3);
        Assert.True(car.t.position.x < -2);

        // Released wheel, a tilt inside the dead zone, and the full-screen brake.
        int speed = car.SpeedKMH;
        // Ending the drag, releasing Left and pressing the full-screen brake together must zero
        // the steering. The 0.04 tilt set next lies inside the gyro dead zone, so it must not
        // steer either.
        Engine.Run(() => { race.Steer.OnEndDrag(touch); race.Input.onUp_left(); race.Input.onDown_break(); });
        Input.SetAcceleration(new Vector3(0.04f, 0, 0));
        Drive(1);
        Assert.Equal(0, car.inputSteering);
        Assert.True(car.SpeedKMH < speed);
        Clean();
    }

    // ---- 19. Traffic ----

    [Fact]
    public void TrafficSpawnsBotsAheadChangesTheirLanesAndDropsThemBehind()
    {
        // Uses two-direction traffic so bots on the left (negative x) are expected to drive
        // opposite to the player.
        var race = StartRace(GameType.Time, TrafficMode.TwoDirections);
        var car = race.Player;
        // 100 km/h is about 27.8 m/s; right is held for the first 60 frames so the player changes
        // lane once while bots are being tracked.
        car.speedMS = 100 / 3.6f;
        Engine.Run(() => { race.Input.onDown_go(); race.Input.onDown_right(); });
        var ahead = new Dictionary<BotController, float>();
        var start = new Dictionary<BotController, Vector2>();
        var spawned = new List<float>();
        var dropped = new List<float>();
        bool changed = false;
        // Watches every pooled bot for 600 frames. A bot that turns busy is a spawn, a bot that
        // stops being busy is a drop, and the last z gap kept in ahead is the distance at which it
        // was dropped.
        for (int f = 0; f < 600; f++)
        {
            Engine.Frames(1);
            if (f == 60) Engine.Run(() => race.Input.onUp_right());
            foreach (var b in race.Bots)
            {
                if (b.IsBusy && !ahead.ContainsKey(b))
                {
                    spawned.Add(b.t.position.z - car.t.position.z);
                    // A newly spawned bot must be registered in its lane's allCars list, and its
                    // direction must match its side of the road.
                    Assert.Equal(b.t.position.x < 0, b.isOppositeDirection);
                    Assert.Contains(b, b.currentLine.allCars);
                    // Stores the spawn x and the lane centre for the lane-change check below; the
                    // check reads start[b] only while the bot is busy, and a busy bot always has
                    // an entry by then.
                    start[b] = new Vector2(b.t.position.x, b.currentLine.lineX);
                }
                // A bot that has left the pool must also be gone from the traffic manager's active
                // list.
                if (!b.IsBusy && ahead.ContainsKey(b)) { dropped.Add(ahead[b]); Assert.DoesNotContain(b, race.Traffic.activeBots); }
                if (b.IsBusy) ahead[b] = b.t.position.z - car.t.position.z; else ahead.Remove(b);
                // A lane change: the bot is handed to the next lane and moves over to it.
                changed |= b.IsBusy && b.currentLine.lineX != start[b].y && Mathf.Abs(b.currentLine.lineX - start[b].y) < 4
                    && Mathf.Abs(b.t.position.x - b.currentLine.lineX) < Mathf.Abs(start[b].x - b.currentLine.lineX) - 1;
            }
        }
        Assert.True(spawned.Count >= 5);
        // Every spawn is expected 88 to 91 m ahead of the player, and at least one bot must be
        // dropped more than 19.5 m behind.
        Assert.All(spawned, dz => Assert.InRange(dz, 88f, 91f));
        Assert.Contains(dropped, dz => dz < -19.5f);
        Assert.True(changed);
        Clean();
    }

    [Fact]
    public void SignalAsksTheBotAheadToChangeLane()
    {
        var race = StartRace(GameType.Time);
        var car = race.Player;
        // Any bot will do; its lane is remembered before the player signals at it.
        var bot = WaitForBot(race, b => true);
        var line = bot.currentLine;
        // The player is matched to the bot's speed and put 25 m straight behind it in the same x,
        // so the signal's target is unambiguous.
        car.speedMS = bot.speed / 3.6f;
        car.t.position = new Vector3(bot.t.position.x, 0, bot.t.position.z - 25);
        Engine.Run(() => race.Input.onDown_signal());
        Drive(0.1f);
        Engine.Run(() => race.Input.onUp_signal());
        var next = bot.currentLine;
        Assert.True(bot.isChangingLine);
        // The bot is handed to the right lane when there is one, otherwise the left; the assertion
        // uses the same order.
        Assert.Same(line.rightLine ?? line.leftLine, next);
        // Allows up to 8 s for the bot to come within 0.7 m of the new lane's centre, after which
        // it must be listed in that lane.
        RunUntil(() => Mathf.Abs(bot.t.position.x - next.lineX) <= 0.7f, 8);
        Assert.Contains(bot, next.allCars);
        Clean();
    }

    [Fact]
    public void BotsThatTouchLeaveTheRoadAndTheCarCrashesByItsSpeed()
    {
        var race = StartRace(GameType.Time, TrafficMode.TwoDirections);
        var car = race.Player;
        // Both bots drive the player's way so they share direction; the second wait excludes the
        // first bot.
        var first = WaitForBot(race, b => !b.isOppositeDirection);
        var second = WaitForBot(race, b => !b.isOppositeDirection && b != first);

        // Two bots that touch: the engine's trigger messages take both off the road.
        second.t.position = first.t.position + new Vector3(0.5f, 0, 1);
        // A 0.05 s step is enough for the overlapping colliders to raise their trigger messages.
        Drive(0.05f);
        Assert.False(first.IsBusy || second.IsBusy);
        Assert.DoesNotContain(first, race.Traffic.activeBots);

        // A slow touch from behind takes the bot's speed.
        var ahead = WaitForBot(race, b => !b.isOppositeDirection);
        // The bot is slowed to 40 km/h and the player hits it at 65 km/h from 4.5 m behind. The
        // player survives and takes the bot's 40 km/h rather than dying.
        Engine.Run(() => ahead.SetSpeed(40));
        car.speedMS = 65 / 3.6f;
        car.t.position = ahead.t.position - new Vector3(0, 0, 4.5f);
        Send(car, ahead.GetComponent<Collider>());
        Assert.False(car.IsDead);
        Assert.Equal(40, car.SpeedKMH);

        // A head-on touch kills the car and removes the bot; in a timed race the car comes back after 2 s.
        var oncoming = WaitForBot(race, b => b.isOppositeDirection);
        // A collision with an oncoming bot is expected to kill the player and free the bot. After
        // 2.2 s the timed race has revived the car at its starting 30 km/h.
        Send(car, oncoming.GetComponent<Collider>());
        Assert.True(car.IsDead);
        Assert.False(oncoming.IsBusy);
        Drive(2.2f);
        Assert.False(car.IsDead);
        Assert.Equal(30, car.SpeedKMH);
        Clean();
    }

    /// <summary>
    /// Builds a standalone lane holding the two bots so CheckBotsSpeed can be called directly, with
    /// no player cars passed in.
    /// </summary>
    [Fact]
    public void ABotSlowsForTheBotAheadOnlyWithinTheGap()
    {
        var race = StartRace(GameType.Time);
        var rear = WaitForBot(race, b => !b.isOppositeDirection);
        var front = WaitForBot(race, b => !b.isOppositeDirection && b != rear);
        var line = new RoadLineInfo(1, rear.t.position.x);
        line.allCars.AddRange(new[] { rear, front });
        Engine.Run(() => { rear.SetSpeed(70); front.SetSpeed(50); });

        // At 45 m the front bot is outside the gap, so the rear bot keeps its own 70 km/h limit.
        front.t.position = rear.t.position + new Vector3(0, 0, 45);
        Engine.Run(() => line.CheckBotsSpeed(new CarController[0]));
        Assert.Equal(70, rear.maxSpeed);

        // At 5 m the rear bot's limit must drop to 5 km/h under the front bot's speed, e.g. 50
        // becomes 45.
        front.t.position = rear.t.position + new Vector3(0, 0, 5);
        int ahead = front.SpeedKMH;
        Engine.Run(() => line.CheckBotsSpeed(new CarController[0]));
        Assert.Equal(ahead - 5, rear.maxSpeed);
        Clean();
    }

    // ---- 20. Road ----

    [Fact]
    public void TheTrackSceneIsLoadedAndItsPiecesChainAheadOfTheCamera()
    {
        // The Night track must load the Patterns_Night scene, set the night ambient colour and use
        // the black road texture with lines for the first road material.
        var race = StartRace(GameType.Endless, TrafficMode.TwoDirections, TrackType.Night);
        Assert.Equal("Patterns_Night", race.Pieces[0].gameObject.scene.name);
        Assert.Equal(ColorConverter.HexToColor("242731"), RenderSettings.ambientSkyColor);
        var road = Resources.Load<RoadTexturesContainer>("RoadTexturesContainer");
        Assert.Same(road.road01_black_withline, road.road01_materials[0].GetTexture("_MainTex"));

        var car = race.Player;
        // The player drives at top speed with gas held so the road has to recycle pieces within
        // 300 frames.
        car.speedMS = car.maxSpeed;
        Engine.Run(() => race.Input.onDown_go());
        var used = new HashSet<RoadPiece>();
        for (int f = 0; f < 300; f++)
        {
            Engine.Frames(1);
            // Every frame exactly three pieces are busy. Ordered by z, each piece starts where the
            // previous one finishes; the last one ends at least 99 m beyond the camera, and the
            // first begins at or behind the player.
            var busy = race.Pieces.Where(p => p.IsBusy).OrderBy(p => p.transform.position.z).ToArray();
            Assert.Equal(3, busy.Length);
            for (int i = 1; i < busy.Length; i++)
                Assert.Equal(busy[i - 1].GetFinishWorldPoint(), busy[i].transform.Find("start").position);
            Assert.True(busy.Last().GetFinishWorldPoint().z - race.Camera.transform.position.z >= 99);
            Assert.True(busy[0].transform.position.z <= car.t.position.z);
            // Free pieces are parked at z = -999. By the end every piece in the pool must have
            // been used at least once and the car must have passed 180 m.
            Assert.All(race.Pieces.Where(p => !p.IsBusy), p => Assert.Equal(-999, p.transform.position.z));
            used.UnionWith(busy);
        }
        Assert.True(car.t.position.z > 180);
        Assert.Equal(race.Pieces.Length, used.Count);
        Clean();
    }

    /// <summary>A box of road (layer and tag "Road") whose top is at <paramref name="top"/>, from z0 to z1.</summary>
    static void RoadBox(float top, float z0, float z1)
    {
        // The box is 10 m wide and 1 m thick, centred 0.5 m below top, so its upper face lies
        // exactly at top between z0 and z1.
        var road = new GameObject("Road") { tag = "Road", layer = LayerMask.NameToLayer("Road") };
        var box = road.AddComponent<BoxCollider>();
        box.center = new Vector3(0, top - 0.5f, (z0 + z1) / 2);
        box.size = new Vector3(10, 1, z1 - z0);
    }

    [Fact]
    public void TheCarShadowTiltsWithTheSlopeAndThePathProbeStopsWhereTheRoadEnds()
    {
        // A slope: 0.5 m higher 2.5 m ahead of the car than 2.5 m behind it.
        RoadBox(0, -4, -1);
        // The two boxes leave a gap from -1 to 1 under the car. The shadow's probes 2.5 m each way
        // land on heights 0 and 0.5, a slope of 0.5 over 5 m.
        RoadBox(0.5f, 1, 4);
        var shadow = Child(new GameObject("Car"), "Shadow").AddComponent<ShadowFix>();
        shadow.RoadTag = "Road";
        Engine.Frames(1);
        // atan2(0.5, 5) is about 5.71 degrees, so the shadow is expected at -95.71 degrees about
        // x: lying flat at -90 and tipped up by the slope. It should sit at y = 0.3.
        var expected = Quaternion.Euler(-90 - Mathf.Atan2(0.5f, 5) * Mathf.Rad2Deg, 0, 0);
        Assert.InRange(Vector3.Angle(expected * Vector3.forward, shadow.transform.forward), 0, 0.1f);
        Assert.InRange(Vector3.Angle(expected * Vector3.up, shadow.transform.rotation * Vector3.up), 0, 0.1f);
        Assert.Equal(0.3f, shadow.transform.position.y, 3);

        // The probe looks 45 degrees down and steps along the road from the spawn; the road ends at z = 9.
        Add<Spawn>().enabled = false;
        RoadBox(0, 5, 9);
        // The probe is created inactive so its fields can be set before it starts, and it is
        // activated only afterwards.
        var probe = Inactive<TwoObjectIdea>();
        probe.transform.rotation = Quaternion.Euler(45, 0, 0);
        probe.count = 20;
        probe.IsRight = probe.IsCreate = true;
        probe.gameObject.SetActive(true);
        Engine.Frames(1);
        var points = Enumerable.Range(0, 20).Select(i => GameObject.Find("rightPoint" + i)).Where(p => p != null).ToArray();
        // Of the 20 requested points, only those that found road exist; 10 to 12 are expected, all
        // between z 0.9 and the road's end at 9.
        Assert.InRange(points.Length, 10, 12);
        Assert.All(points, p => Assert.InRange(p.transform.position.z, 0.9f, 9));
        Clean();
    }

    /// <summary>A script that puts up a sign in its Update, before the billboards' updater runs that frame.</summary>
    sealed class SignPutter : MonoBehaviour
    {
        public Billboard Sign;
        /// <summary>
        /// Creates the sign once, on the first Update, so it exists only from the middle of a frame
        /// onwards.
        /// </summary>
        void Update() { if (Sign == null) Sign = new GameObject("Sign").AddComponent<Billboard>(); }
    }

    [Fact]
    public void ASignPutUpDuringAFrameTurnsToTheCamera()
    {
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        // The camera stands at x = 10 and the sign at the origin. After two frames the sign's
        // forward must point along +x, towards the camera.
        cam.transform.position = new Vector3(10, 0, 0);
        var putter = Add<SignPutter>();
        Add<BillboardGlobalUpdater>();
        Engine.Frames(2);
        Assert.Equal(0, Vector3.Angle(Vector3.right, putter.Sign.transform.forward), 3);
        Clean();
    }

    [Fact]
    public void TheFreeCameraMovesTheWayItLooksAfterTurning()
    {
        var rig = new GameObject("Rig");
        // The free camera is created inactive and its Camera references and control flag are set
        // before it wakes.
        var free = Inactive<InputCam>();
        free.Cam = free.RCCCam = Child(rig, "Camera").AddComponent<Camera>();
        free.IsActiveCameraControl = true;
        free.gameObject.SetActive(true);
        // The right mouse button held while the mouse moves right: a quarter turn.
        Input.SetMouseButton(1, true);
        // The mouse axis is held for one frame only, then cleared. Up arrow for one second must
        // then move the rig about 1 m along x and not at all along z, proving the quarter turn was
        // applied to movement.
        Input.SetAxis("Mouse X", 60);
        Engine.Frames(1);
        Input.SetMouseButton(1, false);
        Input.SetAxis("Mouse X", 0);
        Input.SetKey(KeyCode.UpArrow, true);
        Drive(1);
        Input.SetKey(KeyCode.UpArrow, false);
        Assert.InRange(rig.transform.position.x, 0.9f, 1.1f);
        Assert.Equal(0, rig.transform.position.z, 3);
        Clean();
    }

    // ---- 21. Traffic events ----

    [Fact]
    public void AFlasherEventMovesTheBotsAheadAsideUntilItRunsOut()
    {
        var race = StartRace(GameType.Time);
        var car = race.Player;
        // The flasher HUD container and the roof lamp under the car body are fetched up front;
        // both must switch on with the event and off when it expires.
        var flasherUI = race.EventsUI.transform.Find("flasherContainer").gameObject;
        var lamp = car.transform.Find("BodyPivot/migalca_police_body (1)").gameObject;
        car.speedMS = 100 / 3.6f;
        // The spawn call must succeed, after which the flasher pickup is enabled. Cortege and
        // truck bots are excluded because other tests give them their own lane rules.
        Engine.Run(() => Assert.True(TrafficManager.TryToSpawnFlasher()));
        Assert.True(race.Flasher.enabled);
        var bot = WaitForBot(race, b => !b.isOppositeDirection && !b.IsCortegeBot && !b.IsTruckBot);
        var line = bot.currentLine;
        car.speedMS = bot.speed / 3.6f;
        car.t.position = new Vector3(bot.t.position.x, 0, bot.t.position.z - 25);
        // Touching the pickup disables it. Half a second later the static flag, HUD and lamp are
        // on and the bot ahead has moved out of its lane.
        Send(car, race.Flasher.GetComponent<Collider>());
        Assert.False(race.Flasher.enabled);
        Drive(0.5f);
        Assert.True(CarFlasher.IsFlasherActiveStatic && flasherUI.activeSelf && lamp.activeSelf);
        Assert.True(bot.isChangingLine);
        Assert.NotSame(line, bot.currentLine);
        // After 10 s the event has run out and all three indicators are off again.
        Drive(10);
        Assert.False(CarFlasher.IsFlasherActiveStatic || flasherUI.activeSelf || lamp.activeSelf);
        // The events manager starts an event of its own 15 to 20 s into the race.
        RunUntil(() =>
        {
            car.speedMS = 100 / 3.6f;
            return race.Flasher.enabled || race.Truck.IsBusy || race.Cortege.Any(b => b.IsBusy);
        }, 20);
        Clean();
    }

    [Fact]
    public void ACortegeTakesALaneWithAllItsCarsUntilThePlayerLeavesItBehind()
    {
        var race = StartRace(GameType.Time);
        var car = race.Player;
        car.speedMS = 100 / 3.6f;
        // The three cortege cars must all spawn into one lane, now marked as a cortege lane, 140,
        // 148 and 156 m ahead (8 m apart). A second spawn is refused while one is running.
        Engine.Run(() => Assert.True(TrafficManager.TryToSpawnCortege()));
        Assert.All(race.Cortege, b => Assert.True(b.IsBusy));
        var line = race.Cortege[0].currentLine;
        Assert.True(line.isCortegeLine);
        Assert.Equal(new[] { 140f, 148f, 156f }, race.Cortege.Select(b => Mathf.Round(b.t.position.z - car.t.position.z)));
        Assert.All(race.Cortege, b => Assert.Same(line, b.currentLine));
        Engine.Run(() => Assert.False(TrafficManager.TryToSpawnCortege()));

        // The player moves to the opposite side of the road at x = ±2 so it does not hit the
        // cortege. For 240 frames no ordinary bot may be placed in the cortege lane.
        car.t.position = new Vector3(line.lineX > 0 ? -2 : 2, 0, car.t.position.z);
        for (int f = 0; f < 240; f++)
        {
            car.speedMS = 100 / 3.6f;
            Engine.Frames(1);
            Assert.All(race.Traffic.activeBots.Where(b => !b.IsCortegeBot), b => Assert.NotSame(line, b.currentLine));
        }
        // The player jumps 41 m past the furthest cortege car. The cortege must then free its
        // cars, unmark the lane and clear the static active flag.
        car.t.position = new Vector3(car.t.position.x, 0, race.Cortege.Max(b => b.t.position.z) + 41);
        Drive(0.1f);
        Assert.False(race.Cortege.Any(b => b.IsBusy) || line.isCortegeLine || CortegeBotController.IsCortegeActive);
        Clean();
    }

    [Fact]
    public void TheTruckCarriesThePlayerAndPaysForEachBotItHits()
    {
        var race = StartRace(GameType.Time);
        var car = race.Player;
        var truck = race.Truck;
        car.speedMS = 100 / 3.6f;
        // The truck spawns 140 m ahead at 70 km/h.
        Engine.Run(() => Assert.True(TrafficManager.TryToSpawnTruck()));
        Assert.True(truck.IsBusy);
        Assert.Equal(140, truck.t.position.z - car.t.position.z, 0);
        Assert.Equal(70, truck.SpeedKMH);

        car.t.position = truck.t.position - new Vector3(0, 0, 6);
        // Touching the truck's trigger from 6 m behind parents the player to TruckPivot. After a
        // second the player sits at its local origin and is carried faster than 70 km/h.
        Send(car, truck.transform.Find("TruckTrigger").GetComponent<Collider>());
        Assert.True(car.isOnTruck && truck.isActive);
        Assert.Same(truck.transform.Find("BodyPivot/TruckPivot"), car.t.parent);
        Drive(1);
        Assert.Equal(Vector3.zero, car.t.localPosition);
        Assert.True(car.SpeedKMH > 70);

        // Passing 0 as the speed means the wait does not push the player forward while a bot
        // appears.
        var bot = WaitForBot(race, b => !b.IsTruckBot, 0);
        int score = ScoreManager.Score;
        // A bot in the truck's way: the engine's trigger pays the truck bonus and blows the bot up.
        bot.t.position = truck.t.position + new Vector3(0.5f, 0, 2);
        Drive(0.05f);
        Assert.InRange(ScoreManager.Score - score, 100, 150);
        // botId is kept because a pooled bot may be reused under a new id by the time it is
        // checked.
        int id = bot.botId;
        Drive(0.6f);
        Assert.True(!bot.IsBusy || bot.botId != id);

        // After 10 more seconds the player has been let off and unparented. Three seconds later
        // the truck is inactive, free and gone from the active bots.
        Drive(10);
        Assert.False(car.isOnTruck);
        Assert.Null(car.t.parent);
        Drive(3);
        Assert.False(truck.isActive || truck.IsBusy);
        Assert.DoesNotContain(truck, race.Traffic.activeBots);
        Clean();
    }

    [Fact]
    public void ThePoliceCarChasesThePlayerUntilItHitsABot()
    {
        var race = StartRace(GameType.Time);
        var car = race.Player;
        var police = race.Police;
        car.speedMS = 100 / 3.6f;
        // A spawned police car is busy but not yet chasing; it starts chasing only after it comes
        // within range of the player, 4 m to the side and 1.5 m ahead.
        Engine.Run(() => Assert.True(TrafficManager.TryToSpawnPolice()));
        Assert.True(police.IsBusy);
        Assert.False(police.isActive);

        police.t.position = new Vector3(car.t.position.x + 4, 0, car.t.position.z + 1.5f);
        Drive(0.05f);
        Assert.True(police.isActive);
        Drive(2);
        // After 2 s of chase the police car must be faster than the player.
        Assert.True(police.speedMS * 3.6f > car.SpeedKMH);

        var bot = WaitForBot(race, b => !b.IsPoliceBot, 0);
        // A bot put 2 m in front of the police car must stop it dead.
        bot.t.position = police.t.position + new Vector3(0, 0, 2);
        Drive(0.05f);
        Assert.Equal(0, police.speedMS);
        // A second bot touching the stopped car in its wait returns it no second time.
        Drive(1);
        // A second collision sent during the stop must not free the police car twice. Once the
        // wait has ended, a new spawn must still give a busy, chasing car.
        Send(police, race.Bots.First(b => b != bot).GetComponent<Collider>());
        Drive(2.1f);
        Assert.False(police.isActive || police.IsBusy);
        Assert.DoesNotContain(police, race.Traffic.activeBots);
        car.speedMS = 100 / 3.6f;
        Engine.Run(() => Assert.True(TrafficManager.TryToSpawnPolice()));
        police.t.position = new Vector3(car.t.position.x + 4, 0, car.t.position.z + 1.5f);
        Drive(1.05f);
        Assert.True(police.isActive && police.IsBusy);
        Clean();
    }

    // ---- 22. Score and HUD ----

    [Fact]
    public void DrivingScoresOnTheHudAndTheGoalShowsTheGapToTheBestScore()
    {
        // StartGame loads the profile so a best score of 300 can be stored for Endless
        // two-direction races before the race reads it.
        StartGame();
        ProfileData.Instance.PlayerData.SetBestScore(GameType.Endless, TrafficMode.TwoDirections, 300);
        var race = StartRace(new RaceConfig(GameType.Endless, TrafficMode.TwoDirections, TrackType.Noonday, 0, 1), scene: EmptyRoad);
        var car = race.Player;
        var gap = Shown(race.Goal, "bestScoreField");
        var record = race.Goal.transform.Find("newRecordMarker").gameObject;
        Assert.Equal("300", gap.text);
        Assert.False(record.activeSelf);

        // 110 km/h on the oncoming side: 6 points a metre, with the speed and oncoming bonus timers running.
        car.speedMS = 110 / 3.6f;
        car.t.position = new Vector3(-2, 0, car.t.position.z);
        Engine.Run(() => race.Input.onDown_go());
        Drive(0.5f);
        int score = ScoreManager.Score;
        float metres = ScoreManager.DistanceTraveled;
        Drive(1);
        metres = ScoreManager.DistanceTraveled - metres;
        // Points over the measured second must be 6 per metre, with a tolerance of 7 below and 1
        // above, e.g. 30 m gives 173 to 181.
        Assert.InRange(ScoreManager.Score - score, metres * 6 - 7, metres * 6 + 1);
        Assert.Equal(ScoreManager.Score.ToString(), Shown(race.UI, "scoreField").text);
        Assert.True(ScoreManager.SpeedBonusTime > 1 && ScoreManager.OppositeBonusTime > 1);
        Assert.StartsWith("01", Shown(race.UI, "timeOppositeField").text);
        // Below the best score the goal shows the shortfall, e.g. 300 - 120 = "180".
        Assert.Equal((300 - ScoreManager.Score).ToString(), gap.text);

        // Once the score passes 300 the record marker turns on and the goal shows the excess with
        // a plus sign, e.g. 320 shows "+20".
        RunUntil(() => ScoreManager.Score > 300);
        Engine.Frames(1);
        Assert.True(record.activeSelf);
        Assert.Equal("+" + (ScoreManager.Score - 300), gap.text);
        Clean();
    }

    [Fact]
    public void OvertakesInsideTheComboWindowPayMoreAndTheCountIsShown()
    {
        var race = StartRace(GameType.Time);
        var car = race.Player;
        // Waits at 65 km/h until at least four bots are settled in their lanes, then takes the
        // first four as targets.
        RunUntil(() =>
        {
            car.speedMS = 65 / 3.6f;
            return race.Traffic.activeBots.Count(b => !b.isChangingLine) >= 4;
        });
        Assert.Equal(0, InGameBonusesManager.TotalOvertakes);
        var bots = race.Traffic.activeBots.Where(b => !b.isChangingLine).Take(4).ToArray();
        var gains = new List<int>();
        void Overtake(BotController bot)
        {
            // The player is put 3.5 m towards the centre from the bot (x minus 3.5 times the sign
            // of x) and 4 m ahead at 80 km/h. The overtake zone's exit message is then sent and
            // the score change recorded.
            car.t.position = new Vector3(bot.t.position.x - 3.5f * Mathf.Sign(bot.t.position.x), 0, bot.t.position.z + 4);
            car.speedMS = 80 / 3.6f;
            int score = ScoreManager.Score;
            Send(car, bot.transform.Find("Overtake").GetComponent<Collider>(), "OnTriggerExit");
            gains.Add(ScoreManager.Score - score);
        }

        // The expected gains are 100 for the first overtake and 200 for a second one 1 s later.
        // Repeating the same bot pays 0 and is not counted, and a third one 1 s later pays 300,
        // giving 3 overtakes.
        Overtake(bots[0]);
        Drive(1);
        Overtake(bots[1]);
        Overtake(bots[1]);
        Drive(1);
        Overtake(bots[2]);
        Engine.Frames(1);
        Assert.Equal(new[] { 100, 200, 0, 300 }, gains);
        Assert.Equal(3, InGameBonusesManager.TotalOvertakes);
        Assert.Equal("3", Shown(race.UI, "comboValueField").text);
        Assert.Equal(Localizator.Get("congrats_4"), Shown(race.UI, "comboNameField").text);
        // After 3.1 s without an overtake the combo has lapsed, so the next overtake pays the base
        // 100 again.
        Drive(3.1f);
        Overtake(bots[3]);
        Assert.Equal(100, gains.Last());
        Clean();
    }

    [Fact]
    public void TheOpponentArrowPointsAtTheOpponentAheadOrBehind()
    {
        var race = StartRace(GameType.Endless, scene: EmptyRoad);
        var opponent = new GameObject("Opponent").transform;
        // Reads the alpha of the named arrow group under the arrow UI.
        float Alpha(string arrow) => race.Arrow.transform.Find(arrow).GetComponent<CanvasGroup>().alpha;
        opponent.position = race.Player.t.position + new Vector3(0, 0, 50);
        // An opponent 50 m ahead shows the top arrow and its distance truncated to an int. After
        // it moves 30 m behind, the bottom arrow is shown and the top one hidden.
        OpponentCarArrow.SetTarget(opponent);
        Engine.Frames(1);
        Assert.True(race.Arrow.gameObject.activeSelf);
        Assert.Equal(1, Alpha("topArrowGroup"));
        Assert.Equal(((int)(opponent.position.z - race.Player.t.position.z)).ToString(), Shown(race.Arrow, "distanceTopField").text);
        opponent.position = race.Player.t.position - new Vector3(0, 0, 30);
        Engine.Frames(1);
        Assert.Equal(1, Alpha("bottomArrowGroup"));
        Assert.Equal(0, Alpha("topArrowGroup"));
        Clean();
    }

    [Fact]
    public void TheCampaignGoalFillsTowardsTheNextCupAndTheLastCupEndsTheRace()
    {
        StartGame();
        // The campaign flag is set before the race starts, and the first quest of the first
        // chapter supplies the config.
        CampainManager.Instance.IsACampain = true;
        var race = StartRace(GameData.Instance.GameDataBase.ChaptersCampain[0].QuestCampain[0].Config, scene: EmptyRoad);
        var cup = race.Goal.transform.Find("Cup0").GetComponent<UnityEngine.UI.Image>();
        Assert.True(race.Goal.transform.Find("containerTime").gameObject.activeSelf);
        Assert.False(race.UI.transform.Find("containerScore").gameObject.activeSelf);
        Assert.Equal("/1000", Shown(race.Goal, "careerTimeTargetScore").text);

        // Scoring 1500 passes the first target of 1000, so the target becomes 2000 and cup1 is
        // shown. After the UI catches up, the fill is (1500 - 1000) / (2000 - 1000) = 0.5.
        Engine.Run(() => ScoreManager.AddScore(1500));
        Engine.Frames(1);
        Assert.Equal("/2000", Shown(race.Goal, "careerTimeTargetScore").text);
        Assert.Equal("cup1", cup.sprite.name);
        Drive(1.1f);
        Assert.Equal(0.5f, cup.fillAmount, 3);
        Assert.False(RaceManager.RaceFinished);

        // Adding 5000 would make 6500, but the score is expected to stop at 3000 and the race to
        // end.
        Engine.Run(() => ScoreManager.AddScore(5000));
        Assert.Equal(3000, ScoreManager.Score);
        Assert.True(RaceManager.RaceFinished);
        Clean();
    }

    [Fact]
    public void TheCampaignCheckpointGoalFillsItsOwnCupsTowardsTheNextCheckpoint()
    {
        // The checkpoint mission comes from a RaceWorld helper and supplies both the race config
        // and its checkpoint config.
        var quest = CheckpointMission();
        var race = StartRace(quest.Config, quest.CheckPointConfig, scene: EmptyRoad);
        var cups = Get<UnityEngine.UI.Image[]>(race.Goal, "cupTopImagesCheckpoints");
        Assert.True(race.Goal.transform.Find("containerCheckpoints").gameObject.activeSelf);
        Assert.Equal("cup0", cups[0].sprite.name);

        // Half way to the first checkpoint (1000 m), then past it: the next cup is shown.
        race.Player.t.position += new Vector3(0, 0, 500);
        Drive(1.1f);
        Assert.InRange(cups[0].fillAmount, 0.5f, 0.55f);
        race.Player.t.position += new Vector3(0, 0, 600);
        Drive(0.1f);
        Assert.Equal("cup1", cups[0].sprite.name);
        Clean();
    }

    // ---- 23. Race modes ----

    static string SaveMeTitle(Race race) => race.SaveMe.gameObject.activeSelf ? race.SaveMe.transform.Find("Title").GetComponent<UnityEngine.UI.Text>().text : null;

    [Fact]
    public void AnEndlessRaceEndsOnTheFirstCrash()
    {
        // In Endless mode a single crash must finish the race, show the Crash! panel, fade the
        // in-race HUD to 0 alpha, copy the score into the result and leave the car standing still.
        var race = StartRace(GameType.Endless);
        var car = race.Player;
        Send(car, WaitForBot(race, b => true).GetComponent<Collider>());
        Assert.True(RaceManager.RaceFinished);
        Assert.Equal("Crash!", SaveMeTitle(race));
        Assert.Equal(0, race.UI.transform.Find("GameProcessContainer").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(ScoreManager.Score, ScoreManager.Instance.result.score);
        float z = car.t.position.z;
        Drive(1);
        Assert.Equal(z, car.t.position.z);
        Clean();
    }

    [Fact]
    public void ARaceWithLivesRespawnsTheCarUntilTheLastIsLost()
    {
        // The last RaceConfig argument gives 3 lives. The first two crashes revive the car after
        // 2.2 s, and only the third finishes the race and leaves it dead.
        var race = StartRace(new RaceConfig(GameType.Endless, TrafficMode.OneDirection, TrackType.Noonday, 0, 3));
        var car = race.Player;
        for (int crash = 1; crash <= 3; crash++)
        {
            Send(car, WaitForBot(race, b => true).GetComponent<Collider>());
            Assert.True(car.IsDead);
            Assert.Equal(crash == 3, RaceManager.RaceFinished);
            Drive(2.2f);
            Assert.Equal(crash == 3, car.IsDead);
        }
        Assert.Equal("Crash!", SaveMeTitle(race));
        Clean();
    }

    [Fact]
    public void ATimedRaceCountsDownAndEndsWhenTheTimeIsOver()
    {
        // 5 s on the clock shows "05". After 1.1 s it shows "03", so 3.9 s left is truncated to a
        // whole second.
        var race = StartRace(new RaceConfig(GameType.Time, TrafficMode.OneDirection, TrackType.Noonday, 5, 0));
        var time = Shown(race.UI, "raceTimeLeftTopPanel");
        Assert.Equal("05", time.text);
        Drive(1.1f);
        Assert.Equal("03", time.text);
        // At 4.9 s the race is still running; at 5.1 s it has finished with "Time is over!" and
        // "00".
        Drive(3.8f);
        Assert.False(RaceManager.RaceFinished);
        Drive(0.2f);
        Assert.True(RaceManager.RaceFinished);
        Assert.Equal("Time is over!", SaveMeTitle(race));
        Assert.Equal("00", time.text);
        Clean();
    }

    [Fact]
    public void ACheckpointRaceAddsEachCheckpointsTimeAndEndsAtTheLast()
    {
        // Three checkpoints at 100, 200 and 300 m, adding 4, 2 and 0 s respectively, on top of an
        // 8 s limit.
        var race = StartRace(new RaceConfig(GameType.Checkpoint, TrafficMode.OneDirection, TrackType.Noonday, 8, 0),
            new CheckPointConfig(new float[] { 100, 200, 300 }, new float[] { 4, 2, 0 }), scene: EmptyRoad);
        var car = race.Player;
        var checkPoint = UnityEngine.Object.FindObjectOfType<CheckPoint>();
        Assert.Equal(100, checkPoint.transform.position.z);
        Assert.False(race.UI.transform.Find("containerScore").gameObject.activeSelf);

        // At 40 m/s the first checkpoint is passed after about 2 s: 8 - 2 + 4 s are left.
        RunUntil(() =>
        {
            car.speedMS = 40;
            return ScoreManager.CurrentCheckpointIndex == 1;
        });
        Assert.Equal(200, checkPoint.transform.position.z);
        Engine.Frames(1);
        Assert.InRange(ScoreManager.Instance.Timer, 9.5f, 10.5f);
        Assert.Equal(((int)ScoreManager.Instance.Timer).ToString("00"), Shown(race.UI, "raceTimeLeftTopPanel").text);
        RunUntil(() =>
        {
            car.speedMS = 40;
            return RaceManager.RaceFinished;
        });
        // Reaching the third checkpoint finishes the race with an actual score of 3 and no save-me
        // panel. After 1.5 s the finish background is shown.
        Assert.Equal(3, ScoreManager.GetActualScore());
        Assert.Null(SaveMeTitle(race));
        Drive(1.5f);
        Assert.True(race.Finish.transform.Find("finishBackground").gameObject.activeSelf);
        Clean();
    }

    [Fact]
    public void ACardsRaceEndsWhenEachColourIsCollectedAndExtraCardsCostTime()
    {
        var cards = new[]
        {
            new CardConfig(TrafficCardType.Red, 5, 1, 20, 40),
            new CardConfig(TrafficCardType.Green, 5, 2, 20, 40),
            new CardConfig(TrafficCardType.Blue, 5, 1, 20, 40),
        };
        var race = StartRace(new RaceConfig(GameType.Cards, TrafficMode.OneDirection, TrackType.Noonday, 60, 0), cards: cards, scene: EmptyRoad);
        // The car must have exactly one BoxCollider, its trigger, which is used as the other
        // collider in every card message.
        var trigger = race.Car.GetComponents<BoxCollider>().Single();
        var all = CardMode.Instance.Cards;
        Assert.True(trigger.isTrigger);
        Assert.Equal(new[] { TrafficCardType.Red, TrafficCardType.Green, TrafficCardType.Blue }, all.Select(c => c.Data.CardType));

        // A card taken moves 20-40 m ahead; the zone's exit after the pickup leaves it there, a later miss moves it again.
        var zone = all[0].transform.parent;
        float z = zone.position.z;
        Send(all[0], trigger);
        Assert.Equal(new[] { 1, 0, 0 }, CardMode.Instance.CardCounter);
        Assert.InRange(zone.position.z - z, 20, 40);
        z = zone.position.z;
        Send(zone, trigger, "OnTriggerExit");
        Assert.Equal(z, zone.position.z);
        Send(zone, trigger, "OnTriggerExit");
        Assert.InRange(zone.position.z - z, 20, 40);
        // One of each colour is taken, which makes two red against a red target of 1. After a
        // frame the timer is expected about 5 s under the 60 s start.
        Send(all[0], trigger);
        Send(all[1], trigger);
        Send(all[2], trigger);
        Engine.Frames(1);
        Assert.InRange(ScoreManager.Instance.Timer, 54.5f, 55f);
        Assert.False(RaceManager.RaceFinished);
        // The second green meets the green target of 2 and ends the race. The red counter stays at
        // 1 although two red cards were taken.
        Send(all[1], trigger);
        Assert.True(RaceManager.RaceFinished);
        Assert.Equal(new[] { 1, 2, 1 }, CardMode.Instance.CardCounter);
        Clean();
    }

    [Fact]
    public void APoliceCarComesUpFromBehindRidesAlongsideThenDropsBack()
    {
        var race = StartRace(scene: EmptyRoad);
        var car = race.Player;
        var police = race.PoliceAI.transform;
        // Resets the player to 100 km/h each time a RunUntil predicate is evaluated and passes the
        // condition through unchanged.
        bool At100(bool done) { car.speedMS = 100 / 3.6f; return done; }
        // Schedules the next police appearance; the test then allows up to 30 s for it to appear.
        Engine.Run(() => race.Traffic.GeneratePoliceTime());

        // 10-29 s later it appears 20 m behind, a lane to the right of the player (lane 1), and comes up at 2 m/s.
        RunUntil(() => At100(police.gameObject.activeSelf), 30);
        Drive(0.1f);
        Assert.True(race.Traffic.IsPoliceTime);
        // The police car appears 15 to 21 m behind, 3.5 m to the player's right, and must close to
        // within 1 m within 12 s.
        Assert.InRange(car.t.position.z - police.position.z, 15, 21);
        Assert.Equal(car.t.position.x + 3.5f, police.position.x, 3);
        RunUntil(() => At100(car.t.position.z - police.position.z < 1), 12);
        int frames = 0;
        // For another 240 frames it must stay 0 to 1 m behind, riding alongside the player.
        RunUntil(() => At100(++frames > 240), 5);
        Assert.InRange(car.t.position.z - police.position.z, 0, 1);

        // It follows for 5 s, then drops back and leaves the road once 50 m behind; the next one is scheduled.
        RunUntil(() => At100(!police.gameObject.activeSelf), 20);
        Assert.False(race.Traffic.IsPoliceTime);
        Assert.True(car.t.position.z - police.position.z >= 50);
        RunUntil(() => At100(police.gameObject.activeSelf), 30);
        Clean();
    }
}
