/*
 * The component persists across scenes. At startup it applies the saved quality index, defaulting
 * to 1, sets a target of 30 or 60 fps from a saved flag, and stops the screen from sleeping.
 */
using UnityEngine;

// Класс и скрипт для реализации менеджера настроек квалити
public class QualityManager : MonoBehaviour {

    private void Awake()
    {
        DontDestroyOnLoad(this);

        Debug.Log("System memory size: " + SystemInfo.systemMemorySize);

        int quality = PlayerPrefs.GetInt("indexQuality", 1);

        // For example, a device with 1024 MB drops to level 0 even if the player saved 2. The
        // saved index is overwritten, so later launches also start at 0.
        if (SystemInfo.systemMemorySize <= 1200)
        {
            PlayerPrefs.SetInt("indexQuality", 0);
            quality = 0;
        }

        SetQualityLevel(quality);

        bool isFps30 = PlayerPrefs.GetInt("30FPSSetting", 0) == 1;
        Application.targetFrameRate = isFps30 ? 30 : 60;    

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public static void SetQualityLevel(int level)
    {
        QualitySettings.SetQualityLevel(level);
    }
}
