/*
 * Schedules random traffic events one at a time. While no event is running, Update counts down a
 * random 15–20 second timer and then asks TrafficManager to spawn a randomly picked event. An
 * event only becomes current if the spawn call reports success; otherwise the timer stays negative
 * and a new pick is tried on the next frame. FinishEvent, a static call into the instance stored
 * in Awake, clears the running event and rearms the timer.
 */
using UnityEngine;

public class GameEventsManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake and used by the static FinishEvent; a later Awake on another manager replaces
    /// it.
    /// </summary>
    private static GameEventsManager instance;

    private GameEvent currentEvent = GameEvent.None;
    private GameEvent[] availableEvents = {GameEvent.Cortege, GameEvent.Flasher, GameEvent.Truck};

    private float eventsTimer;

    private void Awake()
    {
        instance = this;
        eventsTimer = Random.Range(15f, 20f);
    }

    private void Update()
    {
        if(currentEvent == GameEvent.None)
        {
            eventsTimer -= Time.deltaTime;
            if(eventsTimer < 0)
            {
                spawnRandomEvent();
            }
        }
    }

    private void spawnRandomEvent()
    {
        var eventToSpawn = getRandomEvent();

        switch (eventToSpawn)
        {
            case GameEvent.Cortege:

                if (TrafficManager.TryToSpawnCortege())
                {
                    currentEvent = eventToSpawn;
                }

                break;
            case GameEvent.Flasher:

                if (TrafficManager.TryToSpawnFlasher())
                {
                    currentEvent = eventToSpawn;
                }

                break;
            case GameEvent.Truck:

                if (TrafficManager.TryToSpawnTruck())
                {
                    currentEvent = eventToSpawn;
                }

                break;
            case GameEvent.Police:

                if (TrafficManager.TryToSpawnPolice())
                {
                    currentEvent = GameEvent.Police;
                }

                break;
        }
    }

    public static void FinishEvent()
    {
        instance.currentEvent = GameEvent.None;
        instance.eventsTimer = Random.Range(15f, 20f);
    }

    private GameEvent getRandomEvent()
    {
        return availableEvents[Random.Range(0, availableEvents.Length)];
    }

    enum GameEvent
    {
        None, Cortege, Flasher, Truck, Police
    }
}
