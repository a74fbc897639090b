// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour: passthroughs to the GameObject, enabled with
// OnEnable/OnDisable, coroutines (run by Engine's frame loop).
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal virtual void Attach(GameObject owner) { go = owner; }

        /// <summary>
        /// A destroyed component still gives its former GameObject here, since
        /// Engine.DestroyComponent only flags it as destroyed; Unity throws
        /// MissingReferenceException on this access.
        /// </summary>
        public GameObject gameObject => go;
        public Transform transform => go?.tf;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool isEnabled, awoken, onEnabled, started;
        internal override void Attach(GameObject owner) { base.Attach(owner); isEnabled = true; awoken = onEnabled = started = false; }

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (go == null || !go.Live) return;
                if (value) Engine.Awaken(this); else Engine.Disable(this);
            }
        }
        public bool isActiveAndEnabled => isEnabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.root == routine);
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);
    }
}
