// Stands in for the AppsFlyer Unity plug-in (the global static class AppsFlyer): records every
// event and validation request the game makes (Events, ValidationRequests) and answers receipt
// validation on the frame loop through the listener object named in createValidateInAppListener
// (GameObject.Find + SendMessage), with the failure message unless a test has set
// StandInValidNext (used once).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public static class AppsFlyer
{
    public sealed class Recorded
    {
        public string Name;
        public Dictionary<string, string> Values;
    }

    public static readonly List<Recorded> Events = new List<Recorded>();
    public static readonly List<Recorded> ValidationRequests = new List<Recorded>();
    public static bool StandInValidNext;

    static string listenerObject, successMethod, failureMethod;

    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setAppID(string appId)
    {
    }

    public static void init(string devKey, string callbackObject)
    {
    }

    public static void createValidateInAppListener(string aObject, string callbackMethod, string callbackFailedMethod)
    {
        listenerObject = aObject;
        successMethod = callbackMethod;
        failureMethod = callbackFailedMethod;
    }

    public static void trackEvent(string eventName, string eventValue)
    {
        Events.Add(new Recorded { Name = eventName, Values = new Dictionary<string, string> { { eventName, eventValue } } });
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Events.Add(new Recorded { Name = eventName, Values = new Dictionary<string, string>(eventValues ?? new Dictionary<string, string>()) });
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
    {
        ValidationRequests.Add(new Recorded
        {
            Name = "validateReceipt",
            Values = new Dictionary<string, string> { { "purchaseData", purchaseData }, { "signature", signature }, { "price", price }, { "currency", currency } }
        });
        bool valid = StandInValidNext;
        StandInValidNext = false;
        string target = listenerObject, method = valid ? successMethod : failureMethod;
        Task.Factory.StartNew(() =>
        {
            GameObject listener = target == null ? null : GameObject.Find(target);
            if (listener != null && method != null)
                listener.SendMessage(method, valid ? "Validate success" : "Validate fail: not valid");
        }, CancellationToken.None, TaskCreationOptions.None, Engine.MainScheduler);
    }
}
