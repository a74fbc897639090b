using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the label and the time left to a UTC end (in ticks) as hh:mm:ss, updated every frame and
/// stopping at zero.
/// </summary>
public class CountdownUI : MonoBehaviour
{
    [SerializeField] private Text timerField;

    private long endTicks;
    private string label;

    public void initialize(long utcEndTicks, string label)
    {
        endTicks = utcEndTicks;
        this.label = label;
        updateText();
    }

    private void Update()
    {
        updateText();
    }

    private void updateText()
    {
        TimeSpan left = new DateTime(endTicks, DateTimeKind.Utc) - DateTime.UtcNow;
        if (left < TimeSpan.Zero)
            left = TimeSpan.Zero;
        timerField.text = string.Format("{0} {1:00}:{2:00}:{3:00}", label, (int)left.TotalHours, left.Minutes, left.Seconds);
    }
}
