/*
 * Premium-offer popup kept in a static instance. Show loads the prefab from Resources when none
 * exists, stores the bank item, copies its price and shows the panel. While the panel is enabled,
 * its close button serves as UIPanelController's custom back button. When initedOnStart is set,
 * hide keeps the panel and Awake hides it at once. Otherwise hide destroys it and clears the
 * instance, so the next Show loads a new copy.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PremPanel : MonoBehaviour
{
	static PremPanel Instance;

	[SerializeField] private Button closeButton;
	[SerializeField] private Image premImage;
	[SerializeField] private Text premDays;
	[SerializeField] private Text priceField;
	[SerializeField] private GameObject goldIcon;

	[SerializeField] private bool initedOnStart = false;

	private PremiumBankItem item;
	private Sprite premSprite;

	private void Awake()
	{
		Instance = this;
		// Cached before any hide so that show can restore the sprite hide clears.
		premSprite = premImage.sprite;
		if(initedOnStart)
		{
			hide();
		}
	}

	private void OnEnable()
	{
		UIPanelController.Instance.CustomBack = closeButton;
	}

	private void OnDisable()
	{
		UIPanelController.Instance.CustomBack = null;
	}

	public void hide()
	{
		// Drops the sprite reference before hiding; show puts it back.
		premImage.sprite = null;
		gameObject.SetActive(false);
		if(!initedOnStart)
		{
			Destroy(gameObject);
			Instance = null;
		}
	}

	public void show()
	{
		premImage.sprite = premSprite;
		gameObject.SetActive(true);
	}

	public static void Show(PremiumBankItem item)
	{
		if(Instance == null)
		{
			PremPanel prefab = Resources.Load<PremPanel>("UI/Canvas-prem popup");
			Instance = Instantiate(prefab);
		}
		if(Instance != null)
		{
			Instance.item = item;
			Instance.update();
			Instance.show();
		}
	}

	public static void Hide()
	{
		if(Instance != null)
		{
			Instance.hide();
		}
	}

	public static void HideForItem(PremiumBankItem item)
	{
		// Compares by reference, so only the popup showing this exact item is hidden.
		if(Instance != null && Instance.item == item)
		{
			Instance.hide();
		}
	}

	public void update()
	{
		priceField.text = item.priceField.text;
		GooglePlayProduct product = GameData.Instance.GameDataBase.GetGooglePlayProduct(item.productId);
		if (product != null)
		{
			// A store product id hides the gold icon and an in-game price shows it. With neither,
			// the icon keeps its last state.
			if (!string.IsNullOrEmpty(product.GetStoreProductID()))
			{
				goldIcon.SetActive(false);
			}
			else if (product.IngamePrice != null)
			{
				goldIcon.SetActive(true);
			}
		}
	}

	public void onClick_purchase()
	{
		item.onClick_purchase();
	}
}
