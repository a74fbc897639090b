/*
 * Every Send overload copies one payload struct into a dictionary and records it as a Unity
 * Analytics custom event. Each dictionary key matches the struct field's name. The finish, level,
 * daily, fps, car and money events also pass the same event name and dictionary to
 * AppsFlyer_Analytics. The firebase_sync event and the contract events go to Unity Analytics only.
 * The AnalyticsResult from Unity is written to the log and nothing else happens with it. Callers
 * build a struct, usually through its constructor, and the compiler picks the overload from the
 * struct's type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsManager : MonoBehaviour
{
    public static void Send(Analytics_Finish data)
    {
        // The ten keys are the parameter names the services record. Renaming a key renames the
        // event parameter, while the struct field keeps its old name.
        Dictionary<string, object> eventData = new Dictionary<string, object>()
        {
            {"carName", data.carName},
            {"carStars", data.carStars},
            {"mode", data.mode},
            {"trackId", data.trackId},
            {"score", data.score},
            {"exp", data.exp},
            {"money", data.money},
            {"playerLevel", data.playerLevel},
            {"doubleRewardIsTaken", data.doubleRewardIsTaken},
            {"time", data.time}
        };

        // The same dictionary instance goes first to Unity Analytics and then to
        // AppsFlyer_Analytics under the same event name, so both see identical parameters. A
        // failed result is only logged and is never retried.
        AnalyticsResult result = Analytics.CustomEvent("finish", eventData);
        AppsFlyer_Analytics.SendEventData("finish", eventData);

        Debug.Log("Analytics finish result: " + result);
    }

    /// <summary>
    /// The level event passes on the install date and day count exactly as the caller computed
    /// them. Nothing is derived here.
    /// </summary>
    public static void Send(Analytics_Level data)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>()
        {
            {"playerLevel", data.playerLevel},
            {"installDate", data.installDate},
            {"daysFromInstall", data.daysFromInstall}
        };

        AnalyticsResult result = Analytics.CustomEvent("level", eventData);
        AppsFlyer_Analytics.SendEventData("level", eventData);

        Debug.Log("Analytics level result: " + result);
    }

    /// <summary>
    /// The daily event sends the level event's three fields plus dailyIndex and
    /// doubleRewardIsTaken.
    /// </summary>
    public static void Send(Analytics_Daily data)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>()
        {
            {"playerLevel", data.playerLevel},
            {"installDate", data.installDate},
            {"daysFromInstall", data.daysFromInstall},
            {"dailyIndex", data.dailyIndex},
            {"doubleRewardIsTaken", data.doubleRewardIsTaken}
        };

        AnalyticsResult result = Analytics.CustomEvent("daily", eventData);
        AppsFlyer_Analytics.SendEventData("daily", eventData);

        Debug.Log("Analytics daily result: " + result);
    }

    /// <summary>
    /// The hardware fields in this payload were captured when the Analytics_Fps value was
    /// constructed, not when it is sent.
    /// </summary>
    public static void Send(Analytics_Fps data)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>()
        {
            {"fps", data.fps},
            {"qualityLevel", data.qualityLevel},
            {"os", data.os},
            {"processorsCount", data.processorsCount},
            {"processorFrequency", data.processorFrequency},
            {"processorType", data.processorType},
            {"graphicsMemorySize", data.graphicsMemorySize},
            {"systemMemorySize", data.systemMemorySize}
        };

        AnalyticsResult result = Analytics.CustomEvent("fps", eventData);
        AppsFlyer_Analytics.SendEventData("fps", eventData);

        Debug.Log("Analytics fps result: " + result);
    }

    /// <summary>
    /// The car event passes the caller's source, rentType and value through unchanged, alongside
    /// the level and the car name.
    /// </summary>
    public static void Send(Analytics_Car data)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>()
        {
            {"playerLevel", data.playerLevel},
            {"source", data.source},
            {"rentType", data.rentType},
            {"value", data.value},
            {"carName", data.carName}
        };

        AnalyticsResult result = Analytics.CustomEvent("car", eventData);
        AppsFlyer_Analytics.SendEventData("car", eventData);

        Debug.Log("Analytics car result: " + result);
    }

    /// <summary>
    /// The money event records one currency change: its type, its count, the player level and the
    /// caller's source string.
    /// </summary>
    public static void Send(Analytics_Money data)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>()
        {
            {"playerLevel", data.playerLevel},
            {"moneyType", data.moneyType},
            {"moneyCount", data.moneyCount},
            {"source", data.source}
        };

        AnalyticsResult result = Analytics.CustomEvent("money", eventData);
        AppsFlyer_Analytics.SendEventData("money", eventData);

        Debug.Log("Analytics money result: " + result);
    }

    /// <summary>
    /// This outcome reaches Unity Analytics only. Unlike the overloads above, it does not call
    /// AppsFlyer_Analytics.
    /// </summary>
    public static void Send(Analytics_FirebaseSync data)
    {
        string eventName = "firebase_sync";
        Dictionary<string, object> eventData = new Dictionary<string, object>()
        {
            { "complete", data.complete},
            { "failed", data.failed},
            { "canceled", data.canceled},
            { "message", data.message}
        };

        AnalyticsResult result = Analytics.CustomEvent(eventName, eventData);

        Debug.Log("Analytics firebase sync result: " + result);
    }

    public static void SendContract(string action)
    {
        // The event name is built from the action. For example, the action "open" gives
        // "contract_open", which is sent with an empty parameter dictionary.
        string eventName = string.Format("contract_{0}", action);
        Dictionary<string, object> eventData = new Dictionary<string, object>();

        AnalyticsResult result = Analytics.CustomEvent(eventName, eventData);

        Debug.Log("Analytics firebase sync result: " + result);
    }
}

/// <summary>
/// This is a plain value carrier for the finish event. Being a struct, it is copied when passed to
/// Send.
/// </summary>
public struct Analytics_Finish
{
    public string carName;
    public float carStars;
    public int trackId;
    public string mode;
    public int score;
    public int exp;
    public int money;
    public int playerLevel;
    public bool doubleRewardIsTaken;
    public int time;

    /// <summary>
    /// The arguments run carName, carStars, mode, trackId, so mode comes before trackId, unlike in
    /// the field list. Because mode is a string and trackId is an int, swapping them will not
    /// compile.
    /// </summary>
    public Analytics_Finish(string carName, float carStars, string mode, int trackId, int score, int exp,
                            int money, int playerLevel, bool doubleRewardIsTaken, int time)
    {
        this.carName = carName;
        this.carStars = carStars;
        this.mode = mode;
        this.trackId = trackId;
        this.score = score;
        this.exp = exp;
        this.money = money;
        this.playerLevel = playerLevel;
        this.doubleRewardIsTaken = doubleRewardIsTaken;
        this.time = time;
    }
}

public struct Analytics_Level
{
    public int playerLevel;
    public string installDate;
    public int daysFromInstall;

    public Analytics_Level(int playerLevel, string installDate, int daysFromInstall)
    {
        this.playerLevel = playerLevel;
        this.installDate = installDate;
        this.daysFromInstall = daysFromInstall;
    }
}
public struct Analytics_Daily
{
    public int playerLevel;
    public string installDate;
    public int daysFromInstall;
    public int dailyIndex;
    public bool doubleRewardIsTaken;

    public Analytics_Daily(int playerLevel, string installDate, int daysFromInstall, int dailyIndex, bool doubleRewardIsTaken)
    {
        this.playerLevel = playerLevel;
        this.installDate = installDate;
        this.daysFromInstall = daysFromInstall;
        this.dailyIndex = dailyIndex;
        this.doubleRewardIsTaken = doubleRewardIsTaken;
    }
}
public struct Analytics_Fps
{
    public int fps;
    public int qualityLevel;
    public string os;
    public int processorsCount;
    public int processorFrequency;
    public string processorType;
    public int graphicsMemorySize;
    public int systemMemorySize;

    /// <summary>
    /// Only fps and qualityLevel come from the caller. The other six fields are read from
    /// SystemInfo when the struct is constructed: processorFrequency in MHz, and graphicsMemorySize
    /// and systemMemorySize in MB.
    /// </summary>
    public Analytics_Fps(int fps, int qualityLevel)
    {
        this.fps = fps;
        this.qualityLevel = qualityLevel;

        this.os = SystemInfo.operatingSystem;
        this.processorsCount = SystemInfo.processorCount;
        this.processorFrequency = SystemInfo.processorFrequency;
        this.processorType = SystemInfo.processorType;
        this.graphicsMemorySize = SystemInfo.graphicsMemorySize;
        this.systemMemorySize = SystemInfo.systemMemorySize;
    }
}
public struct Analytics_Car
{
    public int playerLevel;
    public string carName;
    public string source;
    public string rentType;
    public int value;

    public Analytics_Car(int playerLevel, string carName, string source, string rentType, int value)
    {
        this.playerLevel = playerLevel;
        this.carName = carName;
        this.source = source;
        this.rentType = rentType;
        this.value = value;
    }
}
public struct Analytics_Money
{
    public string moneyType;
    public int moneyCount;
    public int playerLevel;
    public string source;

    public Analytics_Money(string moneyType, int moneyCount, int playerLevel, string source)
    {
        this.moneyType = moneyType;
        this.moneyCount = moneyCount;
        this.playerLevel = playerLevel;
        this.source = source;
    }
}
/// <summary>
/// The three flags are independent. Nothing here keeps them mutually exclusive, so whatever
/// combination the caller passes reaches the event as given.
/// </summary>
public struct Analytics_FirebaseSync
{
    public bool complete;
    public bool failed;
    public bool canceled;
    public string message;

    public Analytics_FirebaseSync(bool complete, bool failed, bool canceled, string message)
    {
        this.complete = complete;
        this.failed = failed;
        this.canceled = canceled;
        this.message = message;
    }
}
