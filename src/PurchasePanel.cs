/*
 * Confirmation popup: Show adds a callback to the static onPurchased event and opens the popup.
 * The yes button runs every subscribed callback, then hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchasePanel : PopUp
{
	public static PurchasePanel Instance;

	public static event System.Action onPurchased;

	[SerializeField] private Button closeButton;

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		if (UIPanelController.Instance != null)
		{
			UIPanelController.Instance.CustomBack = closeButton;
		}
	}

	private void OnDisable()
	{
		if (UIPanelController.Instance != null)
		{
			UIPanelController.Instance.CustomBack = null;
		}
		// Because the event is cleared on disable, callbacks last for one opening only. Callbacks
		// added by several Show calls while the popup is open all run together.
		onPurchased = null;
	}

	public static void Show(System.Action callback)
	{
		if (Instance != null)
		{
			onPurchased += callback;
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

	public void onClick_yes()
	{
		if (onPurchased != null)
		{
			onPurchased();
		}
		hide();
	}
}
