// Stands in for Unity Standard Assets' CrossPlatformInput (CrossPlatformInputManager): hands on to
// the engine's Input axis.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static float GetAxis(string name)
        {
            return Input.GetAxis(name);
        }
    }
}
