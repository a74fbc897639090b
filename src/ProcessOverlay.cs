/*
 * Overlay with a static show and hide pair that displays at 0.75 alpha. Awake registers the
 * instance and hides it at once. The static calls do nothing until an instance has woken.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class ProcessOverlay : MonoBehaviour
{
	private static ProcessOverlay instance;

	private CanvasGroup cnv;

	private void Awake()
	{
		instance = this;
		cnv = GetComponent<CanvasGroup>();
		hide();
	}

	public static void Show()
	{
		if(instance != null)
		{
			instance.show();
		}
	}

	public static void Hide()
	{
		if (instance != null)
		{
			instance.hide();
		}
	}

	private void show()
	{
		gameObject.SetActive(true);
		cnv.alpha = 0.75f;
	}

	private void hide()
	{
		gameObject.SetActive(false);
	}
}
