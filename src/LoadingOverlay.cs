/*
 * Registers the overlay in Awake as a static instance that any code can show or hide, and each
 * static call does nothing when no instance exists. BlackShow makes the image black and stores its
 * argument in DontReaction. While that is true, Hide is ignored, and no code in this class sets it
 * back to false.
 */
using UnityEngine;
using UnityEngine.UI;
public class LoadingOverlay : PopUp {

    private static LoadingOverlay Instance;

    private bool DontReaction;
    void Awake() {
        Instance = this;
        // Instance must be set before Hide is called, because Hide goes through it. The overlay is
        // fully configured and then starts hidden.
        var g = GetComponent<CanvasGroup>();
        g.alpha = 1f;
        g.blocksRaycasts = true;
        g.interactable = true;
        Hide();
    }

    public static void Show() {
        if (Instance != null) {
            Instance.show();
        }
    }

    public static void BlackShow(bool isReaction = false)
    {
        if (Instance != null)
        {
            var image = Instance.GetComponent<Image>();
            image.color = Color.black;
            Instance.show();
            Instance.DontReaction = isReaction;
        }
    }

    public static void Hide() {
        if (Instance != null && !Instance.DontReaction)
            Instance.hide();
    }

}
