/*
 * Stores the latest instance in a static field. The static ShowBank and ShowBankGold then spawn
 * the bank prefab under it and tell BankUI which tab to open, and both do nothing when no instance
 * exists.
 */
using UnityEngine;

public class InGameBank : MonoBehaviour
{
	static InGameBank Instance;

	[SerializeField] private GameObject bankPrefab;

	[SerializeField] private GameObject[] objectsToDisable;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		// Runs once on Start, and nothing in this class turns these objects back on.
		foreach (var objectToDisable in objectsToDisable)
		{
			objectToDisable.SetActive(false);
		}
	}

	public static void ShowBank()
	{
		if (Instance != null)
		{
			GameObject open = Instantiate(Instance.bankPrefab, Instance.transform);
			open.transform.localScale = Vector3.one;
			(open.transform as RectTransform).anchoredPosition = Vector3.zero;
			// Moving the bank to first sibling makes later siblings draw over it.
			open.transform.SetAsFirstSibling();

			BankUI.ShowPrems();
		}
	}

	public static void ShowBankGold()
	{
		if (Instance != null)
		{
			GameObject open = Instantiate(Instance.bankPrefab, Instance.transform);
			open.transform.localScale = Vector3.one;
			(open.transform as RectTransform).anchoredPosition = Vector3.zero;
			open.transform.SetAsFirstSibling();
			BankUI.ShowGold();
		}
	}
}
