// Stands in for UnityEngine.Input (keys, mouse, touches, accelerometer) on a device whose input is given by the
// host: tests and the start program call the Set... hooks below. A key set down (or up) reads as GetKeyDown
// (GetKeyUp) during the first frame that runs after the call, and as held until set up.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        class Button { public bool held; public int changedAt = int.MinValue; }

        static readonly Dictionary<object, Button> buttons = new Dictionary<object, Button>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 acceleration { get; private set; }
        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }

        public static bool GetKey(KeyCode key) { return Held(key); }
        public static bool GetKeyDown(KeyCode key) { return Changed(key, true); }
        public static bool GetKeyUp(KeyCode key) { return Changed(key, false); }
        public static bool GetMouseButton(int button) { return Held(button); }

        static bool Held(object id) { Button b; return buttons.TryGetValue(id, out b) && b.held; }
        static bool Changed(object id, bool down)
        {
            Button b;
            return buttons.TryGetValue(id, out b) && b.held == down && Time.frameCount == b.changedAt + 1;
        }

        static void Set(object id, bool down)
        {
            Button b;
            if (!buttons.TryGetValue(id, out b)) buttons[id] = b = new Button();
            if (b.held == down) return;
            b.held = down;
            b.changedAt = Time.frameCount;
        }

        // Host hooks.
        public static void SetKey(KeyCode key, bool down) { Set(key, down); }
        public static void SetMouseButton(int button, bool down) { Set(button, down); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetAcceleration(Vector3 value) { acceleration = value; }
        public static void SetTouches(params Touch[] current) { touchList = current == null ? new Touch[0] : (Touch[])current.Clone(); }

        /// <summary>Releases everything (between tests).</summary>
        public static void Reset()
        {
            buttons.Clear(); axes.Clear(); touchList = new Touch[0];
            acceleration = Vector3.zero; mousePosition = Vector3.zero; multiTouchEnabled = true;
        }
    }
}
