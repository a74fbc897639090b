/*
 * Adds, on Start, a listener to this object's Button, if any, that plays the click sound of the
 * chosen SoundType.
 */
using UnityEngine;
using UnityEngine.UI;

public class Sound_Button : MonoBehaviour
{
    public SoundType Type;

    void Start()
    {
        AddEvent();
    }

    private void OnDestroy()
    {
        AddEvent();
    }

    private void AddEvent()
    {
        Button btn = GetComponent<Button>();
        if(btn != null)
            btn.onClick.AddListener(onClick);
    }

    private void onClick()
    {
        AudioController.ClickSound(Type);
    }
}
