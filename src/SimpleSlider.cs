/*
 * Bar whose width is a fraction of its parent's width, set directly or from a value over maxValue.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleSlider : MonoBehaviour
{
    [SerializeField] private RectTransform rt;

    [SerializeField] private RectTransform parentRt;

    public float value
    {
        get;
        set;
    }

    public float maxValue
    {
        get;
        set;
    }

    public void setNormalizedValue(float normalizedValue)
    {
        Vector2 temp = rt.sizeDelta;
        temp.x = parentRt.rect.width * normalizedValue;
        rt.sizeDelta = temp;
    }

    public void setValue(float value)
    {
        // Values are clamped only from above: with maxValue 50, setValue(80) stores 50 and fills
        // the full width, while 25 fills half.
        value = Mathf.Min(value, maxValue);
        this.value = value;
        float normalizedValue = value / maxValue;
        setNormalizedValue(normalizedValue);
    }
}
