// Stands in for UnityEngine.SceneManagement. Scenes are not written: loading a scene destroys the previous scene's
// objects (not the DontDestroyOnLoad ones), makes it the active scene, calls the host hook Builder (which creates the
// scene's objects as the scene file would), then raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int lastHandle;
        public readonly string name;
        public readonly int handle = ++lastHandle;
        public SceneData(string name) { this.name = name; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            return Engine.objects.Where(g => g.tf.parentT == null && g.sceneData == d && d != null).ToArray();
        }
        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => data?.handle ?? 0;
    }

    public static class SceneManager
    {
        /// <summary>Host hook: creates the named scene's objects (called while that scene is the one being loaded).</summary>
        public static Action<string> Builder;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        static SceneData active;
        static SceneData building;
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<(string name, LoadSceneMode mode)> pending = new List<(string, LoadSceneMode)>();
        internal static SceneData DontDestroyScene { get; private set; }
        internal static SceneData SceneForNewObjects => building ?? active;

        static SceneManager() => Reset();

        internal static void Reset()
        {
            loaded.Clear(); pending.Clear(); building = null;
            active = new SceneData("");
            loaded.Add(active);
            DontDestroyScene = new SceneData("DontDestroyOnLoad");
            sceneLoaded = null; sceneUnloaded = null;
        }

        public static Scene GetActiveScene() => new Scene(active);

        /// <summary>Loads at the end of the current frame (at once when called by the host outside the frame loop).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Engine.OnLoopThread || building != null) pending.Add((sceneName, mode)); else Engine.Run(() => Load(sceneName, mode));
        }

        /// <summary>Progress climbs to 0.9 over three frames and waits there while allowSceneActivation is false; then the scene loads.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
            => new AsyncOperation(op =>
            {
                op.SetProgress(Mathf.Min(0.9f, op.progress + 0.3f));
                if (op.progress < 0.9f || !op.allowSceneActivation) return false;
                Load(sceneName, mode);
                return true;
            });

        internal static void RunPendingLoads()
        {
            while (pending.Count > 0)
            {
                var (name, mode) = pending[0];
                pending.RemoveAt(0);
                Load(name, mode);
            }
        }

        static void Unload(SceneData s)
        {
            foreach (var g in new Scene(s).GetRootGameObjects()) Engine.DestroyNow(g);
            loaded.Remove(s);
            Raise(sceneUnloaded, new Scene(s));
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var scene = new SceneData(name);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loaded.ToArray()) Unload(s);
                active = scene;
            }
            loaded.Add(scene);
            building = scene;
            try { Builder?.Invoke(name); }
            finally { building = null; }
            Raise(sceneLoaded, new Scene(scene), mode);
        }

        /// <summary>Calls each handler in turn; one that throws is logged and the rest still run.</summary>
        static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (var h in handlers.GetInvocationList())
                try { h.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Engine.Report(e.InnerException); }
        }
    }
}
