/*
 * Full-screen overlay kept through a static instance: Show makes its Image opaque black, Hide
 * fades the alpha out and then destroys the object, and Destroy removes it at once and clears the
 * instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GaragePreloadOverlay : PopUp
{
    private static GaragePreloadOverlay Instance;

    private void Awake()
    {
        Instance = this;
        IsShow = true;
    }

    public static void Destroy()
    {
        if (Instance != null)
        {
            // Calls Object.Destroy on the game object; the argument selects a different overload,
            // so this is not a recursive call.
            Destroy(Instance.gameObject);
            Instance = null;
        }
    }

    public static void Hide()
    {
        if (Instance != null)
            Instance.StartCoroutine(hide());
    }

    public static void Show()
    {
        if (Instance != null)
        {
            Image im = Instance.GetComponent<Image>();
            im.color = Color.black;
        }
    }

    private static IEnumerator hide()
    {
        Image im = Instance.GetComponent<Image>();
        Color color = im.color;
        while (im.color.a > 0)
        {

            // Alpha drops by one per second of frame time, so a fully opaque overlay is gone in
            // about a second.
            color.a -= Time.deltaTime;
            im.color = color;

            yield return null;
        }
        Destroy(Instance.gameObject);
    }
}
