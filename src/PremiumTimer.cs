/*
 * Shows the remaining premium time, refreshed once a minute by a coroutine that Awake starts and
 * Check restarts; StopAllCoroutines keeps a single loop running.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PremiumTimer : MonoBehaviour
{
    static PremiumTimer Instance;
    [SerializeField] Text timerText;

    void Awake()
    {
        Instance = this;
        check();
    }

    public static void Check()
    {
        if (Instance != null)
        {
            Instance.check();
        }
    }

    void check()
    {
        StopAllCoroutines();
        StartCoroutine(updateTimer());
    }

    string tempFormatter = "{3}: {0}:{1}:{2}";

    IEnumerator updateTimer()
    {
        while (true)
        {
            var timeLeft = (ProfileData.Instance.PlayerData.PremiumEndTime -
                            DateTime.UtcNow.Ticks);

            // Once PremiumEndTime has passed, the text is cleared and the loop ends until Check
            // runs again.
            if (timeLeft < 0)
            {
                timerText.text = string.Empty;
                yield break;
            }

            // Converts the tick difference into whole units: 90061 seconds gives days 01, hours 01
            // and minutes 01. Seconds are not shown, in line with the one-minute refresh.
            var seconds = timeLeft / TimeSpan.TicksPerSecond;
            var minutes = seconds / 60;
            var hours = minutes / 60;
            var days = hours / 24;
            timerText.text = string.Format(tempFormatter,
                days.ToString("00"),
                (hours % 24).ToString("00"),
                (minutes % 60).ToString("00"),
                Localizator.Get("premium"));
            yield return new WaitForSeconds(60);
        }
    }
}
