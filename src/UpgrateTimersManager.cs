/*
 * Polls registered upgrade timers each frame. On any frame where one reports its time reached, it
 * refreshes upgrade timers on every fixed car in the profile and raises onCarUpgraded. The object
 * survives scene loads.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class UpgrateTimersManager : MonoBehaviour
{
	private static List<UpgradeTimer> timers;
	public static event Action onCarUpgraded;

	void Awake()
	{
		DontDestroyOnLoad(this);

		Observable.Where(Observable.EveryUpdate(), _ => checkTimers())
			.Subscribe(_ => {
				updateTimers();
			});
	}

	public static void AddTimer(UpgradeTimer timer)
	{
		if(timers == null)
			timers = new List<UpgradeTimer>();

		if(timers.Contains(timer) == false)
			timers.Add(timer);
	}

	public static void RemoveTimer(UpgradeTimer timer)
	{
		if(timer == null || timers == null)
			return;

		timers.Remove(timer);
	}  

	private static bool checkTimers()
	{
		if(timers == null)
			return false;

		foreach(UpgradeTimer timer in timers)
		{
			// Stops at the first timer that fires, so at most one update runs per frame.
			if(timer.checkTime())
				return true;
		}

		return false;
	}

	private static void updateTimers()
	{
		foreach (var kvp in ProfileData.Instance.PlayerData.CarsFixed) 
		{
			kvp.Value.UpdateUpgradeTimers ();
		}

		if (onCarUpgraded != null)
			onCarUpgraded ();
	}
}
