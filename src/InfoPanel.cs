/*
 * Hides PanelMain while this panel is enabled and shows it again when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoPanel : MonoBehaviour
{
    public Button Daily;
    public GameObject PanelMain;

    void OnEnable()
    {
        PanelMain.SetActive(false);
    }

    void OnDisable()
    {
        PanelMain.SetActive(true);
    }
}
