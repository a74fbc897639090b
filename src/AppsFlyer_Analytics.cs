/*
 * Reports purchases and custom events to AppsFlyer, and validates Google Play receipts through a
 * queue that is saved as JSON in PlayerPrefs so it survives restarts. ValidatePurchase appends a
 * purchase and raises the request flag. Update sends the head of the queue once nothing is in
 * flight and the retry delay has run out. OnValidate receives the result: on success it dequeues
 * the purchase, completes it and reports revenue; on failure it sets a two-second retry delay.
 * Start initializes the SDK and, once game data is ready, resumes any purchases still queued from
 * an earlier session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Holds what receipt validation needs (Google Play JSON, signature, price, currency) plus the
/// product id and extra value passed to CompletePurchase after success.
/// </summary>
public struct PurchaseForValidation
{
	public string productId;
	public int additionalData;

	public string gpJson;
	public string gpSignature;
	
	public string price;
	public string currency;

	public string transactionId;

	public PurchaseForValidation (string productId, int additionalData, string gpJson, string gpSignature, string price, string currency, string transactionId)
	{
		this.productId = productId;
		this.additionalData = additionalData; 
		this.gpJson = gpJson;
		this.gpSignature = gpSignature;
		this.price = price;
		this.currency = currency;
		this.transactionId = transactionId;
	}
}

public class PurchasesForValidation
{
	public List<PurchaseForValidation> purchases;
}

public class AppsFlyer_Analytics : MonoBehaviour {
	private const string googlePlayInAppPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	private static AppsFlyer_Analytics instance;

	static bool validationIsRequested = false;
	static bool waitingForValidation = false;
	static float validationTimeout = 0.0f;
	/// <summary>
	/// Every get parses PlayerPrefs again and returns a new object; a missing key or a null list
	/// gives an empty list. A change survives only if the modified object is assigned back through
	/// the setter.
	/// </summary>
	static PurchasesForValidation purchasesValidationQueue {
		get {
			var @return = JsonConvert.DeserializeObject<PurchasesForValidation> (PlayerPrefs.GetString ("purchasesValidationQueue", "{\"purchases\": []}"));
			if (@return.purchases == null) {
				@return.purchases = new List<PurchaseForValidation> ();
			}

			return @return;
		}
		set {
			PlayerPrefs.SetString ("purchasesValidationQueue", JsonConvert.SerializeObject (value));
		}
	}

	void Awake() {
		instance = this;
	}

	IEnumerator Start() {
		AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setAppID("YOUR_APP_ID");
		AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
		AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure");

		// Polls once per frame until profile data with CarsFixed exists and InitializationManager
		// reports READY, so queued purchases resume only after that point.
		while (ProfileData.Instance == null || ProfileData.Instance.PlayerData == null || ProfileData.Instance.PlayerData.CarsFixed == null || InitializationManager.currentState != InitializationManager.InitializationState.READY) {
			yield return null;
		}

		validationIsRequested = purchasesValidationQueue.purchases.Count > 0;
		waitingForValidation = false;
	}

	public static void SendInAppData(string currency, string revenue)
	{
		Dictionary<string, string> eventValues = new Dictionary<string, string> ();
		eventValues.Add("af_currency", currency);
		eventValues.Add("af_revenue", revenue);
		eventValues.Add("af_quantity", "1");
		AppsFlyer.trackRichEvent ("af_purchase", eventValues);
	}

	public static void SendEventData(string eventName, string eventParam)
	{
		AppsFlyer.trackEvent(eventName, eventParam);
	}

	/// <summary>
	/// Values are sent as strings via ToString, and null values are dropped; a null dictionary
	/// still sends the event with no values.
	/// </summary>
	public static void SendEventData(string eventName, Dictionary<string, object> Event)
	{
		Dictionary<string, string> eventValues = new Dictionary<string, string> ();
		if (Event != null) {
			foreach (var item in Event.Keys) {
				if (Event [item] != null) {
					eventValues.Add (item, Event [item].ToString ());
				}
			}
		}
		AppsFlyer.trackRichEvent(eventName, eventValues);
	}

	public static void ValidatePurchase(string productId, int additionalData, string gpJson, string gpSignature, string price, string currency, string transactionId) {
		var purchases = purchasesValidationQueue;
		purchases.purchases.Add (new PurchaseForValidation (productId, additionalData, gpJson, gpSignature, price, currency, transactionId));
		// The queue is saved before the flag is raised, so the purchase persists even if the app
		// closes before validation.
		purchasesValidationQueue = purchases;

		validationIsRequested = true;
	}

	void Update() {
		if (validationIsRequested) {
			// Unscaled time lets the retry delay keep running when Time.timeScale is zero.
			validationTimeout -= Time.unscaledDeltaTime;

			// waitingForValidation keeps a single receipt in flight. The head stays in the queue
			// until a success, so a failure retries the same purchase.
			if (!waitingForValidation && validationTimeout <= 0.0f && purchasesValidationQueue.purchases.Count > 0) {
				waitingForValidation = true;

				var purchase = purchasesValidationQueue.purchases [0];
				AppsFlyer.validateReceipt (googlePlayInAppPublicKey, purchase.gpJson, purchase.gpSignature, purchase.price, purchase.currency, null);
			}
		}
	}

	/// <summary>
	/// Result of the receipt request that Update sent for the current head of the queue.
	/// </summary>
	public static void OnValidate(bool success) {
		waitingForValidation = false;

		if (success) {
			var purchases = purchasesValidationQueue;
			var purchase = purchases.purchases [0];
			// The head is removed from the local copy here, and that copy is saved a few lines
			// later.
			purchases.purchases.RemoveAt (0);
			In_app_purchasing.CompletePurchase (purchase.productId, purchase.additionalData);
			SendInAppData (purchase.currency, purchase.price);

			validationIsRequested = purchases.purchases.Count > 0;

			purchasesValidationQueue = purchases;
		} else {
			// The failed purchase stays at the head; at 60 fps, 2.0 minus about 0.0167 per frame
			// reaches zero after about 120 frames, and Update sends it again.
			validationTimeout = 2.0f;
		}
	}
}
