/*
 * Creates one WeekendOfferContent under this object on the first Show and reuses it afterwards.
 * Each Show fills it with the given offer and activates the manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeekendOfferManager : MonoBehaviour {


    private WeekendOfferContent content;

    public void Show(WeekendOffer offer){
        if (content == null)
        {
            var prefab = Resources.Load<WeekendOfferContent>("WeekendOffer/WeekendOfferContent");
            content = Instantiate(prefab, transform);
        }
        content.Initialize(offer);
        gameObject.SetActive(true);
    }
}
