/*
 * Builds a localized "<message> <sub>?" prompt each time the panel is enabled, so AddText must run
 * before enabling for its text to appear.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPanelPurchase : MonoBehaviour {

    public Text Label;
    public string Message;
    private string SubMessage;

    void OnEnable() {
        Label.text = string.Format("{0} {1}?", Localizator.Get(Message), this.SubMessage);
    }

    public void AddText(string key) {
        // Until this runs, SubMessage is null, which string.Format writes as an empty string.
        SubMessage = Localizator.Get(key);
     }
}
