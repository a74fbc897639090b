/*
 * Times stores a duration as whole minutes, seconds and milliseconds. Fractions are dropped on
 * construction, so 4.9 seconds becomes 4. DateTimes adds days and hours and provides minute and
 * hour totals.
 */
using System;
using UnityEngine;

[Serializable]
public class Times
{
    /// <summary>
    /// миллисекунды
    /// </summary>
    public int mSeconds;
    /// <summary>
    /// секунды
    /// </summary>
    public int seconds;
    /// <summary>
    /// минуты
    /// </summary>
    public int minutes;

    public Times(float mSeconds, float seconds, float minutes)
    {
        this.mSeconds = (int)mSeconds;
        this.seconds = (int)seconds;
        this.minutes = (int)minutes;
    }
    /// <summary>
    /// Выводит ввремя в секундах
    /// </summary>
    /// <returns></returns>
    public int totalSeconds()
    {
        // Milliseconds are ignored here. For example, 2 minutes, 5 seconds and 700 ms gives 125,
        // while totalMSeconds gives 125700.
        return seconds + minutes * 60;
    }
    /// <summary>
    /// Выводит время в милисекундах
    /// </summary>
    /// <returns></returns>
    public int totalMSeconds()
    {
        return mSeconds + seconds * 1000 + minutes * 60 * 1000;
    }
}

public class DateTimes : Times
{

    public int Days;

    public int Hours;

    public DateTimes(int days, int hours, float mSeconds, float seconds, float minutes) : base(mSeconds, seconds, minutes)
    {
        Days = days;
        Hours = hours;
    }

    public int totalMinutes()
    {
        // Seconds and milliseconds are dropped. For example, 1 day, 2 hours and 3 minutes gives
        // 1563.
        return minutes + (Hours * 60 + Days * 24 * 60);
    }
    public int totalHours()
    {
        return Hours + Days * 24;
    }
    public void Add(TimeSpan timeSpan)
    {
        // Overwrites all five fields with the span's components instead of summing them. For
        // example, a span of 1.02:03:04.005 gives Days 1, Hours 2, minutes 3, seconds 4 and
        // mSeconds 5.
        Days = timeSpan.Days;
        Hours = timeSpan.Hours;
        mSeconds = timeSpan.Milliseconds;
        seconds = timeSpan.Seconds;
        minutes = timeSpan.Minutes;
    }
}
