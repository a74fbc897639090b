// Stands in for Unity's rendering objects as plain holders (nothing is drawn): Material (named properties),
// Texture/Texture2D/RenderTexture/Cubemap, Sprite, the renderers (with Unity's per-renderer material
// instancing), Camera (a pinhole projection onto the screen or its target texture), Light and ReflectionProbe.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        // Lists (not a dictionary) so that Instantiate's copy gets its own table.
        List<string> keys = new List<string>();
        List<object> values = new List<object>();
        internal Renderer owner;

        public Material() { }
        internal Material(Material source) { name = source.name; keys = new List<string>(source.keys); values = new List<object>(source.values); }

        T Get<T>(string key, T fallback) { int i = keys.IndexOf(key); return i >= 0 && values[i] is T ? (T)values[i] : fallback; }
        void Set(string key, object value) { int i = keys.IndexOf(key); if (i >= 0) values[i] = value; else { keys.Add(key); values.Add(value); } }

        /// <summary>True once the property has a value (the shader's property list is not known).</summary>
        public bool HasProperty(string name) { return keys.Contains(name); }
        public void SetColor(string name, Color value) { Set(name, value); }
        public void SetFloat(string name, float value) { Set(name, value); }
        public void SetTexture(string name, Texture value) { Set(name, value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { Set(name + "_ST.offset", value); }
        public void SetTextureScale(string name, Vector2 value) { Set(name + "_ST.scale", value); }
    }

    public class Texture : Object
    {
        /// <summary>Pixels (a blank texture is 1x1; the host may size one).</summary>
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
    }

    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Cubemap : Texture { }

    public class Sprite : Object
    {
        /// <summary>The sprite's texture (a blank one for a blank sprite).</summary>
        public Texture2D texture { get; set; } = new Texture2D { name = "blank" };
    }

    public class Renderer : Component
    {
        Material[] shared = { new Material { name = "Default-Material" } };

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value == null ? new Material[0] : (Material[])value.Clone(); } }

        /// <summary>As in Unity, reading material(s) gives this renderer its own copies of the shared materials.</summary>
        public Material material
        {
            get { Instance(0); return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) Instance(i); return sharedMaterials; }
            set { sharedMaterials = value; }
        }

        void Instance(int i)
        {
            if (i >= shared.Length || shared[i] == null || shared[i].owner == this) return;
            shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)", owner = this };
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int targetDisplay { get; set; }
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        /// <summary>Pixel position (origin bottom-left) on the screen or target texture; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
            float focal = h * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Mathf.Abs(p.z) < 1e-5f ? 1e-5f : p.z;
            return new Vector3(w * 0.5f + p.x / z * focal, h * 0.5f + p.y / z * focal, p.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class ReflectionProbe : Behaviour { }
}
