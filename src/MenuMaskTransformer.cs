using UnityEngine;
using UnityEngine.UI.Extensions;

public class MenuMaskTransformer : MonoBehaviour
{
    public SoftMaskScript MaskScript;
    private RectTransform rect;
    private float _step = 6f;

    private void Start()
    {
        rect = GetComponent<RectTransform>();
    }
    /// <summary>
    /// StopCoroutine with a newly created enumerator does not match a running Transformer instance.
    /// Unity stops coroutines anyway when the object is deactivated.
    /// </summary>
    private void OnDisable()
    {
        MaskScript.enabled = false;
        StopCoroutine(Transformer());
        var anim = GetComponent<Animator>();
        if (anim)
        {
            anim.enabled = false;
        }
    }

    /// <summary>
    /// Each step waits one frame: the mask is enabled first, then the animator a frame later.
    /// </summary>
    public System.Collections.IEnumerator AnimEnable()
    {
        yield return null;
        MaskScript.enabled = true;
        yield return null;
        GetComponent<Animator>().enabled = true;
    }

    /// <summary>
    /// After half a second, the mask's first target is faded to 0.33 alpha and the rect is moved
    /// right by _step units each frame. Past x 1200 it pauses 3 seconds, then restarts at x -200.
    /// The loop never ends by itself.
    /// </summary>
    public System.Collections.IEnumerator Transformer()
    {
        yield return new WaitForSeconds(0.5f);
        MaskScript.enabled = true;
        Color col = MaskScript.target[0].color;
        col.a = 0.33f;
        MaskScript.target[0].color = col;
        while (true)
        {
            rect.anchoredPosition += Vector2.right * _step;
            yield return null;
            if (rect.anchoredPosition.x > 1200)
            {
                yield return new WaitForSeconds(3f);
                rect.anchoredPosition = new Vector2(-200f, 0f);

            }
        }
    }
}
