/*
 * Plays popup show and hide sounds as this object enables and disables.
 */
using UnityEngine;

public class Sound_Popup : MonoBehaviour
{
    void OnEnable()
    {
        AudioController.PopupShowSound();
    }

    void OnDisable()
    {
        AudioController.PopupHideSound();
    }

}
