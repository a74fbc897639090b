/*
 * Keeps the traffic state of one lane: the bots in it, its neighbouring lanes, its direction and x
 * position, and whether it is reserved for a cortege. CheckChangingLineBots drops bots that have
 * finished moving to another lane. CheckBotsSpeed slows bots that are closing in on a car ahead or
 * on a player, and now and then varies the speed of one bot. isLineOkayForChange decides whether a
 * bot may move into a given lane.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadLineInfo
{
    public int carsNumber { get { return allCars.Count; } }
    /// <summary>
    /// Falls back to 50 when there is no tracked last car; CheckChangingLineBots refreshes
    /// prevCarController after each removal.
    /// </summary>
    public int MaxCarSpeed { get { if (prevCarController != null) { return prevCarController.SpeedKMH; } else { return 50; } } }

    public BotController prevCarController;
    public List<BotController> allCars;
    public float direction;
    public RoadLineInfo leftLine;
    public RoadLineInfo rightLine;
    public float lineX;
    public bool isCortegeLine;

    private float lastAccelerationTime;

    public RoadLineInfo(float direction, float lineX)
    {
        allCars = new List<BotController>();
        this.direction = direction;
        this.lineX = lineX;
    }

    public void CheckChangingLineBots()
    {
        // Iterates backwards so that removing an entry does not skip the next one.
        for (int i = allCars.Count - 1; i >= 0; i--)
        {
            if (!allCars[i].isChangingLine && allCars[i].currentLine != this)
            {
                allCars.Remove(allCars[i]);
                prevCarController = getLastCar();
            }
        }
    }

    public void CheckBotsSpeed(CarController[] playerCars)
    {
        for (int i = 0; i < allCars.Count; i++)
        {
            BotController carBot = allCars[i];

            if(carBot.IsCortegeBot) { continue; }

            bool changedSpeed = false;

            // Only adjacent list entries are compared, and the last entry gets no follower check
            // here.
            if (i < allCars.Count - 1)
            {
                BotController nextCarBot = allCars[i + 1];

                if(carBot.SpeedKMH >= nextCarBot.SpeedKMH)
                {
                    // The gap threshold is half of each car's length plus 2. For example, two
                    // 4-unit cars must be less than 6 apart in z before the rear one, if it is at
                    // least as fast and not driving in the opposite direction, is capped at the
                    // front car's speed minus 5, and at most 120.
                    float deltaLength = carBot.carLength / 2 + nextCarBot.carLength / 2 + 2;
                    if(!carBot.isOppositeDirection)
                        if (carBot.t.position.z + deltaLength > nextCarBot.t.position.z && carBot.t.position.z - deltaLength < nextCarBot.t.position.z)
                        {
                            carBot.setMaxSpeed(Mathf.Min(nextCarBot.SpeedKMH - 5f, 120f));
                            changedSpeed = true;
                        }
                }
            }

            foreach (var playerCar in playerCars)
            {
                // A same-direction bot that is at least as fast as a player, within 2 in x and up
                // to 10 behind in z, is capped at the player's speed minus 5.
                if (carBot.SpeedKMH >= playerCar.SpeedKMH)
                    if (!carBot.isOppositeDirection)
                        if (Mathf.Abs(carBot.t.position.x - playerCar.t.position.x) < 2)
                            if (carBot.t.position.z < playerCar.t.position.z)
                                if (carBot.t.position.z + 10f > playerCar.t.position.z)
                                {
                                    carBot.setMaxSpeed(Mathf.Min(playerCar.SpeedKMH - 5f, 120f));
                                    changedSpeed = true;
                                }
            }

            // When no cap was applied, the last list entry has its speed scaled by a random
            // 0.9–1.1, at most once every 3 seconds per lane; for example, 80 becomes 72–88.
            if (!changedSpeed)
            {
                if (Time.time - lastAccelerationTime > 3)
                {
                    if (carBot == allCars[allCars.Count - 1])
                    {
                        lastAccelerationTime = Time.time;
                        carBot.SetSpeed(carBot.SpeedKMH * Random.Range(0.9f, 1.1f));
                    }
                }
            }
        }
    }

    public BotController getLastCar()
    {
        int lastIndex = -1;
        for (int i = 0; i < allCars.Count; i++)
        {
            if (lastIndex == -1)
            {
                lastIndex = 0;
            }
            else
            {
                if (allCars[i].transform.position.z > allCars[lastIndex].transform.position.z)
                {
                    lastIndex = i;
                }
            }
        }

        if (lastIndex >= 0)
        {
            return allCars[lastIndex];
        }

        return null;
    }

    public bool isLineOkayForChange(BotController car, CarController[] playerCars, RoadLineInfo to, bool withPlayersChecking)
    {
        if(car.isChangingLine) { return false; }
        if(car.IsCortegeBot) { return false; }
        if (to != null && to.isCortegeLine) { return false; }

        // With player checking on, the change is refused if the bot is behind any player or within
        // 10 in z of one.
        if (withPlayersChecking)
        {

            foreach (var playerCar in playerCars)
            {
                if(car.transform.position.z < playerCar.transform.position.z || Mathf.Abs(car.transform.position.z - playerCar.transform.position.z) < 10)
                {
                    return false;
                }
            }
        }

        if (to == null) { return false; }
        if (direction != to.direction) { return false; }

        // Requires a gap of at least 8 in z to every car already in the target lane.
        for (int i = 0; i < to.allCars.Count; i++)
        {
            if (Mathf.Abs(car.transform.position.z - to.allCars[i].transform.position.z) < 8)
            {
                return false;
            }
        }

        return true;
    }
}
