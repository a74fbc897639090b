/*
 * Sets this RectTransform's height from the screen aspect, and also runs in edit mode. Among the
 * entries whose threshold is at or above height/width, the smallest threshold wins. Its height is
 * applied only when it is above 1.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SetPanelHeight : MonoBehaviour
{
    [SerializeField]
    private Settings[] settings;

    private void Awake()
    {
        updateHeight();
    }

    private void updateHeight()
    {
        float ratio = (float)Screen.height / (float)Screen.width;

        var setting = getSetting(ratio);

        if(setting.containerHeight > 1f)
        {
            var rect = transform as RectTransform;
            var sizeDelta = rect.sizeDelta;
            sizeDelta.y = setting.containerHeight;
            rect.sizeDelta = sizeDelta;
        }
    }

    /// <summary>
    /// With thresholds 1.8 and 2.2 and a ratio of 2.0, the entry for 2.2 is chosen. If no entry
    /// qualifies, the default struct has height 0 and nothing changes.
    /// </summary>
    private Settings getSetting(float ratio)
    {
        float closestDiff = 50f;

        Settings result = new Settings();

        foreach (var setting in settings)
        {
            if(setting.fromScreenRation >= ratio)
            {
                if(closestDiff >= setting.fromScreenRation)
                {
                    result = setting;
                    closestDiff = setting.fromScreenRation;
                }
            }
        }

        return result;
    }

    [System.Serializable]
    public struct Settings
    {
        public float fromScreenRation;
        public float containerHeight;
    }
}
