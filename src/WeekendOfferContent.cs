/*
 * Fills a weekend-offer panel or popup from an offer's rewards and counts down to the offer's end.
 * Reward values go into fixed slots: index 0 for in-game money, 1 for other money, and 2 for
 * details, along with the car icon. LateUpdate hides the panel once the time runs out, the offer
 * is missing or the week's offer is bought, and otherwise rewrites the timer about once a second.
 * The popup it opens is the same component, initialized with this offer.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeekendOfferContent : MonoBehaviour {

    [SerializeField]private Image[] imagesFields;
    [SerializeField]private Text[] valuesFields;
    [SerializeField]private Image carImage;
    [SerializeField]private Text timerField;
    [SerializeField]private Text description;
    private WeekendOffer offer;
    [SerializeField]private bool initializeOnStart = false;
    /// <summary>
    /// Starts above 1 so that the first active LateUpdate writes the timer immediately.
    /// </summary>
    private float timeFromLastUpdate = 999;


    void Start(){
        // Panels placed directly in a scene take the offer from OffersButtonsController, while
        // spawned ones are filled through Initialize.
        if (initializeOnStart)
        {
            if (OffersButtonsController.WeekendOfferData != null)
            {
                Initialize(OffersButtonsController.WeekendOfferData);
            }
            else{
gameObject.SetActive(false);
}
        }
    }

    public void Initialize(WeekendOffer offer){
        if (offer!=null)
        {
            this.offer = offer;
            foreach(Reward reward in offer.rewards){
                switch (reward.Type)
                {
                    case GiftType.Detail:
                        // The length checks let prefabs with fewer value fields skip missing
                        // slots. carImage is not checked.
                        if (valuesFields!=null && valuesFields.Length>2)
                        {
                            valuesFields[2].text = reward.Value.ToString();
                        }
                        carImage.sprite = reward.GetDetailCarIcon();
                        break;
                    case GiftType.Money:
                        if (reward.SubIndex==(int)MoneyType.InGame)
                        {
                            if (valuesFields!=null && valuesFields.Length>0)
                            {
                                valuesFields[0].text = reward.Value.ToString();

                            }
                        }
                        else{
if (valuesFields!=null && valuesFields.Length>1)
                            {
                                valuesFields[1].text = reward.Value.ToString();

                            }
}
                        break;
                }
            }
            if (description!=null)
            {
description.text = string.Format(Localizator.Get("weekend_offer_description"),
                    GameData.Instance.GameDataBase.GetGooglePlayProduct(999).Price);
            }
        }
        else{
// A null offer removes the whole panel. WeekendOfferManager then creates a new one on its next
// Show.
Destroy(gameObject);
}
    }

    private void LateUpdate()
    {
        System.TimeSpan timer;
        // Without an offer the timer is zero, but the offer check in the condition below still
        // hides the panel.
        timer = offer != null ? offer.GetRemainingTime() : System.TimeSpan.Zero;
        if (offer!=null && timer.TotalSeconds>=0 && !(ProfileData.Instance.PlayerData.WeekendOfferPurchased(offer.weekId)))
        {
            timeFromLastUpdate += Time.deltaTime;
            // Accumulated frame time limits text updates to about once per second.
            if(timeFromLastUpdate>=1){
            timeFromLastUpdate=0;
                if(description!=null){
                timerField.text = string.Format(Localizator.Get("offer_time"), (int)timer.TotalHours, timer.Minutes, timer.Seconds);
                }
                else{
                    // The popup, which has a description, uses the localized format, while the
                    // panel uses a plain one. TotalHours keeps hours past 24, so 1 day 2 h 5 min
                    // shows as 26:05:00.
                    timerField.text =string.Format("{0:00}:{1:00}:{2:00}", (int)timer.TotalHours, timer.Minutes, timer.Seconds);
                }
            }
        }
        else{
gameObject.SetActive(false);
}
    }

    public void onClick_openPopup(){
        WeekendOfferContent popupPrefab = Resources.Load<WeekendOfferContent>("WeekendOffer/WeekendOfferPopup");
        // Parented to the nearest Canvas and moved last among its siblings so it draws on top.
        WeekendOfferContent popup = Instantiate(popupPrefab,gameObject.GetComponentInParent<Canvas>().transform);
        popup.transform.SetAsLastSibling();
    popup.Initialize(offer);
    }

    public void onClick_openBank(){
           // Destroy takes effect at the end of the frame, so the button invoke below still runs.
           Destroy(gameObject);
        UIPanelController.Instance.Gold.onClick.Invoke();
    }
}
