/*
 * On Start, in edit mode as well, copies the parent canvas's rect size onto this rect.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ResizeImageToScreen : MonoBehaviour
{

    void Start()
    {
        RectTransform imageTransform = transform as RectTransform;
        RectTransform canvasTransform = GetComponentInParent<Canvas>().transform as RectTransform;
        imageTransform.sizeDelta = canvasTransform.sizeDelta;
    }
}
