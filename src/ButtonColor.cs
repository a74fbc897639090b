/*
 * Tints a UI Image with one of a fixed set of palette colours chosen by buttonType. Because of
 * ExecuteInEditMode, the tint is also applied while editing scenes. The colour is applied once in
 * Start and again whenever ChangeType switches the type at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ButtonColor : MonoBehaviour
{
    [SerializeField]
    public ButtonType buttonType;

    /// <summary>
    /// Components are 0–255 channel values scaled to Unity's 0–1 range, e.g. Green is (3, 200,
    /// 31)/255 ≈ (0.012, 0.784, 0.122).
    /// </summary>
    public static Color Green       = new Color(3/255f,200/255f,31/255f);
    public static Color Red         = new Color(238/255f,1/255f,1/255f);
    public static Color RedAlpha    = new Color(238 / 255f, 1 / 255f, 1 / 255f, 0.7f);
    public static Color Yellow      = new Color(255/255f,152/255f,30/255f);
    public static Color Blue        = new Color(3/255f,59/255f,203/255f);
    public static Color Black       = new Color(30/255f,30/255f,30/255f);
    public static Color BlackAlpha  = new Color(30 / 255f, 30 / 255f, 30 / 255f, 0.8f);
    public static Color White       = new Color(200/255f,200/255f,200/255f);
    public static Color Purple      = new Color(132f/255f, 0f / 255f, 255f/255f);
    public static Color BlueAlphaCustom = new Color(152/255f, 152/255f, 152/255f, 0.44705883f);

    public enum ButtonType
    {
        Green,
        Blue,
        Red,
        Yellow,
        Balck,
        White,
        RedAlpha,
        BlackAlpha,
        BlueAlphaCustom,
        Purple,
    }

    private Image img;

    void Start()
    {
        AddColor();
    }

    /// <summary>
    /// Stores the new type before repainting, so later AddColor calls keep producing the same
    /// colour.
    /// </summary>
    public void ChangeType(ButtonType buttonType)
    {
        this.buttonType = buttonType;

        AddColor();
    }

    /// <summary>
    /// Resolves the target once and caches it: the Image on this object, or else the Button's
    /// target graphic if that is an Image. With neither, nothing is tinted.
    /// </summary>
    void AddColor()
    { 
        if(img==null)
        {
            img = GetComponent<Image>();
        }
        if(img==null)
        {
            var button = GetComponent<Button>();
            if(button != null)
            {
                img = button.targetGraphic as Image;
            }
        }

        if(img != null)
        {
            switch(buttonType)
            {
                case ButtonType.Blue:       img.color = Blue;       break;
                case ButtonType.Green:      img.color = Green;      break;
                case ButtonType.Red:        img.color = Red;        break;
                case ButtonType.Yellow:     img.color = Yellow;     break;
                case ButtonType.Balck:      img.color = Black;      break;
                case ButtonType.White:      img.color = White;      break;
                case ButtonType.RedAlpha:   img.color = RedAlpha;   break;
                case ButtonType.BlackAlpha: img.color = BlackAlpha; break;
                case ButtonType.BlueAlphaCustom: img.color = BlueAlphaCustom; break;
                case ButtonType.Purple : img.color = Purple; break;
            }
        }
    }
}
