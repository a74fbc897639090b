// Stands in for Unity Standard Assets' CrossPlatformInput (CrossPlatformInputManager): an axis
// set with SetAxis (as its virtual on-screen controls do) wins; otherwise the engine's Input axis.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, float> virtualAxes = new Dictionary<string, float>();

        public static float GetAxis(string name)
        {
            return virtualAxes.TryGetValue(name, out float value) ? value : Input.GetAxis(name);
        }

        public static void SetAxis(string name, float value)
        {
            virtualAxes[name] = value;
        }
    }
}
