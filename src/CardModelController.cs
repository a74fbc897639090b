/*
 * A reward card fills its title, value text, icons and premium badge from a Reward. It shows or
 * sets its price tag, and plays its opening animation through the Animator on its parent slot.
 */
using UnityEngine.UI;
using UnityEngine;

public class CardModelController : MonoBehaviour
{
    [SerializeField]
    private Text cardTitle;
    [SerializeField]
    private Text cardValue;
    [SerializeField]
    private Image cardIcon;
    [SerializeField]
    private Image carIcon;
    [SerializeField]
    public Text openPrice;

    [SerializeField]
    private GameObject premium;

    public void show()
    {
        Animator animator = transform.parent.GetComponent<Animator>();
        animator.SetTrigger("Open");
    }

    public void initialize(Reward reward)
    {
        if (reward.Type == GiftType.Detail)
        {
            carIcon.gameObject.SetActive(true);

            // For detail rewards, SubIndex is used as a car id, and the icon loads from
            // "Cars/Icons/" plus that car's NameId.
            Automobile auto = GameData.Instance.GameDataBase.GetCarById(reward.SubIndex);
            carIcon.sprite = Resources.Load<Sprite>("Cars/Icons/" + auto.NameId);
        }
        else
        {
            carIcon.gameObject.SetActive(false);
        }

        cardTitle.text = reward.GetTranslation();
        // Premium values read as hours, for example 24 gives "24" plus the localized "hours". Car
        // rewards show no value, and all other rewards show the bare number.
        if (reward.Type == GiftType.Premium)
            cardValue.text = string.Format("{0} {1}", reward.Value, Localizator.Get("hours"));
        else if (reward.Type == GiftType.Car)
            cardValue.text = string.Empty;
        else
            cardValue.text = string.Format("{0}", reward.Value);
        
        cardIcon.sprite = reward.GetHighQualityIcon();

        if (premium != null)
            premium.SetActive(reward.Type == GiftType.Premium);
    }

    public void setPriceActive(bool active)
    {
        // Toggles the price text's parent object, so the whole price tag appears or disappears.
        openPrice.transform.parent.gameObject.SetActive(active);
    }

    public void setPriceText(string price)
    {
        openPrice.text = price;
    }
}
