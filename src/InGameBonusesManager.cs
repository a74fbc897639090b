/*
 * Awards score for overtakes and truck crashes and shows a floating "+N" label from a fixed pool
 * of UI items. An overtake within 3 s of the previous one grows the combo, which multiplies a base
 * of round(100·carK) up to ten times. Update counts down the combo window, reports it to InGameUI,
 * and fades and raises each label for 1 s before returning it to the pool. When every item is
 * busy, the score is still added but no label appears.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class InGameBonusesManager : MonoBehaviour
{
	private class BonusObject
	{
		public float timeLeft;
		public float timeStart;
		public RectTransform t;
		public CanvasGroup g;

		public BonusObject(float timeLeft, RectTransform t, Vector2 screenPosition, int bonus)
		{
			this.timeStart = this.timeLeft = timeLeft;
			this.t = t;
			this.g = t.GetComponent<CanvasGroup>();
			this.g.alpha = 1f;
			this.g.interactable = false;

			// The label size follows screen width; for example, 1920 px gives 128 by 64.
			t.sizeDelta = new Vector2(Screen.width/15f, Screen.width/30f);

			// The screen position is scaled by the ratio of the parent rect's width to the screen
			// width, and z is dropped by the conversion to Vector2.
			float s = ((RectTransform)t.parent).rect.width / Screen.width;
			t.anchoredPosition = screenPosition*s;

			t.GetComponentInChildren<Text>().text = string.Format("+{0}", bonus);
		}
	}

	public static int TotalOvertakes
	{
		get
		{
			return Instance.overtakesNumber;
		}
	}


	private static InGameBonusesManager Instance;
	
	[SerializeField] RectTransform[] itemsPool;
	bool[] itemsBusy;
	
	int overtakesNumber;
	float timeLeftForOvertakeCombo;
	float timeForCombo = 3f;
	
	int comboCounter;
	
	List<BonusObject> bonusObjects;
	
	void Awake()
	{
		Instance = this;
		
		itemsBusy = new bool[itemsPool.Length];
		
		bonusObjects = new List<BonusObject>();
		
		comboCounter = 0;
	}
	
	public static void AddOvertakeBonus(Vector3 screenPosition, float carK)
	{
		if (Instance != null)
		{
			Instance.overtakesNumber++;

			InGameUI.UpdateOvertakes(TotalOvertakes);

			// A combo that has expired was reset to 0 by Update, so the next overtake starts again
			// at 1.
			if (Instance.timeLeftForOvertakeCombo > 0 || Instance.comboCounter == 0)
			{
				Instance.comboCounter++;
			}
			Instance.timeLeftForOvertakeCombo = Instance.timeForCombo;
			
			// For example, carK 1.2 gives a base of 120. The third overtake in a combo scores 360,
			// and the twelfth scores 1200 because of the clamp at 10.
			int bonus = Mathf.CeilToInt(Mathf.Clamp(Instance.comboCounter,0,10) * Mathf.Round(100 * carK));

			ScoreManager.AddScore((bonus));
				
			RectTransform item = Instance.getFreeItem();
			if (item != null)
			{
				Instance.bonusObjects.Add(new BonusObject(1f, item, screenPosition, bonus));
			}
		}
	}
	public static void AddTruckCrashBonus(Vector3 screenPosition, float carK)
	{
		if (Instance != null)
		{
			// A truck crash pays only the base amount and does not touch the overtake count or the
			// combo.
			int bonus = Mathf.CeilToInt( Mathf.Round(100 * carK));

			ScoreManager.AddScore((bonus));
				
			RectTransform item = Instance.getFreeItem();
			if (item != null)
			{
				Instance.bonusObjects.Add(new BonusObject(1f, item, screenPosition, bonus));
			}
		}
	}
	
	RectTransform getFreeItem()
	{
		for (int i = 0; i < itemsBusy.Length; i++)
		{
			if (!itemsBusy[i])
			{
				itemsBusy[i] = true;
				return itemsPool[i];
			}
		}
		return null;
	}

	private int _prevComboNumber;
	void Update()
	{
		if (timeLeftForOvertakeCombo > 0)
		{
			timeLeftForOvertakeCombo -= Time.deltaTime;
			if (timeLeftForOvertakeCombo <= 0)
				comboCounter = 0;
			// UpdateCombo is called only when the counter changes, including its reset to 0 when
			// the window runs out, while UpdateComboTime is called every frame the window is open.
			if (_prevComboNumber != comboCounter)
				InGameUI.UpdateCombo(timeLeftForOvertakeCombo / timeForCombo,comboCounter);
			_prevComboNumber = comboCounter;
			InGameUI.UpdateComboTime(timeLeftForOvertakeCombo / timeForCombo);
		}

		// The list is walked backward because returnItemToPool removes entries from it.
		for (int i = bonusObjects.Count - 1; i >= 0; i--)
		{
			BonusObject o = bonusObjects[i];
			o.timeLeft -= Time.deltaTime;
			if (o.timeLeft <= 0)
			{
				returnItemToPool(o);
				continue;
			}
			
			// The interpolated alpha is 2 at the start, 1 at half the lifetime and 0 at the end.
			// The label also rises a tenth of the screen height per second.
			o.g.alpha = Mathf.Lerp(2f, 0f, 1f - (o.timeLeft / o.timeStart));
			o.t.anchoredPosition += new Vector2(0f, Time.deltaTime * Screen.height /10);
		}
	}
	
	/// <summary>
	/// The pool slot is found by matching the RectTransform reference.
	/// </summary>
	void returnItemToPool(BonusObject item)
	{
		bonusObjects.Remove(item);
		
		item.g.alpha = 0f;
			
		for (int i = 0; i < itemsPool.Length; i++)
		{
			if (itemsPool[i] == item.t)
			{
				itemsBusy[i] = false;
			}
		}
		
	}
}
