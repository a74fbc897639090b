using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FuelController : MonoBehaviour
{
    /// <summary>
    /// Raised with the time left to the next fuel (mm:ss) whenever the shown value changes.
    /// </summary>
    public static event System.Action<string> OnChangedFuelTimer;

    private string timerValue;

    private void Awake()
    {
        // The controller survives scene loads.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Gives back one fuel for each SecondsToRestore1 passed since the last restore, up to a full
    /// tank. The profile is left alone until start-up has loaded and merged it.
    /// </summary>
    private void Update()
    {
        if (SceneManager.GetActiveScene().name == Loader.INITIALIZATION)
            return;
        if (ProfileData.Instance == null || GameData.Instance == null)
            return;
        var player = ProfileData.Instance.PlayerData;
        FuelData fuel = GameData.Instance.GameDataBase.FuelData;
        if (player.FuelCount >= fuel.MaxCount)
            return;

        DateTime lastRestore = new DateTime(player.LastFuelRestore, DateTimeKind.Utc);
        int restored = (int)((DateTime.UtcNow - lastRestore).TotalSeconds / fuel.SecondsToRestore1);
        if (restored > 0)
        {
            lastRestore = lastRestore.AddSeconds((double)restored * fuel.SecondsToRestore1);
            player.RestoreFuel(restored, lastRestore);
        }

        TimeSpan left = lastRestore.AddSeconds(fuel.SecondsToRestore1) - DateTime.UtcNow;
        string value = string.Format("{0:00}:{1:00}", (int)left.TotalMinutes, left.Seconds);
        if (value != timerValue)
        {
            timerValue = value;
            if (OnChangedFuelTimer != null)
                OnChangedFuelTimer(value);
        }
    }
}
