// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms: the active platform (a plug-in such as Google
// Play Games may replace it) defaults to a local one whose user authenticates, answering on the frame loop;
// achievement progress is recorded.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile { string userName { get; } }
    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
    public interface ISocialPlatform { ILocalUser localUser { get; } }

    sealed class LocalUser : ILocalUser
    {
        public string userName { get { return "Player"; } }
        public bool authenticated { get; private set; }
        public void Authenticate(Action<bool> callback)
        {
            Task.Factory.StartNew(() => { authenticated = true; if (callback != null) callback(true); },
                CancellationToken.None, TaskCreationOptions.None, Engine.MainScheduler);
        }
    }

    sealed class Local : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();
        public ILocalUser localUser { get { return user; } }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser { get { return Active.localUser; } }

        /// <summary>Host hook: every achievement progress reported, in order (id, percent).</summary>
        public static readonly List<KeyValuePair<string, double>> Reported = new List<KeyValuePair<string, double>>();

        internal static void Reset() { Active = new Local(); Reported.Clear(); }

        /// <summary>Records the progress; the answer (success when the user is signed in) comes on the frame loop.</summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = localUser.authenticated;
            if (ok) Reported.Add(new KeyValuePair<string, double>(achievementID, progress));
            Task.Factory.StartNew(() => { if (callback != null) callback(ok); }, CancellationToken.None, TaskCreationOptions.None, Engine.MainScheduler);
        }
    }
}
