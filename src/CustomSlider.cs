using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slider with a second bar for the points just gained (or lost): value is where the score
/// was, SubValue the change, drawn on SubFill up to SubValueMax. The blue text shows a gain, the
/// red one a loss.
/// </summary>
public class CustomSlider : Slider
{
    public Image SubFill;
    public Text BlueTextValue;
    public Text RedTextValue;
    public float SubValueMax;

    private float subValue;

    public float SubValue
    {
        get { return subValue; }
        set
        {
            subValue = value;
            SubFill.fillAmount = Mathf.Clamp01((this.value + subValue - minValue) / (SubValueMax - minValue));
            BlueTextValue.gameObject.SetActive(subValue >= 0);
            RedTextValue.gameObject.SetActive(subValue < 0);
        }
    }
}
