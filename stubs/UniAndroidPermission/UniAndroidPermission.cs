// Stands in for the UniAndroidPermission plug-in (UniAndroidPermission, AndroidPermission; the
// plug-in's own spellings): a device that has every permission, or, for those a test lists in
// Missing, grants them when asked (refuses instead while StandInUserRefuses). Every request is
// recorded in Requests; the answer comes on the frame loop.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public enum AndroidPermission
{
    READ_EXTERNAL_STORAGE
}

public static class UniAndroidPermission
{
    public static readonly HashSet<AndroidPermission> Missing = new HashSet<AndroidPermission>();
    public static readonly List<AndroidPermission> Requests = new List<AndroidPermission>();
    public static bool StandInUserRefuses;

    public static bool IsPermitted(AndroidPermission permission)
    {
        return !Missing.Contains(permission);
    }

    public static void RequestPremission(AndroidPermission permission, Action onAllow = null, Action onDeny = null)
    {
        Requests.Add(permission);
        Task.Factory.StartNew(() =>
        {
            if (!StandInUserRefuses)
                Missing.Remove(permission);
            if (IsPermitted(permission)) onAllow?.Invoke();
            else onDeny?.Invoke();
        }, CancellationToken.None, TaskCreationOptions.None, Engine.MainScheduler);
    }

    public static string GetPermittionStr(AndroidPermission permission)
    {
        return "android.permission." + permission;
    }
}
