/*
 * Sets the sibling Text to the localized string for key at Start and again on every language
 * update. It unsubscribes on destroy and does nothing when there is no Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslateByKey : MonoBehaviour
{
    [SerializeField]
    private string key;

    void Start()
    {
        updateTranslation();
        Localizator.onLanguageUpdated += updateTranslation;
    }

    void OnDestroy()
    {
        Localizator.onLanguageUpdated -= updateTranslation;
    }

    void updateTranslation()
    {
        Text text = GetComponent<Text>();
        if (text != null)
        {
            text.text = Localizator.Get(key);
        }
    }
}
