/*
 * Plays randomly picked race music and gives UI buttons entry points to pause, close the pause
 * panel or return to the garage through a scene singleton. Awake picks a first clip, and Start
 * picks again, plays it and starts a coroutine that keeps swapping clips.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TraceManager : MonoBehaviour {

	public static TraceManager Instance;
	public AudioClip[] clips;
	private AudioSource soundSource;

	public RaceUIPauseButton PauseButton;
	[HideInInspector]
	public PauseM Pause;

	public InTraceMode InTraceMode = InTraceMode.DONT_PAUSE;

	void Awake()
	{
		Instance = this;
		soundSource = GetComponent<AudioSource>();
		if(clips.Length> 0)
			soundSource.clip =clips[Random.Range(0, clips.Length)];
	}
	// Use this for initialization
	void Start () {

		PauseButton = FindObjectOfType(typeof(RaceUIPauseButton)) as RaceUIPauseButton;
		soundSource.clip =clips[Random.Range(0, clips.Length)];
		soundSource.Play ();
		StartCoroutine (MusicRandomizer ());
	}

	private IEnumerator MusicRandomizer()
	{
		while (true)
		{
			// Waits the current clip's length, then picks at random again, so the same clip can
			// repeat.
			yield return new WaitForSeconds(soundSource.clip.length);
			if (clips != null && clips.Length != 0)
			{
				soundSource.clip = clips[Random.Range(0, clips.Length)];
				soundSource.Play();
			}
		}
	}

	public void EnablePause()
	{
		PauseButton.clickMyButton ();
	}

	public void InPauseToMenu()
	{
		Pause.ClosePanel ();
	}

	public void GoToGarage()
	{
		Loader.Instance.LoadGarage ();
		Loader.Instance.SetMenuType();
	}
}
