/*
 * Shows one card of an opened chest and lets the player take it. The first card taken is free, and
 * each later one costs the next entry of the chest's CardsPrices after a confirmation panel. The
 * card count lives in a static field shared by every card and reset whenever any card is
 * initialized, so all cards must be initialized before taking starts. Taking a card looks up its
 * reward through ChestModelController.cardsIndexes and grants it. It then tells the popup manager
 * and ChestModelController to update prices and reveal the card.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class ChestRewardItemUI : MonoBehaviour {

    [SerializeField] private Image icon;
    [SerializeField] private Image carIcon;
    [SerializeField] private Text textField;
    [SerializeField] private GameObject stript;
    [SerializeField] private GameObject premium;

    private ChestData chest;
    private int rewardIndex;
    private bool taken;
    private ChestsPopup manager;

    /// <summary>
    /// Number of cards already taken from the current chest; 0 means the next card is free.
    /// </summary>
    private static int currentCard;

    public void initialize(ChestData chest, int rewardIndex, bool fromTaken, ChestsPopup manager, int[] counters = null, bool lastOne = false)
    {
        this.manager = manager;
        this.chest = chest;
        this.rewardIndex = rewardIndex;

        // fromTaken reads from TakenRewards, the same list takeReward grants from.
        ChestReward reward = fromTaken ? chest.TakenRewards[rewardIndex] : chest.Rewards[rewardIndex];

        currentCard = 0;
        taken = false;

        if (reward.Type == GiftType.Detail)
        {
            carIcon.gameObject.SetActive(true);

            Automobile auto = GameData.Instance.GameDataBase.GetCarById(reward.SubIndex);
            carIcon.sprite = Resources.Load<Sprite>("Cars/Icons/" + auto.NameId);

            // counters holds a minimum and a maximum amount: {3, 3} shows "3" and {2, 5} shows
            // "2-5". Premium rewards append the localized hours word, and Detail rewards always
            // use the range form.
            if (counters != null)
            {
                textField.text = string.Format("{0}-{1}", counters[0], counters[1]);
            }
        }
        else
        {
            carIcon.gameObject.SetActive(false);

            if (counters != null)
            {
                if (reward.Type != GiftType.Car)
                {
                    textField.gameObject.SetActive(true);

                    if (reward.Type == GiftType.Premium)
                    {
                        if (counters[0] == counters[1])
                        {
                            textField.text = string.Format("{0} {1}", counters[0], Localizator.Get("hours"));
                        }
                        else
                        {
                            textField.text = string.Format("{0}-{1} {2}", counters[0], counters[1], Localizator.Get("hours"));
                        }
                    }
                    else
                    {
                        if (counters[0] == counters[1])
                        {
                            textField.text = string.Format("{0}", counters[0]);
                        }
                        else
                        {
                            textField.text = string.Format("{0}-{1}", counters[0], counters[1]);
                        }
                    }
                }
            }
        }

        if (premium != null)
        {
            premium.SetActive(reward.Type == GiftType.Premium);
        }

        if (reward.Type != GiftType.Car)
        {
            textField.gameObject.SetActive(true);
        }
        else
        {
            textField.gameObject.SetActive(false);
        }

        icon.sprite = reward.GetHighQualityIcon();

        if (fromTaken)
        {
            textField.gameObject.SetActive(false); 
            icon.gameObject.SetActive(false);
            carIcon.gameObject.SetActive(false);
        }
        else
        {
            if (stript != null)
            {
                stript.SetActive(!lastOne);
            }
        }
    }

    public void onClick()
    {
        if (!ChestsPopup.CanTakeCards)
            return;

        if (!taken)
        {
            ChestsPopup.HideChooseCardTip();

            if (currentCard == 0)
            {
                currentCard++;
                takeReward();
                ChestsPopup.PauseCanTake();
            }
            else if(chest.CardsPrices.Length >= currentCard)
            {   
                var price = chest.CardsPrices[currentCard - 1];
            
                // Money is checked before the confirmation opens but spent only inside its
                // callback, and the card is taken only if SpendMoney succeeds.
                if (ProfileData.Instance.PlayerData.CheckMoney(price))
                {
                    PurchasePanel.Show(() =>
                    {
                        Debug.Log(JsonConvert.SerializeObject(price));
                        if (ProfileData.Instance.PlayerData.SpendMoney(price, MoneySource.Unknown))
                        {
                            currentCard++;
                            takeReward();
                            ChestsPopup.PauseCanTake();
                        }
                    });
                }
                else
                {
                    NotEnoughMoneyUI.Show(price.MoneyType);
                }
            }
        }
    }

    void takeReward()
    {
        // cardsIndexes maps this card's slot to an entry of TakenRewards.
        ChestReward selectedReward = chest.TakenRewards[ChestModelController.cardsIndexes[rewardIndex]];

        // The taken flag stops one card from granting twice. currentCard is already incremented
        // here, so DelayedPriceUpdate receives a count that includes this card.
        if (selectedReward != null && !taken)
        {
            taken = true;
            selectedReward.TakeReward(MoneySource.Unknown);

            manager.DelayedPriceUpdate(rewardIndex, currentCard, chest);
            ChestModelController.OpenCard(rewardIndex);
        }
    }
}
