/*
 * Measures the frame rate once per install. Each frame adds to a counter, and the count is stored
 * as a sample every second. On destroy the samples are averaged and sent to analytics. A
 * PlayerPrefs flag then stops the component from measuring or sending again.
 */
using System.Collections.Generic;
using UnityEngine;

public class FpsMetric : MonoBehaviour
{
    private int fps;
    private float timeFromLastMetric;

    private List<int> metrics;

    private bool isMetricSent
    {
        get { return PlayerPrefs.GetInt("isFpsMetricSent", 0) == 1; }
        set { PlayerPrefs.SetInt("isFpsMetricSent", value ? 1 : 0); }
    }

    private void Start()
    {
        if (isMetricSent)
        {
            gameObject.SetActive(false);
            return;
        }
        metrics = new List<int>();
    }

    private void Update()
    {
        timeFromLastMetric += Time.deltaTime;

        fps++;
        if (timeFromLastMetric >= 1f)
        {
            metrics.Add(fps);
            timeFromLastMetric = 0;
            fps = 0;
        }
    }

    private void OnDestroy()
    {
        // Integer division truncates the average. For example, samples 59, 60 and 60 sum to 179,
        // and 179 / 3 gives 59.
        if (!isMetricSent && metrics.Count > 0)
        {
            int sum = 0;
            foreach (int metric in metrics)
            {
                sum += metric;
            }

            var averageFps = sum / metrics.Count;
            var analytics = new Analytics_Fps(averageFps, QualitySettings.GetQualityLevel());
            AnalyticsManager.Send(analytics);

            isMetricSent = true;
        }
    }
}
