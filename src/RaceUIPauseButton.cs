/*
 * Pause button that spawns the pause menu as its sibling and destroys it on continue.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceUIPauseButton : MonoBehaviour
{
    public GameObject pauseMenu;
    GameObject activePauseMenu;

    public bool activeButton;

    public void clickMyButton()
    {
        ShowSettings();
    }

    public void ContinueButton()
    {
        HideSettings();
    }

    void ShowSettings()
    {
        // Unity reports a destroyed object as null, so after ContinueButton the next click spawns
        // a fresh menu. Until then, repeated clicks add nothing.
        if (activePauseMenu == null)
        {
            activePauseMenu = Instantiate(pauseMenu, this.transform.parent);
            activePauseMenu.gameObject.SetActive(true);
        }
    }

    void HideSettings()
    {
        Destroy(activePauseMenu);
    }
    
}
