// Stands in for UnityEngine.GameObject: components, activation (with Awake/OnEnable/OnDisable), tags, layers,
// Find/FindGameObject(s)WithTag, SendMessage and its scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tf;
        internal bool active = true;
        internal SceneData sceneData;   // meaningful on roots only; null = an asset (prefab), outside every scene

        public GameObject(string name) : this(name, SceneManager.SceneForNewObjects) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, SceneData scene, bool rect = false)
        {
            this.name = name;
            sceneData = scene;
            tf = (Transform)Serialized.New(rect ? typeof(RectTransform) : typeof(Transform));
            tf.Attach(this);
            comps.Add(tf);
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => tf;
        /// <summary>
        /// Any string is accepted here, whereas Unity throws a UnityException when the tag is not
        /// defined in the Tag Manager, so an unknown tag that would fail in Unity passes in this
        /// stub.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// No range check: this stub stores any int, while Unity logs an error and keeps the old
        /// layer when the value lies outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tf.parent == null || tf.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;
        public Scene scene => new Scene(Root.sceneData);
        internal GameObject Root => tf.root.gameObject;
        /// <summary>In a scene (not an asset) and active in the hierarchy: what receives messages.</summary>
        internal bool Live => !destroyed && activeInHierarchy && Root.sceneData != null;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy && Root.sceneData != null) Engine.ActivationChanged(this, !before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (type == typeof(RectTransform)) return tf is RectTransform rt ? rt : RectTransform.ReplaceTransform(this);
            if (typeof(Transform).IsAssignableFrom(type)) return tf;
            var c = (Component)Serialized.New(type);
            c.Attach(this);
            comps.Add(c);
            if (c is Behaviour b) Engine.behaviours.Add(b);
            Serialized.Fill(c, this);
            if (Live && c is Behaviour bh) Engine.Awaken(bh);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => comps.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !active) yield break;
            yield return this;
            foreach (var child in tf.children.ToArray())
                foreach (var g in child.gameObject.Subtree(includeInactive)) yield return g;
        }
        IEnumerable<Component> InChildren(Type type, bool includeInactive)
            => (includeInactive || activeInHierarchy ? Subtree(includeInactive) : Enumerable.Empty<GameObject>())
               .SelectMany(g => g.comps).Where(c => !c.destroyed && type.IsInstanceOfType(c));
        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (var t = tf; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.comps) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)InParent(typeof(T), includeInactive).FirstOrDefault();

        /// <summary>Calls <paramref name="methodName"/> (with <paramref name="value"/> when it takes one) on every script here.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in comps.OfType<MonoBehaviour>().ToArray())
                received |= Engine.SendMessage(c, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in LiveObjects().Where(g => g.tf.parent == null && g.name == parts[0]))
                {
                    var t = parts.Length > 1 ? root.tf.Find(parts[1]) : root.tf;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return LiveObjects().FirstOrDefault(g => g.name == name);
        }
        public static GameObject FindGameObjectWithTag(string tag) => LiveObjects().FirstOrDefault(g => g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => LiveObjects().Where(g => g.tag == tag).ToArray();
        static IEnumerable<GameObject> LiveObjects() => Engine.objects.Where(g => g.Live).ToArray();
    }
}
