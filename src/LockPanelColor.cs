/*
 * Greys the listed graphics while this component is enabled and sets them to white when it is
 * disabled, not to their earlier colours. Null entries are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockPanelColor : MonoBehaviour {
    [SerializeField]
    private Graphic[] graphicsToSwitchColor;
    [SerializeField]
    private Color disabledColor = new Color(0.7f, 0.7f, 0.7f);

    void OnEnable() {
        foreach (var g in graphicsToSwitchColor) {
            if (g != null)
                g.color = disabledColor;
        }
    }

    void OnDisable() {
        foreach (var g in graphicsToSwitchColor) {
            if (g != null)
                g.color = Color.white;   
        }
    }
}
