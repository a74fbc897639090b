/*
 * Drives an AI opponent car by setting the input flags each frame, which SteeringValue turns into
 * steering of -1, 0 or 1. Start waits until TrafficManager exposes its bot list, then registers
 * the car with the opponent arrow and name label. Update picks a mode from the car's z: full
 * throttle when more than 10 behind the player or before z 100, random braking and lane drifting
 * when more than 120 ahead, and otherwise the traffic grid. In grid mode it rebuilds a 4-lane by
 * 9-row occupancy grid of nearby bots, which updateInput then reads to steer, brake or accelerate.
 * myPos, myLine and the grid are fields that every helper shares, so they must be refreshed before
 * updateInput runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAI : MonoBehaviour
{
    private const bool PLAYER_CHECK_ENABLED = false;

    //на основе подсчетов матриц(сетки) вокруг машины задается поведение ИИ
    //если одна машина слишком близко, проверяется, где нет препятствий и едем в этот просвет
    //также проверяется желаемая скорость на разной дальности

    public bool IsLeft;
    public bool IsRight;
    public bool IsGo;
    public bool IsBreak;
    public bool IsSignal;
    /// <summary>
    /// Each grid column is one lane from linesX, and each row is gridStep apart along z.
    /// </summary>
    private int obstaclesGridWidth = 4;
    private int obstaclesGridDepth = 9;
    private float gridStep = 3.3f;
    /// <summary>
    /// getLineFromX needs these lane centres in ascending order, one per grid column.
    /// getPointFromCoords repeats the same values in its switch.
    /// </summary>
    private float[] linesX = new float[]{-5.5f,-2f, 2f, 5.5f};
    private CarController car;
    private int[,] grid;
    private float[,] gridSpeeds;
    private List<BotController> bots;
    private int myLine;
    private Vector3 myPos;
    /// <summary>
    /// While positive, the turn signal is on. It counts down and is re-armed with a random value
    /// once below -0.2.
    /// </summary>
    private float signalSimulatioTimer;
    private bool initialized;
    private float randomLineSwitchTimer;
    private float randomLineSwitchDir;

    /// <summary>
    /// Starts at 0, so the first far-ahead frame brakes once and resets the timer to 1. After that
    /// the car brakes for one frame roughly every second.
    /// </summary>
    private float randomBreakTimerWhenOutOfCamera;

    public float SteeringValue
    {
        get
        {
            // If both flags are set, left wins.
            if (IsLeft)
            {
                return -1;
            }

            if (IsRight)
            {
                return 1;
            }

            return 0;
        }
    }

    public RaceRecord Record { get; set; }

    private IEnumerator Start()
    {
        car = GetComponent<CarController>();
        grid = new int[obstaclesGridWidth, obstaclesGridDepth];
        gridSpeeds = new float[obstaclesGridWidth, obstaclesGridDepth];
        // bots starts null, so the loop always yields at least one frame before reading the bot
        // list. initialized keeps Update from using the grid or the bot list before they exist.
        while (bots == null)
        {
            yield return null;
            bots = TrafficManager.Instance.activeBots;
        }

        initialized = true;
        OpponentCarArrow.SetTarget(transform);
        OpponentCarUI.SpawnUI(this);
    }

    private void Update()
    {
        if (!initialized || !RaceManager.ReadyToPlay) return;
        // Steering and signal are cleared every frame, but IsGo and IsBreak are not. On a frame
        // where findDirForTurning finds a turn, they keep their values from the previous frame.
        IsLeft = false;
        IsRight = false;
        IsSignal = false;
        if (transform.position.z < CarController.Player.transform.position.z - 10f)
        {
            IsGo = true;
            IsLeft = false;
            IsRight = false;
            IsBreak = false;
        }
        else if (transform.position.z > CarController.Player.transform.position.z + 120f)
        {
            IsGo = true;
            IsLeft = false;
            IsRight = false;
            IsBreak = false;
            randomBreakTimerWhenOutOfCamera -= Time.deltaTime;
            // Cycle of about 2 s: 1 s driving straight, about 0.1 s below 0 to pick a random sign,
            // about 0.9 s below -0.1 steering (left for a positive sign, right for a negative
            // one), then a reset to 1 below -1.
            randomLineSwitchTimer -= Time.deltaTime;
            if (randomBreakTimerWhenOutOfCamera < 0)
            {
                IsBreak = true;
                IsGo = false;
                randomBreakTimerWhenOutOfCamera = 1;
            }

            if (randomLineSwitchTimer < -1)
            {
                randomLineSwitchTimer = 1;
            }
            else if (randomLineSwitchTimer < -0.1f)
            {
                IsLeft = randomLineSwitchDir > 0;
                IsRight = randomLineSwitchDir < 0;
            }
            else if (randomLineSwitchTimer < 0)
            {
                randomLineSwitchDir = Mathf.Sign(Random.Range(-1f, 1f));
            }
        }
        else if (transform.position.z < 100)
        {
            IsGo = true;
            IsLeft = false;
            IsRight = false;
            IsBreak = false;
        }
      else{
          // Lane and position must be set before the grid is built, because getZFromCoord and
          // updateInput read them.
          myPos = transform.position;
            myLine = getLineFromX(myPos.x);
            updateObstaclesGrid();
            updateInput();
      }
      
    }

    private void updateInput()
    {
        //пытаемся ехать вперед на одной линии
        var free = lineIsFree(myLine, obstaclesGridDepth);
        // updateObstaclesGrid has already run this frame. findDirForTurning is only called when
        // the own lane is blocked somewhere in its 9 rows; if it finds a gap, its steering stands
        // and this block is skipped.
        if (free || !findDirForTurning())
        {
            if (!free)
            {
                simulateSignal();
            }
            Vector3 p = getPointFromCoords(myLine, 0);
            // Blocked within the first 3 rows (from 3 behind to about 3.6 ahead). Any lane above 0
            // takes the first branch, so the right-hand check is only reached from lane 0. p was
            // already computed, so steering still aims at the current lane centre, and the new
            // myLine only affects the braking check below.
            if (!lineIsFree(myLine, 3))
            {
                if (myLine > 0)
                {
                    if (lineIsFree(myLine - 1, 3))
                    {
                        myLine--;
                    }
                }
                else if (myLine < obstaclesGridWidth - 2)
                {
                    if (lineIsFree(myLine + 1, 3))
                    {
                        myLine++;
                    }
                }
            }

            // Steer back toward the lane centre when more than 0.5 off. For example, at x = -1 in
            // lane 1 (centre -2), the offset is -1, so the car steers left.
            float dx = Mathf.Abs(p.x - myPos.x);
            if (dx > 0.5f)
            {
                float offsetX = p.x - myPos.x;
                IsLeft = offsetX < 0;
                IsRight = offsetX > 0;
            }
            if (!IsLeft && !IsRight)
            {
                // Brake when a bot slower than this car is in rows 2 to 5 (about 3.6 to 13.5
                // ahead), or any bot is in row 1, about 0.3 ahead. Row 0, behind the car, is
                // ignored.
                if (grid[myLine, 5] == 1 && car.SpeedKMH > gridSpeeds[myLine, 5] || grid[myLine, 4] == 1 && car.SpeedKMH > gridSpeeds[myLine, 4] ||
                    grid[myLine, 3] == 1 && car.SpeedKMH > gridSpeeds[myLine, 3] || grid[myLine, 2] == 1 && car.SpeedKMH > gridSpeeds[myLine, 2] ||
                    grid[myLine, 1] == 1)
                {
                    IsBreak = true;
                    IsGo = false;
                }
                else
                {
                    IsBreak = false;
                    IsGo = true;
                }
            }
            else
            {
                IsBreak = false;
                IsGo = true;
            }
        }
    }

    private void simulateSignal()
    {
        if (signalSimulatioTimer > 0)
        {
            IsSignal = true;
        }

        signalSimulatioTimer -= Time.deltaTime;
        if (signalSimulatioTimer < -0.2f)
        {
            signalSimulatioTimer = Random.Range(0.2f, 1f);
        }
    }

    private bool findDirForTurning()
    {
        var rightMostTurn = false;
        var leftMostTurn = false;
        // Scans from the full depth down to the own lane's first obstacle row and stops at the
        // deepest depth where a neighbouring lane is clear from row 0 up to it. Left is tested
        // first, so at equal depth it wins. For example, with an obstacle at row 4 the adjacent
        // lane must be clear through at least rows 0 to 3.
        for (int i = getFirstObstacleOnMyLine(myLine), j = obstaclesGridDepth; !rightMostTurn && !leftMostTurn && j >= i; j--)
        {
            if (myLine > 0)
            {
                if (lineIsFree(myLine - 1, j))
                {
                    leftMostTurn = true;
                    break;
                }
            }
            if (myLine < obstaclesGridWidth - 1)
            {
                if (lineIsFree(myLine + 1, j))
                {
                    rightMostTurn = true;
                    break;
                }
            }
        }

        if (!rightMostTurn && !leftMostTurn)
        {
            if (myLine > 1 && lineIsFree(myLine - 2, 3))
            {
                IsBreak = true;
            }
            else if (myLine < obstaclesGridWidth - 2 && lineIsFree(myLine + 2, 3))
            {
                IsBreak = true;
            }
        }

        if (rightMostTurn && leftMostTurn)
        {
            IsRight = true;
            IsLeft = false;
        }
        else
        {
            IsRight = rightMostTurn;
            IsLeft = leftMostTurn;
        }

        return IsRight || IsLeft;
    }

    private void updateObstaclesGrid()
    {
        // Every cell is cleared first, so cells hold only this frame's bots.
        for (var x = 0; x < obstaclesGridWidth; x++)
        {
            for (var z = 0; z < obstaclesGridDepth; z++)
            {
                grid[x, z] = 0;
                gridSpeeds[x, z] = 0;
            }
        }

        var distThreshold = new Vector2(1.5f, 4);
        for (var z = 0; z < obstaclesGridDepth; z++)
        {
            var targetZ = getZFromCoord(z); //в позиции следующего куска грида вычисляем позицию в глобальном
            for (var i = 0; i < bots.Count; i++)
            {
                BotController bot = bots[i];
                Vector3 botPos = bots[i].transform.position; //позиция бота
                var botCoordX = getLineFromX(botPos.x);
                // A bot marks every row whose z is within 4 of its own. With myPos.z = 100 and a
                // bot at 106, rows 2 (103.6) and 3 (106.9) are marked, while rows 1 (100.3) and 4
                // (110.2) are not. A later bot in the same cell overwrites the stored speed.
                if (targetZ < botPos.z + distThreshold.y && targetZ > botPos.z - distThreshold.y)
                {
                        grid[botCoordX, z] = 1;
                        gridSpeeds[botCoordX, z] = bot.SpeedKMH;
                        // A bot early in a lane change also blocks the lane it is moving toward,
                        // chosen by the sign of targetX minus its x.
                        if (bot.isChangingLine && bot.changingLingTime < 0.5f)
                        {
                            if (botCoordX > 0)
                        {
                            if(bot.targetX - botPos.x < 0){
                                grid[botCoordX - 1, z] = 1;
                                gridSpeeds[botCoordX - 1, z] = bot.SpeedKMH;
                            }
                        }

                        if (botCoordX < obstaclesGridWidth - 1)
                        {
                            if(bot.targetX - botPos.x > 0){
                                grid[botCoordX + 1, z] = 1;
                                gridSpeeds[botCoordX + 1, z] = bot.SpeedKMH;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the lanes while the distance keeps shrinking and returns the lane just before it
    /// grows, or the last lane. For x = 1 the distances are 6.5, 3, 1 and 4.5, so it returns 2. An
    /// x at least 100 away from the first lane returns -1.
    /// </summary>
    private int getLineFromX(float x)
    {
        var minDistance = 100f;
        for (var i = 0; i < obstaclesGridWidth; i++)
        {
            var distance = Mathf.Abs(linesX[i] - x);
            if (distance < minDistance)
            {
                minDistance = distance;
                if (i == obstaclesGridWidth - 1)
                {
                    return i;
                }
            }
            else
            {
                return i - 1;
            }
        }

        throw new System.Exception("Error in getLineFromX");
    }

    private Vector3 getPointFromCoords(int x, int z)
    {
        float laneX = 0;
        switch (x)
        {
            case 0:
                laneX = -5.5f;
                break;
            case 1:
                laneX = -2;
                break;
            case 2:
                laneX = 2;
                break;
            case 3:
                laneX = 5.5f;
                break;
        }

        // Lanes outside 0 to 3 fall back to x 0, and y is fixed at 1.
        return new Vector3(laneX, 1, getZFromCoord(z));
    }

    private float getZFromCoord(int z)
    {
        //первый ряд будет в -3, так чтобы правее и выше 0,0 машины
        //поэтому находим -3 и прибавляем шаг для текущего ряда
        return myPos.z - 3 + z * gridStep;
    }

    /// <summary>
    /// Checks rows 0 to searchDepth - 1, including row 0 behind the car. A depth of 0 always
    /// reports free.
    /// </summary>
    private bool lineIsFree(int line, int searchDepth)
    {
        for (int i = 0; i < searchDepth; i++)
        {
            if (grid[line, i] == 1)
            {
                return false;
            }
        }

        return true;
    }

    private int getFirstObstacleOnMyLine(int line)
    {
        for (var i = 0; i < obstaclesGridDepth; i++)
        {
            if (grid[line, i] == 1)
            {
                return i;
            }
        }

        // If the lane is empty, it returns the full depth of 9.
        return obstaclesGridDepth;
    }

    private void OnDrawGizmos()
    {
        // Only while playing, since the grid arrays are created in Start. Points use myPos from
        // the last grid-mode frame.
        if (Application.isPlaying)
        {
            for (var x = 0; x < obstaclesGridWidth; x++)
            {
                for (var z = 0; z < obstaclesGridDepth; z++)
                {
                    Vector3 p = getPointFromCoords(x, z);
                    Gizmos.color = grid[x, z] == 1 ? Color.red : Color.green;
                    Gizmos.DrawSphere(p,0.25f);
                }
            }
        }
    }
}
