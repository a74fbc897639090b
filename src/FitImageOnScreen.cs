/*
 * Enlarges the object's Image or, when there is none, its RawImage once at start so the picture
 * keeps covering the screen at any aspect ratio. Each axis gets a factor, screen size divided by
 * texture size, and the local scale is multiplied by the larger factor over the smaller one, a
 * ratio that is never below 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class FitImageOnScreen : MonoBehaviour
{
    private void Start()
    {
        Image im = GetComponent<Image>();
        if (im != null)
        {
            Sprite sprite = im.sprite;
            Vector2 size = new Vector2(sprite.texture.width, sprite.texture.height);
            // Example: a 1000×500 texture on a 1920×1080 screen gives factors 1.92 and 2.16; x is
            // the smaller, so the scale grows by 2.16 / 1.92 = 1.125.
            Vector2 factors = new Vector2(Screen.width / size.x, Screen.height / size.y);
            // Equal factors mean the aspect ratios already match, so the scale is left as it is.
            if (factors.x == factors.y)
            {
                return;
            }
            if (factors.x < factors.y)
            {
                im.transform.localScale = im.transform.localScale * (factors.y / (factors.x));
            }
            else
            {
                im.transform.localScale = im.transform.localScale * (factors.x / (factors.y));
            }
        }
        else
        {
            RawImage imRaw = GetComponent<RawImage>();
            if (imRaw != null)
            {
                Texture texture = imRaw.texture;
                Vector2 size = new Vector2(texture.width, texture.height);
                Vector2 factors = new Vector2(Screen.width / size.x, Screen.height / size.y);
                if (factors.x == factors.y)
                {
                    return;
                }
                if (factors.x < factors.y)
                {
                    imRaw.transform.localScale = imRaw.transform.localScale * (factors.y / (factors.x));
                }
                else
                {
                    imRaw.transform.localScale = imRaw.transform.localScale * (factors.x / (factors.y));
                }
            }
        }
    }

    /// <summary>
    /// Walks up the hierarchy from t itself to the first Canvas it finds, and returns null once it
    /// passes the root.
    /// </summary>
    private Canvas getParentCnv(Transform t)
    {
        if (t == null)
        {
            return null;
        }
        Canvas c = t.GetComponent<Canvas>();
        if (c == null)
        {
            return getParentCnv(t.parent);
        }
        else
        {
            return c;
        }
    }
}
