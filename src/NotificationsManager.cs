/*
 * Keeps the app's scheduled local notifications in step with game state. Each refresh cancels all
 * pending notifications, then reschedules a fuel-refill reminder, a daily-bonus reminder and two
 * comeback reminders. Refreshes run on Start, on every scene load and whenever the profile's fuel
 * count changes. The fuel subscription is re-attached after each scene load. Fuel and daily
 * reminders are moved out of the night so they fire between 09:00 and 21:00 local time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Assets.SimpleAndroidNotifications;

/// <summary>
/// Class sends local notifications.
/// </summary>
public class NotificationsManager : MonoBehaviour 
{
	private static NotificationsManager Instance;

	/// <summary>
	/// The daytime window for fuel and daily reminders. A time outside it is moved to the next
	/// 09:00.
	/// </summary>
	private static TimeSpan minTime = new TimeSpan(9, 00, 0);
	private static TimeSpan maxTime = new TimeSpan(21, 00, 0);

	private static bool subscribed = false;
	
	private void Awake () 
	{
		// Kept across scene loads so the sceneLoaded handler stays alive.
		DontDestroyOnLoad(this);
		Instance = this;

		SceneManager.sceneLoaded += onSceneLoaded;
	}

	private void Start () 
	{
		UpdateNotifications ();
	}

	/// <summary>
	/// On scene loaded.
	/// </summary>
	private void onSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (ProfileData.Instance != null && ProfileData.Instance.PlayerData != null)
		{
			// Removing before adding keeps a single subscription even when the same PlayerData
			// survives several scene loads.
			ProfileData.Instance.PlayerData.OnChangeFuelCount -= onChangeFuelCount;
			ProfileData.Instance.PlayerData.OnChangeFuelCount += onChangeFuelCount;
		}
		UpdateNotifications ();
	}

	/// <summary>
	/// Raises the change fuel count event.
	/// </summary>
	/// <param name="count">Count.</param>
	private void onChangeFuelCount(int count)
	{
		UpdateNotifications ();
	}

	/// <summary>
	/// Updates the notifications.
	/// </summary>
	public static void UpdateNotifications()
	{
		// Cancelling first means each call rebuilds the whole schedule instead of stacking
		// duplicates.
		NotificationManager.CancelAll ();
		updateFuelNotification ();
		updateDailyBonusNotification ();
		updateComebackNotifications ();
	}

	/// <summary>
	/// Updates the fuel notification.
	/// </summary>
	private static void updateFuelNotification()
	{
		if (GameData.Instance == null || ProfileData.Instance == null)
			return;

		Debug.Log ("NotificationsManager: Update Fuel Notifications");

		int fuelCount = ProfileData.Instance.PlayerData.FuelCount;

		// A reminder is set only when fuel is below 10. The wait is the time needed to refill up
		// to MaxCount plus 10 seconds: with 4 fuel, MaxCount 10 and 300 s per unit, it is 6*300+10
		// = 1810 s.
		if (fuelCount < 10) 
		{
			int addFuelCount = GameData.Instance.GameDataBase.FuelData.MaxCount - fuelCount;
			int secondsToAddEnd = addFuelCount * GameData.Instance.GameDataBase.FuelData.SecondsToRestore1;
			DateTime endTime = DateTime.Now.AddSeconds(secondsToAddEnd + 10);

			var fireTime = checkForNight(endTime);
			// The wait is measured from now, so a time moved out of the night makes it longer.
			TimeSpan wait = fireTime - DateTime.Now;
			Debug.Log ("NotificationsManager: Set fuel notification to " + fireTime.ToShortDateString() + " " + fireTime.ToShortTimeString() + " " + wait.TotalSeconds);

			SendNotification (wait, Localizator.Get("notification_title"), Localizator.Get("notification_full_fuel_tank"));
		}
	}

	/// <summary>
	/// Updates the daily bonus notification.
	/// </summary>
	private static void updateDailyBonusNotification()
	{
		// Network time is required because the next-bonus moment is a Unix time compared against
		// NetworkTime.NowCached.
		if (GameData.Instance == null || ProfileData.Instance == null || !NetworkTime.Initialized)
			return;

		Debug.Log ("NotificationsManager: Update Daily Notifications");

		long nowSeconds = NetworkTime.NowCached;
		long nextDailySeconds = ProfileData.Instance.PlayerData.PlayerNextUnixTime;
		long secondsLeft = nextDailySeconds - nowSeconds;

		// A bonus that is already available (zero or negative seconds left) gets no reminder.
		if (secondsLeft > 0) 
		{
			DateTime endTime = DateTime.Now.AddSeconds (secondsLeft);

			var fireTime = checkForNight (endTime);
			TimeSpan wait = fireTime - DateTime.Now;
			Debug.Log ("NotificationsManager: Set daily notification to " + fireTime.ToShortDateString() + " " + fireTime.ToShortTimeString() + " " + wait.TotalSeconds);

			SendNotification (wait, Localizator.Get("notification_title"), Localizator.Get("notification_daily_bonus_is_ready"));
		}
	}

	/// <summary>
	/// Updates the comeback notifications.
	/// </summary>
	private static void updateComebackNotifications()
	{
		Debug.Log ("NotificationsManager: Update Comeback Notifications");

		// Comeback reminders are always set 3 and 7 days out, independent of profile data, and are
		// not moved out of the night.
		DateTime endTime1 = DateTime.Now.AddDays(3);
		DateTime endTime2 = DateTime.Now.AddDays(7);

		TimeSpan timeSpan1 = endTime1 - DateTime.Now;
		TimeSpan timeSpan2 = endTime2 - DateTime.Now;

		Debug.Log ("NotificationsManager: Set comeback3 notification to " + endTime1.ToShortDateString() + " " + endTime1.ToShortTimeString() + " " + timeSpan1.TotalSeconds);
		Debug.Log ("NotificationsManager: Set comeback7 notification to " + endTime2.ToShortDateString() + " " + endTime2.ToShortTimeString() + " " + timeSpan2.TotalSeconds);

		SendNotification (timeSpan1, Localizator.Get("notification_title"), Localizator.Get("notification_first_comeback"));
		SendNotification (timeSpan2, Localizator.Get("notification_title"), Localizator.Get("notification_second_comeback"));
	}

	/// <summary>
	/// Checks for night.
	/// </summary>
	/// <returns>The for night.</returns>
	/// <param name="date">Date.</param>
	private static DateTime checkForNight(DateTime date)
	{
		var timeOfDay = date.TimeOfDay;
		var end = date;
		// Before 09:00 the time moves forward to 09:00 the same day. After 21:00 it moves to 09:00
		// the next day: 22:30 + (24:00 - 22:30 + 09:00) gives 09:00.
		if (timeOfDay < minTime) 
		{
			end = end.Add (minTime - timeOfDay);
		}
		if (timeOfDay > maxTime) 
		{
			var max = new TimeSpan (24, 0, 0);
			end = end.Add (max - timeOfDay + minTime);
		}

		return end;
	}

	/// <summary>
	/// Sends the notification.
	/// </summary>
	/// <param name="wait">Wait.</param>
	/// <param name="title">Title.</param>
	/// <param name="body">Body.</param>
	private static void SendNotification (TimeSpan wait, string title, string body)
	{
		// Every notification uses the app icon, the bell small icon and the same tint.
		NotificationManager.SendWithAppIcon (wait, title, body, new Color(0, 0.6f, 1), NotificationIcon.Bell);
	}
}
