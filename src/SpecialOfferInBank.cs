/*
 * Shows a special-offer tile in the bank, only in the scene named "showroom_test". The tile hides
 * itself when the offer is missing or already bought, or when its related main offer has been
 * bought. If the main offer is active for the player's install date, the price and a countdown
 * come from it and a click opens the main offer popup. Otherwise the price comes from the special
 * offer and a click opens its own popup.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class SpecialOfferInBank : MonoBehaviour
{

	[SerializeField] private int offerId;
	[SerializeField] private Image mainImage;
	[SerializeField] private Text price;
	[SerializeField] private Text oldPrice;
	[SerializeField] private GameObject priceContainer;
	[SerializeField] private Text offerTitle;
	[SerializeField] private Text benefit;
	[SerializeField] private Text timer;

	[SerializeField] private SpecialOfferBankPopup SpecialOfferPopupPrefab;
	[SerializeField] private OfferPopUpManager offerPopupPrefab;

	private Offer offer;
	private SpecialOffer specialOffer;
	private GooglePlayProduct product;

	/// <summary>
	/// Starts high so the first LateUpdate with an active offer refreshes the timer at once, not
	/// after a full second.
	/// </summary>
	private float timeFromLastUpdate = 999f;

	private void Start()
	{
		Debug.Log("SpecialOfferInBank Start");

		if (SceneManager.GetActiveScene().name != "showroom_test")
		{
			gameObject.SetActive(false);

			return;
		}

		specialOffer = GameData.Instance.GameDataBase.GetSpecialOffer(offerId);

		if (specialOffer != null)
		{
			if (!specialOffer.Price.IsGpProductAlreadyPurchased())
			{
				Offer mainOffer = GameData.Instance.GameDataBase.GetOffer(specialOffer.RelatedOffer);

				if (mainOffer != null && mainOffer.Price.IsGpProductAlreadyPurchased())
				{
					Debug.Log("SpecialOfferInBank related offer is purchased");
					
					gameObject.SetActive(false);

					return;
				}

				DateTime installDate = ProfileData.Instance.PlayerData.GetInstallDate();

				bool Active = mainOffer != null && mainOffer.IsActive(installDate);

				Debug.Log("is active: " + Active);

				if (Active)
				{
					offer = mainOffer;
				}
				else
				{
					offer = null;
				}

				// Tile artwork is loaded from Resources by the special offer's store product ID,
				// even when the price shown belongs to the main offer.
				string path = "SpecialOffers/" + specialOffer.Price.GetStoreProductID() + "_button";

				mainImage.sprite = Resources.Load<Sprite>(path);

				Debug.Log(path);

				if (offer == null)
				{
					product = GameData.Instance.GameDataBase.GetGooglePlayProduct(specialOffer.Price.GetStoreProductID());
				}
				else
				{
					product = GameData.Instance.GameDataBase.GetGooglePlayProduct(offer.Price.GetStoreProductID());
				}

				price.text = product.Price;

				Debug.Log(product.Discount + " " + product.Bonus);

				// The pre-discount price is rebuilt from the discount percent and truncated:
				// IntPrice 200 with Discount 25 gives 200 × 1.25 = 250.
				oldPrice.text = ((int)(product.IntPrice * (1f + (float)product.Discount / 100))).ToString();

				offerTitle.text = Localizator.Get(specialOffer.Title); 

				benefit.text = Localizator.Get("discount") + string.Format(" {0} %", product.Discount);

				if (offer == null)
				{
					if (timer != null)
					{
						timer.gameObject.SetActive(false);
					}
				}
				else
				{
					if (timer != null)
					{
						timer.gameObject.SetActive(true);
					}
				}
			}
			else
			{
				Debug.Log("SpecialOfferInBank offer is already purchased");
				
				gameObject.SetActive(false);
			}
		}
		else
		{
			Debug.Log("SpecialOfferInBank offer is null");

			gameObject.SetActive(false);
		}
	}

	public void onClick()
	{
		if (offer != null)
		{
			Debug.Log(1);

			// Spawned under the nearest parent Canvas and moved to the last sibling, so it renders
			// above that Canvas's other children.
			var popup = Instantiate(offerPopupPrefab, base.gameObject.GetComponentInParent<Canvas>().transform);

			popup.transform.SetAsLastSibling();

			popup.Initialize(offer);
		}
		else if (specialOffer != null)
		{
			Debug.Log(2);

			var popup = Instantiate(SpecialOfferPopupPrefab, base.gameObject.GetComponentInParent<Canvas>().transform);

			popup.transform.SetAsLastSibling();

			popup.Initialize(specialOffer);
		}
	}

	private void LateUpdate()
	{
		if (offer != null)
		{
			timeFromLastUpdate += Time.deltaTime;

			// Throttles timer text updates to about once per second.
			if (timeFromLastUpdate >= 1f)
			{
				timeFromLastUpdate = 0f;

				updateTimeUI();
			}
		}
	}

	private void updateTimeUI()
	{
		if (offer != null && timer != null)
		{
			TakenOffer offerData = ProfileData.Instance.PlayerData.GetOfferData(offer.Id);
			// The offer's take time is stored as UTC ticks, and the hold ends SecDuration seconds
			// after it.
			DateTime takeDate = new DateTime(offerData.dateTicks, DateTimeKind.Utc);
			DateTime holdEndDate = takeDate.AddSeconds(offer.SecDuration);
			double secondsLeft = (holdEndDate - DateTime.UtcNow).TotalSeconds;

			if (secondsLeft > 0)
			{
				// Hours are not wrapped at 24: 3725 s shows "01:02:05" and 90000 s shows
				// "25:00:00".
				string time = string.Format("{0:00}:{1:00}:{2:00}", (int)(secondsLeft / 60 / 60), (int)(secondsLeft / 60 % 60), (int)(secondsLeft % 60));

				timer.text = time;
			}
			else
			{
				// After expiry the timer is hidden but offer stays set, so this check keeps
				// running once a second.
				if (timer != null)
				{
					timer.gameObject.SetActive(false);
				}
			}
		}
	}
}
