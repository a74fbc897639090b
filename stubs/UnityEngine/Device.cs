// Stands in for the device-facing parts of UnityEngine: Screen (a 1920x1080 landscape phone), SleepTimeout,
// SystemInfo (a fixed mid-range Android device), QualitySettings (levels Low, Medium, High), RenderSettings,
// and the immediate-mode GUI and Gizmos (nothing is drawn; GUI buttons are never pressed).
using System;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 in this stub, as height is at 1080, whereas Unity reports the current
        /// screen or window size in pixels.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        internal static void Reset() { orientation = ScreenOrientation.LandscapeLeft; sleepTimeout = SleepTimeout.SystemSetting; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return "Android OS 9 / API-28"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int processorFrequency { get { return 2000; } }
        public static string processorType { get { return "ARM64 FP ASIMD AES"; } }
        public static int systemMemorySize { get { return 4096; } }
        public static int graphicsMemorySize { get { return 1024; } }
    }

    public static class QualitySettings
    {
        const int Levels = 3;
        static int level = 1;
        public static int vSyncCount { get; set; } = 1;
        internal static void Reset() { level = 1; vSyncCount = 1; }
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = Mathf.Clamp(index, 0, Levels - 1); }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static Color ambientSkyColor { get; set; } = Color.gray;
        internal static void Reset() { fog = false; fogColor = Color.gray; ambientSkyColor = Color.gray; }
    }

    public static class GUI
    {
        /// <summary>
        /// Always false in this stub, whereas Unity's GUI.Button returns true when the user clicks
        /// the button.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Draws nothing in this stub, while Unity draws these gizmos in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
