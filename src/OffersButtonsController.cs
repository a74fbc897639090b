/*
 * Rotates one offer display through a shuffled queue of offer kinds: the first-days timed offer,
 * the weekend offer, the no-ads button and four special offers. updateItems rebuilds or patches
 * the static queue from current availability and then shows one entry. showCurrent displays the
 * entry at currentItem, skips entries that cannot be shown by recursing to the next one, and
 * advances the index so the next call shows a different kind. The queue and index are static, so
 * they outlive the component while Instance is replaced by each new Awake. It also decides whether
 * the free gold or tournament button is visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class OffersButtonsController : MonoBehaviour
{
    /// <summary>
    /// When null, or when its remainingTime is 0 or less, the Weekend entry is dropped from the
    /// queue.
    /// </summary>
    public static WeekendOffer WeekendOfferData;
    static OffersButtonsController Instance = null;
    [SerializeField] private OfferButton offerButton;
    [SerializeField] private WeekendOfferManager weekendOffer;
    [SerializeField] private Button NoADS;
    [SerializeField] private Button Tournament;
    [SerializeField] private AdvRewardButton FreeGold;

    static List<OfferType> items;
    /// <summary>
    /// Grows without wrapping; showCurrent reduces it modulo the queue length, so with 5 entries
    /// the value 7 selects entry 2.
    /// </summary>
    static int currentItem;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        updateItems();
    }

    enum OfferType
    {
        FirstDays = 0,
        Weekend,
        RandomSpecial1,
        RandomSpecial2,
        RandomSpecial3,
        RandomSpecial4,
        NoADS
    };

    static void updateItems(bool hard = false)
    {
        if (Instance != null)
        {
            // All three offer displays start hidden, so during a tutorial none of them is shown.
            Instance.NoADS.gameObject.SetActive(false);
            Instance.weekendOffer.gameObject.SetActive(false);
            Instance.offerButton.gameObject.SetActive(false);
        }

        if (Singleton<GameManager>.Instance.IsActiveTutorial)
        {
            return;
        }

        var offer = getTimeOffer();

        var needReshuffle = false;

        // A first call or a hard update starts a fresh queue at index 0 and marks it for
        // shuffling; otherwise the existing order is kept and only patched.
        if (items == null || hard)
        {
            currentItem = 0;
            items = new List<OfferType>();
            needReshuffle = true;
        }

        // The first-days entry follows getTimeOffer: it is added when a timed offer is available
        // and removed as soon as none is.
        if ((offer != null) && (!items.Contains(OfferType.FirstDays)))
            items.Add(OfferType.FirstDays);
        if ((offer == null))
            items.Remove(OfferType.FirstDays);

        // Weekend joins once while not yet bought for its week, and leaves only when the data is
        // gone or its time has run out, so buying it does not remove an entry already queued.
        if ((WeekendOfferData != null) && (!items.Contains(OfferType.Weekend)) &&
            !ProfileData.Instance.PlayerData.WeekendOfferPurchased(WeekendOfferData.weekId))
            items.Add(OfferType.Weekend);
        if ((WeekendOfferData == null) || WeekendOfferData.remainingTime <= 0)
            items.Remove(OfferType.Weekend);

        // Fallback items are added once, only when neither the first-days nor the weekend offer is
        // present.
        if (!items.Contains(OfferType.FirstDays) && !items.Contains(OfferType.Weekend) && !items.Contains(OfferType.NoADS))
        {
            items.Add(OfferType.NoADS);
            items.Add(OfferType.RandomSpecial1);
            items.Add(OfferType.RandomSpecial2);
            items.Add(OfferType.RandomSpecial3);
            items.Add(OfferType.RandomSpecial4);
        }

        // Shuffling happens only when the queue was rebuilt, so entries patched in later keep
        // their appended order.
        if (needReshuffle)
        {
            var itemsArray = items.ToArray();
            Utils.reshuffle<OfferType>(itemsArray);
            items = new List<OfferType>(itemsArray);
        }

        if (Instance != null)
        {
            Instance.showCurrent(0);
        }
    }

    public static void UpdateQueue()
    {
        updateItems(true);
    }


    void showCurrent(int iteration = 0)
    {
        Debug.Log("show current = " + currentItem + " iteration = " + iteration);
        // Caps the skip chain at one pass over the queue plus one, so a queue in which every entry
        // is skipped ends instead of recursing forever.
        if (iteration < items.Count + 1)
        {
            Debug.Log("show current 1");
            if (items != null && items.Count > 0)
            {
                var currentOffer = items[currentItem % items.Count];
                Debug.Log("show curr: " + currentOffer);
                switch (currentOffer)
                {
                    case OfferType.FirstDays:
                        Offer offer = getTimeOffer();
                        if (offer == null)
                        {
                            // Hides the button, then skips to the next item, which may show it again.
                            offerButton.Hide();
                            currentItem++;
                            showCurrent(iteration + 1);
                            return;
                        }

                        offerButton.Show(offer);
                        break;
                    case OfferType.Weekend:
                        if ((WeekendOfferData != null) && WeekendOfferData.remainingTime > 0)
                        {
                            weekendOffer.Show(WeekendOfferData);
                        }

                        break;
                    case OfferType.NoADS:

                        // The no-ads button appears only while GetIsNoADS is false; otherwise the
                        // rotation moves on to the next entry.
                        if (!ProfileData.Instance.GetIsNoADS())
                        {
                            NoADS.gameObject.SetActive(true);
                        }
                        else
                        {
                            currentItem++;
                            showCurrent(iteration + 1);
                        }

                        break;
                    case OfferType.RandomSpecial1:
                        SpecialOffer specialOffer1 = GameData.Instance.GameDataBase.GetSpecialOffer(1);
                        // A special offer is skipped when its own product, or the product of its
                        // related offer, has already been bought. The same rule repeats for
                        // specials 2 to 4.
                        Offer originOffer = GameData.Instance.GameDataBase.GetOffer(specialOffer1.RelatedOffer);

                        if (specialOffer1.Price.IsGpProductAlreadyPurchased() ||
                            originOffer != null && originOffer.Price.IsGpProductAlreadyPurchased())
                        {
                            Debug.Log("Disable spec offer 1");
                            specialOffer1 = null;
                            offerButton.Hide();
                            currentItem++;
                            showCurrent(iteration + 1);
                            return;
                        }

                        offerButton.Show(specialOffer1);
                        break;
                    case OfferType.RandomSpecial2:
                        SpecialOffer specialOffer2 = GameData.Instance.GameDataBase.GetSpecialOffer(2);
                        Offer originOffer2 = GameData.Instance.GameDataBase.GetOffer(specialOffer2.RelatedOffer);
                        if (specialOffer2.Price.IsGpProductAlreadyPurchased() ||
                            originOffer2 != null && originOffer2.Price.IsGpProductAlreadyPurchased())
                        {
                            Debug.Log("Disable spec offer 2");
                            specialOffer2 = null;
                            offerButton.Hide();
                            currentItem++;
                            showCurrent(iteration + 1);
                            return;
                        }

                        offerButton.Show(specialOffer2);
                        break;
                    case OfferType.RandomSpecial3:
                        SpecialOffer specialOffer3 = GameData.Instance.GameDataBase.GetSpecialOffer(3);
                        Offer originOffer3 = GameData.Instance.GameDataBase.GetOffer(specialOffer3.RelatedOffer);
                        if (specialOffer3.Price.IsGpProductAlreadyPurchased() ||
                            originOffer3 != null && originOffer3.Price.IsGpProductAlreadyPurchased())
                        {
                            Debug.Log("Disable spec offer 3");
                            specialOffer3 = null;
                            offerButton.Hide();
                            currentItem++;
                            showCurrent(iteration + 1);
                            return;
                        }

                        offerButton.Show(specialOffer3);
                        break;
                    case OfferType.RandomSpecial4:
                        SpecialOffer specialOffer4 = GameData.Instance.GameDataBase.GetSpecialOffer(4);
                        Offer originOffer4 = GameData.Instance.GameDataBase.GetOffer(specialOffer4.RelatedOffer);
                        if (specialOffer4.Price.IsGpProductAlreadyPurchased() ||
                            originOffer4 != null && originOffer4.Price.IsGpProductAlreadyPurchased())
                        {
                            Debug.Log("Disable spec offer 4");
                            specialOffer4 = null;
                            offerButton.Hide();
                            currentItem++;
                            showCurrent(iteration + 1);
                            return;
                        }

                        offerButton.Show(specialOffer4);
                        break;
                    default:
                        break;
                }

                // Advancing after a shown entry makes the next showCurrent call display the
                // following kind.
                currentItem++;
            }
        }

        // With FreeGold enabled, IsFreeGold alternates on every call, so the free gold and
        // tournament buttons take turns. The tournament button also needs PlayerLevel at least
        // leagueLevelLock.
        if (FreeGold.IsEnable)
        {
            var isFreeGoldActive = IsFreeGold();
            FreeGold.gameObject.SetActive(isFreeGoldActive);

            Tournament.gameObject.SetActive(!isFreeGoldActive && ProfileData.Instance.PlayerData.PlayerLevel >= MapSelectionUI.leagueLevelLock);
        }
        else
        {
            Tournament.gameObject.SetActive(ProfileData.Instance.PlayerData.PlayerLevel >= MapSelectionUI.leagueLevelLock);
            FreeGold.gameObject.SetActive(false);
        }
    }

    private bool IsFreeGold()
    {
        // Flips a persisted PlayerPrefs flag on each call and reports whether it is now 0. The
        // first call ever writes 0 and returns true, the next returns false, then true again,
        // continuing across sessions.
        var key = "FreeGold";
        if (PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key) == 0 ? 1 : 0);
        }
        else
        {
            PlayerPrefs.SetInt(key, 0);
        }

        return PlayerPrefs.GetInt(key) == 0;
    }

    static Offer getTimeOffer()
    {
        // Picks one timed offer at random among those currently open, and as a side effect records
        // a start time for offers seen for the first time.
        Offer result = null;
        var availableOffers = new List<Offer>();
        System.DateTime installDate = ProfileData.Instance.PlayerData.GetInstallDate();
        if (!Singleton<GameManager>.Instance.IsActiveTutorial)
        {
            foreach (var offer in GameData.Instance.GameDataBase.Offers)
            {
                // Products already bought are never offered again.
                if (offer.Price.IsGpProductAlreadyPurchased()) continue;

                var offerData = ProfileData.Instance.PlayerData.GetOfferData(offer.Id);

                if (offerData == null)
                {
                    // On first sighting, once the player's level reaches the offer's PlayerLevel
                    // and the offer is active for the install date, its start is stored as install
                    // date plus SecWait. With SecWait 3600, the start is one hour after install.
                    if (ProfileData.Instance.PlayerData.PlayerLevel >= offer.PlayerLevel &&
                        offer.IsActive(installDate))
                    {
                        ProfileData.Instance.PlayerData.AddOfferData(offer.Id, installDate.AddSeconds(offer.SecWait));
                        availableOffers.Add(offer);
                    }
                }
                else
                {
                    // Known offers stay available while not taken, still active, and fewer than
                    // SecDuration seconds past the stored start; with SecDuration 86400 that is
                    // one day from the start.
                    if (!offerData.taken)
                        if (offer.IsActive(installDate))
                        {
                            if ((System.DateTime.UtcNow - new System.DateTime(offerData.dateTicks, System.DateTimeKind.Utc))
                                .TotalSeconds < offer.SecDuration)
                            {
                                availableOffers.Add(offer);
                            }
                        }
                }
            }
        }

        if (availableOffers.Count > 0)
        {
            // The int overload of Random.Range excludes its upper bound, so each index from 0 to
            // Count - 1 can be drawn.
            result = availableOffers[Random.Range(0, availableOffers.Count)];
        }

        if (result != null)
        {
            if (result.Price.IsGpProductAlreadyPurchased())
            {
                result = null;
            }
        }

        return result;
    }
}
