using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Opens the player's chests: three cards face down, the first pick free, later picks at the
/// chest's card prices (ChestRewardItemUI). The chest is used up at its first pick. The static
/// calls reach the most recently awakened popup and do nothing before one exists.
/// </summary>
public class ChestsPopup : PopUp
{
    private static ChestsPopup Instance;

    private const int CardsNumber = 3;

    /// <summary>
    /// Paired by index with the chest model's card slots.
    /// </summary>
    [SerializeField] private ChestRewardItemUI[] cards;
    [SerializeField] private RenderTexture chestTexture;
    [SerializeField] private GameObject chooseCardTip;
    [SerializeField] private float openingTime = 3f;
    [SerializeField] private float cardOpeningTime = 1f;

    private static bool canTakeCards;
    private bool[] takenCards;

    public static bool IsShowing
    {
        get { return Instance != null && Instance.isActiveAndEnabled; }
    }

    public static bool CanTakeCards
    {
        get { return canTakeCards; }
    }

    private void Awake()
    {
        Instance = this;
    }

    public static void Show()
    {
        if (Instance != null)
        {
            Instance.show();
            Instance.openChest();
        }
    }

    public static void Hide()
    {
        if (Instance != null)
        {
            Instance.StopAllCoroutines();
            canTakeCards = false;
            ChestModelController.Hide();
            Instance.hide();
        }
    }

    public static void SetAsLastSib()
    {
        if (Instance != null)
            Instance.transform.SetAsLastSibling();
    }

    public static void HideChooseCardTip()
    {
        if (Instance != null)
            Instance.chooseCardTip.SetActive(false);
    }

    /// <summary>
    /// No card can be taken while the one just picked turns over.
    /// </summary>
    public static void PauseCanTake()
    {
        if (Instance != null)
            Instance.StartCoroutine(Instance.pauseCanTake());
    }

    private IEnumerator pauseCanTake()
    {
        canTakeCards = false;
        yield return new WaitForSeconds(cardOpeningTime);
        canTakeCards = true;
    }

    /// <summary>
    /// Called after a pick: the first one uses up the chest; once the card has turned, the cards
    /// left show the next pick's price, or none when the prices have run out.
    /// </summary>
    public void DelayedPriceUpdate(int rewardIndex, int currentCard, ChestData chest)
    {
        if (currentCard == 1)
            ProfileData.Instance.PlayerData.DecreaseChestsNumber(chest.Type);

        takenCards[rewardIndex] = true;
        StartCoroutine(priceUpdate(currentCard, chest));
    }

    private IEnumerator priceUpdate(int currentCard, ChestData chest)
    {
        ChestModelController.DisablePrices();
        yield return new WaitForSeconds(cardOpeningTime);

        bool priced = chest.CardsPrices != null && currentCard - 1 < chest.CardsPrices.Length;
        for (int i = 0; i < takenCards.Length; i++)
        {
            bool active = priced && !takenCards[i];
            ChestModelController.UpdateCardPrice(i, active);
            if (active)
                ChestModelController.UpdateCardPriceText(i, chest.CardsPrices[currentCard - 1].PriceCount.ToString());
        }
    }

    /// <summary>
    /// Takes the first chest type the player owns; with none the cards stay hidden.
    /// </summary>
    private void openChest()
    {
        StopAllCoroutines();
        canTakeCards = false;
        chooseCardTip.SetActive(false);

        ChestData chest = null;
        foreach (ChestType type in Enum.GetValues(typeof(ChestType)))
        {
            if (ProfileData.Instance.PlayerData.GetChestsNumber(type) > 0)
            {
                ChestData data = GameData.Instance.GameDataBase.GetChestByType(type);
                chest = new ChestData { Type = type, Price = data.Price, CardsPrices = data.CardsPrices, Rewards = data.Rewards };
                break;
            }
        }

        foreach (var card in cards)
            card.gameObject.SetActive(chest != null);

        if (chest == null)
        {
            ChestModelController.Hide();
            return;
        }

        GameData.Instance.GameDataBase.GenerateChest(chest, CardsNumber);
        ChestModelController.Show(chest, chestTexture);
        ChestModelController.RandomizeCards();
        ChestModelController.DisablePrices();

        takenCards = new bool[CardsNumber];
        for (int i = 0; i < CardsNumber; i++)
            cards[i].initialize(chest, i, true, this);

        StartCoroutine(waitOpening());
    }

    /// <summary>
    /// The cards can be taken once the chest has opened, at the latest after openingTime.
    /// </summary>
    private IEnumerator waitOpening()
    {
        float time = 0f;
        while (!ChestModelController.IsAnimationOver() && time < openingTime)
        {
            time += Time.deltaTime;
            yield return null;
        }
        canTakeCards = true;
        chooseCardTip.SetActive(true);
    }
}
