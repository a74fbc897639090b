/*
 * Holds the widgets of one item tile and switches its selected look. Each enable clears the price
 * text and makes the selection image the panel button's target graphic, so the button's
 * transitions act on that image. Open and Close only toggle the selection image, and both leave
 * the purchase button interactable.
 */
using UnityEngine;
using UnityEngine.UI;


public class ItemPanel : MonoBehaviour {


    public int ItemId;
    public GameObject ItemPurchased;
    public Button Panel;
    public Button Purchase;
    public Text Stars;
    public Text Price;
    public GameObject markerNew;
    public GameObject StarsPanel;

    public Image MoneyIcon;

    public Image ChoiseImage;
    public Image LockImage;
    public RawImage ItemIcon;
    public Gradient chameleonGradient;

    public GameObject unactiveBackground;
    public GameObject activeBackground;


    void OnEnable() {
        Init();
    }

    /// <summary>
    /// Removing the texture makes the RawImage a flat colour taken from the gradient at val.
    /// </summary>
    public void UpdateGradient(float val) {
        ItemIcon.texture = null;
        ItemIcon.color = chameleonGradient.Evaluate(val);
    }

    public void Open() {
        ChoiseImage.enabled = true;
        Purchase.interactable = true;
    }

    public void Close() {

        ChoiseImage.enabled = false;
        Purchase.interactable = true;

    }

    public void Init() {
        if (Price != null) Price.text = string.Empty;
        Panel.targetGraphic = ChoiseImage;
    }
}
