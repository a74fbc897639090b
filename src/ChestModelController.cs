/*
 * At most one chest model is live, reached through the static Instance that Awake sets. Show
 * destroys any previous chest, loads the prefab for the chest type, and builds one coloured card
 * per dummy slot from the chest's taken rewards. It also points the chest camera at the given
 * render texture. Static methods then control animation speed, open cards, and manage price tags
 * and screen positions. RandomizeCards reassigns which reward each card shows. Reset, which also
 * runs from OnDisable, removes the cards and turns the camera off.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChestModelController : MonoBehaviour
{
    private static ChestModelController Instance;

    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Animator lastCardAnimator;
    [SerializeField]
    private Animator[] cardsAnimators;

    [SerializeField]
    private Transform[] CardsDummy;

    [SerializeField]
    private CardModelController blueCard;
    [SerializeField]
    private CardModelController cyanCard;
    [SerializeField]
    private CardModelController greenCard;
    [SerializeField]
    private CardModelController orangeCard;
    [SerializeField]
    private CardModelController redCard;
    [SerializeField]
    private CardModelController violetCard;

    [SerializeField]
    private Material blueCardFront;
    [SerializeField]
    private Material cyanCardFront;
    [SerializeField]
    private Material greenCardFront;
    [SerializeField]
    private Material orangeCardFront;
    [SerializeField]
    private Material redCardFront;
    [SerializeField]
    private Material violetCardFront;

    [SerializeField]
    private Camera cam;

    private CardModelController[] cardsInstances;
    private ChestData chestData;

    /// <summary>
    /// RandomizeCards sets this to the chosen permutation, and slot i then shows
    /// TakenRewards[cardsIndexes[i]]. It stays null until the first shuffle.
    /// </summary>
    public static int[] cardsIndexes;

    /// <summary>
    /// A new chest starts at normal speed, even if SkipAnimation sped up a previous one.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        Instance.animator.speed = 1f;
        foreach(var cardAnimator in Instance.cardsAnimators)
        {
            cardAnimator.speed = 1f;
        }
    }

    public static void SkipAnimation()
    {
        if (Instance != null)
        {
            // Runs the chest and card animators at five times normal speed until
            // ResetAnimationsSpeed or a new chest's Awake sets them back to 1.
            Instance.animator.speed = 5f;
            foreach (var cardAnimator in Instance.cardsAnimators)
            {
                cardAnimator.speed = 5f;
            }
        }
    }

    public static void ResetAnimationsSpeed()
    {
        if(Instance != null)
        {
            Instance.animator.speed = 1f;
            foreach (var cardAnimator in Instance.cardsAnimators)
            {
                cardAnimator.speed = 1f;
            }
        }
    }

    /// <summary>
    /// Needs a shown chest with at most three cards, because each permutation has three entries.
    /// Each card is re-initialized with its new reward and its front material is swapped to match
    /// that reward's colour, while the card prefab chosen in initialize stays.
    /// </summary>
    public static void RandomizeCards()
    {        
        List<int[]> indexes = new List<int[]>()
        {
            new int[]{2, 0, 1},
            new int[]{0, 2, 1},
            new int[]{1, 2, 0}
        };

        // For example, picking {2, 0, 1} puts reward 2 on card 0, reward 0 on card 1 and reward 1
        // on card 2.
        ChestModelController.cardsIndexes = indexes[Random.Range(0, indexes.Count)];

        for (var i = 0; i < Instance.cardsInstances.Length; i++)
        {
            ChestReward reward = Instance.chestData.TakenRewards[cardsIndexes[i]];
            Instance.cardsInstances[i].initialize(reward);

            // Slot 1 of the card mesh holds the front face.
            Material[] matArray = Instance.cardsInstances[i].GetComponent<MeshRenderer>().materials;
            switch (reward.CardType)
            {
                case CardType.Blue:
                    matArray[1] = Instance.blueCardFront;
                    break;
                case CardType.Cyan:
                    matArray[1] = Instance.cyanCardFront;
                    break;
                case CardType.Green:
                    matArray[1] = Instance.greenCardFront;
                    break;
                case CardType.Orange:
                    matArray[1] = Instance.orangeCardFront;
                    break;
                case CardType.Violet:
                    matArray[1] = Instance.violetCardFront;
                    break;
                case CardType.Red:
                    matArray[1] = Instance.redCardFront;
                    break;
            }

            // The materials array is a copy, so it has to be assigned back for the new front to
            // appear.
            Instance.cardsInstances[i].GetComponent<MeshRenderer>().materials = matArray;
        }
    }

    private void initialize()
    {
        // Creates one card per dummy slot, with reward i on slot i. The card prefab is picked from
        // that reward's CardType, so TakenRewards needs at least as many entries as CardsDummy has
        // slots.
        cardsInstances = new CardModelController[CardsDummy.Length];
        for (var i = 0; i < CardsDummy.Length; i++)
        {
            CardModelController prefab = null;
            switch (chestData.TakenRewards[i].CardType)
            {
                case CardType.Blue:
                    prefab = blueCard;
                    break;
                case CardType.Cyan:
                    prefab = cyanCard;
                    break;
                case CardType.Green:
                    prefab = greenCard;
                    break;
                case CardType.Orange:
                    prefab = orangeCard;
                    break;
                case CardType.Violet:
                    prefab = violetCard;
                    break;
                case CardType.Red:
                    prefab = redCard;
                    break;
            }

            cardsInstances[i] = Instantiate(prefab, CardsDummy[i]);
            cardsInstances[i].initialize(chestData.TakenRewards[i]);
        }
    }

    public static void Reset()
    {
        if (Instance != null)
        {
            // Sends the "Reset" trigger to every animator, and then destroys any cards in reverse
            // order.
            Instance.animator.SetTrigger("Reset");
        
            foreach (var cardAnimator in Instance.cardsAnimators)
            {
                cardAnimator.SetTrigger("Reset");
            }

            if (Instance.cardsInstances != null)
            {
                for (int i = Instance.cardsInstances.Length - 1; i >= 0; i--)
                {
                    Destroy(Instance.cardsInstances[i].gameObject);
                }
                Instance.cardsInstances = null;
                // The camera is switched off only when there were cards to remove.
                Instance.cam.gameObject.SetActive(false);
            }
        }        
    }

    private void OnDisable()
    {
        // A chest replaced by a newer one leaves the new Instance alone.
        if (Instance == this)
            ChestModelController.Reset();
    }

    /// <summary>
    /// Plays the "Open" trigger on the card's parent, which is the dummy slot it was created under.
    /// </summary>
    public static void OpenCard(int cardIndex)
    {
        if (Instance != null)
        {
            Instance.cardsInstances[cardIndex].show();
        }
    }

    /// <summary>
    /// Destroy is deferred until the end of the frame, so the old chest still exists while the new
    /// one is created. Its later OnDisable sees a different Instance and leaves that one alone.
    /// </summary>
    public static void Show(ChestData chestData, RenderTexture texture)
    {        
        if(Instance != null)
        {
            Destroy(Instance.gameObject);
        }

        string chestPrefab = string.Empty;
        switch (chestData.Type)
        {
            case ChestType.General:
                chestPrefab = "Box01";
                break;
            case ChestType.Premium:
                chestPrefab = "Box02";
                break;
            case ChestType.SuperPremium:
                chestPrefab = "Box04";
                break;
        }
        ChestModelController chestPrefabComponent = Resources.Load<ChestModelController>("Chests/" + chestPrefab);

        // When the prefab is active, its Awake runs inside Instantiate and replaces Instance, so
        // the block below sets up the new chest.
        Instantiate<ChestModelController>(chestPrefabComponent, null);
        if (Instance != null)
        {
            Instance.gameObject.SetActive(true);
            Instance.chestData = chestData;
            Instance.initialize();
            Instance.cam.gameObject.SetActive(true);
            Instance.cam.targetTexture = texture;
        }
    }

    public static void Hide()
    {
        if(Instance != null)
        {
            Instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike most methods here, this one and the next do not check for null. They need a shown
    /// chest and a valid card index.
    /// </summary>
    public static void UpdateCardPrice(int i, bool active)
    {
        Instance.cardsInstances[i].setPriceActive(active);
    }

    public static void UpdateCardPriceText(int i, string text)
    {
        Instance.cardsInstances[i].setPriceText(text);
    }

    public static void DisablePrices()
    {
        if (Instance != null)
        {
            if(Instance.cardsInstances != null)
            {
                foreach(var card in Instance.cardsInstances)
                {
                    card.setPriceActive(false);
                }
            }
        }
    }

    public static void SetTexture(RenderTexture texture)
    {
        if(Instance != null)
        {
            Instance.cam.targetTexture = texture;
        }
    }

    public static Vector2 GetCardScreenPosition(int index)
    {
        if(Instance != null)
        {
            if (Instance.cardsInstances != null)
            {
                // Projects the centre of the card's price tag through the chest camera, which
                // gives pixel coordinates in that camera's target. It returns Vector2.zero when
                // there is no chest or no cards.
                return (Vector2)Instance.cam.WorldToScreenPoint(Instance.cardsInstances[index].openPrice.transform.parent.position);
            }
        }
        return Vector2.zero;
    }

    public static bool IsAnimationOver()
    {
        if(Instance != null)
        {
            // Reports the end of the animation once the last card's animator, on layer 0, has
            // reached the "PushMe" state.
            return Instance.lastCardAnimator.GetCurrentAnimatorStateInfo(0).IsName("PushMe");
        }
        return false;
    }
}
