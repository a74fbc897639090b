// Stands in for UnityEngine.Advertisements (Unity Ads, enabled as a project service so it starts initialized):
// every Show request is recorded, and a shown ad reports its result on the frame loop.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Host hook: the placement of every Show request, in order.</summary>
        public static readonly List<string> Shown = new List<string>();
        /// <summary>Host hook: the result a shown ad reports (Finished unless a test sets otherwise).</summary>
        public static ShowResult Outcome = ShowResult.Finished;
        static bool showing;

        internal static void Reset() { Shown.Clear(); Outcome = ShowResult.Finished; showing = false; }

        /// <summary>An ad is ready whenever none is showing.</summary>
        public static bool IsReady(string placementId) { return !showing; }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Shown.Add(placementId);
            showing = true;
            var result = Outcome;
            Task.Factory.StartNew(() =>
            {
                showing = false;
                if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(result);
            }, CancellationToken.None, TaskCreationOptions.None, Engine.MainScheduler);
        }
    }
}
