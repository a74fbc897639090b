using System;
using UnityEngine;

/// <summary>
/// The game's clock in unix seconds. It follows the server's time once FirebaseController's
/// getServerTime has answered, and the device clock until then. Initialized is true only after a
/// server answer, so the timers that must not trust the device (ad rewards, daily notifications)
/// wait for it.
/// </summary>
public static class NetworkTime
{
    public static bool Initialized { get; private set; }

    /// <summary>
    /// Server time minus device time, in seconds, from the last answer.
    /// </summary>
    private static long offset;

    private static bool requested;

    public static long NowCached
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + offset; }
    }

    /// <summary>
    /// Returns the cached time now; with update set it also asks the server again (one request at
    /// a time), and the answer moves the clock for later reads.
    /// </summary>
    public static long GetCurrent(bool update)
    {
        if (update && !requested)
        {
            requested = true;
            FirebaseController.GetServerTime(onServerTime);
        }
        return NowCached;
    }

    /// <summary>
    /// The next UTC midnight after now, in unix seconds.
    /// </summary>
    public static long GetNextDay()
    {
        return new DateTimeOffset(FromTimestamp(NowCached).Date.AddDays(1), TimeSpan.Zero).ToUnixTimeSeconds();
    }

    public static DateTime FromTimestamp(long timestamp)
    {
        return DateTimeOffset.FromUnixTimeSeconds(timestamp).UtcDateTime;
    }

    /// <summary>
    /// The answer is the server's unix time in seconds. A failed or unreadable answer leaves the
    /// clock as it was.
    /// </summary>
    private static void onServerTime(string answer)
    {
        requested = false;
        long serverTime;
        if (string.IsNullOrEmpty(answer) || !long.TryParse(answer, out serverTime))
        {
            Debug.LogError("NetworkTime: no server time in answer: " + answer);
            return;
        }

        offset = serverTime - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        Initialized = true;
        Debug.Log("NetworkTime: server time " + serverTime + ", offset " + offset);
    }
}
