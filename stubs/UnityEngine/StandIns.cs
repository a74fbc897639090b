// Host hook for the stand-ins outside Core/: StandIns.Reset() puts their own state (input, contacts, store,
// ads, analytics, social, audio, device settings) back to a fresh start, as Engine.Reset does for the engine.
namespace UnityEngine
{
    public static class StandIns
    {
        public static void Reset()
        {
            Input.Reset();
            Physics.Reset();
            Purchasing.StandInStore.Reset();
            Advertisements.Advertisement.Reset();
            Analytics.Analytics.Reset();
            Social.Reset();
            AudioSource.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            RenderSettings.Reset();
        }
    }
}
