/*
 * Stretches a RawImage vertically so the texture keeps its own aspect ratio inside the rect.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetRawImageSize : MonoBehaviour
{
    void Start()
    {
        RawImage img = GetComponent<RawImage>();
        if(img != null && img.texture != null)
        {
            RectTransform imageTransform = img.transform as RectTransform;
            float ratio = (float)img.texture.width / (float)img.texture.height;
            float rectRatio = (imageTransform.sizeDelta.x / imageTransform.sizeDelta.y);
            // E.g. a 200x100 texture (ratio 2) in a 400x400 rect (ratio 1) gets y scale 0.5 and
            // shows as 400x200.
            img.transform.localScale = new Vector3(1, rectRatio/ratio, 1);
        }
    }
}
