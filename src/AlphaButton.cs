/*
 * Sets the alpha hit-test threshold so taps on pixels more transparent than the threshold are
 * ignored. It uses the Button's target graphic if there is a Button, and the object's own Image
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaButton : MonoBehaviour
{
    [SerializeField]
    private float AlphaThreshold = 0.1f;

    void Start()
    {

        var btn = GetComponent<Button>();
        if (btn != null)
            (btn.targetGraphic as Image).alphaHitTestMinimumThreshold = AlphaThreshold;
        else
        {
            var img = GetComponent<Image>();
            if (img != null)
            {
                img.alphaHitTestMinimumThreshold = AlphaThreshold;
            }
        }
    }
}
