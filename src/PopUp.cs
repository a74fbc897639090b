/*
 * Base for panels that show and hide by toggling their GameObject while keeping IsShow in step;
 * Start hides unmarked panels and stretches each over its parent.
 */
using UnityEngine;

public class PopUp : MonoBehaviour
{
    public bool IsShow;

    protected virtual void Start()
    {
        if (!IsShow)
        {
            hide();
        }

        var rect = transform as RectTransform;
        rect.offsetMax = rect.offsetMin = Vector3.zero;
    }

    public void hide()
    {
        gameObject.SetActive(false);
        IsShow = false;
    }

    public void show()
    {
        gameObject.SetActive(true);
        IsShow = true;
    }
}
