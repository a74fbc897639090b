/*
 * Persistent singleton that plays clicks, engine start, car signal, crash and scene music from
 * AudioSources it adds to itself. It also scales every music- or sound-tagged source by volumes
 * stored in PlayerPrefs. Each registered source keeps its base volume, so changing a slider
 * multiplies that base instead of compounding earlier scaling. On each scene load the registries
 * are rebuilt from tagged objects and volumes are reapplied. UI sounds are then muted for half a
 * second, and a music watcher starts if none is running; scene unload stops the watcher and the
 * music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Only START_ENGINE changes what ClickSound plays; NONE and any other value play a random click.
/// </summary>
public enum SoundType
{
	NONE,
	START_ENGINE,
	CLICK
}

/// <summary>
/// Создает звуки и музыку, а также управляет громкостью этих звуков и музыки
/// CarAudioController занимается звуком двигателей на автомобилях
/// </summary>
public class AudioController : Singleton<AudioController>
{
	public readonly static string MusicAudioSourceTag = "MusicAudioSource";
	public readonly static string SoundAudioSourceTag = "SoundAudioSource";
	private readonly static string MusicVolumeKey = "MusicVolume";
	private readonly static string SoundsVolumeKey = "SoundsVolume";

	/// <summary>
	/// Maps each managed source to its base volume, captured when it was registered.
	/// </summary>
	public static Dictionary<AudioSource, float> allMusicAudioSources;
	public static Dictionary<AudioSource, float> allSoundAudioSources;

	public AudioClip[] music;
	public AudioMixer Vroom;

	static AudioController instance;
	static AudioClip[] clickSounds;
	static AudioClip carSignalSound;
	static AudioClip startEngineSound;
	static AudioClip crashSound;
	static AudioSource musicSource;
	static AudioSource clickSource;
	static AudioSource carCrashSource;
	static AudioSource carSignalSource;

	Coroutine waitCoroutine = null;
	bool uiSoundsActive = false; // чтобы клики при перезагрузке сцены не осталвись навсегда

	Coroutine MusicInspectorRoutine = null;

	public static float MusicVolume
	{
		/// <summary>
		/// Gets the music volume from PlayerPrefs.
		/// </summary>
		/// <value>0.0 - 1.0</value>
		get { return PlayerPrefs.GetFloat (MusicVolumeKey, 1f); }

		/// <summary>
		/// Sets the music volume to PlayerPrefs.
		/// </summary>
		/// <param name="value">An arbitrary number from 0.0 to 1.0</param>
		set {
			PlayerPrefs.SetFloat (MusicVolumeKey, value);
			UpdateVolume (allMusicAudioSources, value);
			// musicSource is not in either dictionary, so it takes the slider value directly, as
			// if its base were 1.
			UpdateVolume (musicSource, value);	

			// The listener is silenced only when both sliders are zero; if either is above zero it
			// stays at 1.
			AudioListener.volume = SoundVolume == 0f && MusicVolume == 0f ? 0f : 1f;
		}
	}

	public static float SoundVolume
	{
		get { return PlayerPrefs.GetFloat (SoundsVolumeKey, 1f); }
		set {
			PlayerPrefs.SetFloat (SoundsVolumeKey, value);
			UpdateVolume (allSoundAudioSources, value);
			AudioListener.volume = SoundVolume == 0f && MusicVolume == 0f ? 0f : 1f;
		}
	}

	public static IEnumerator VolumeFader (string type, Dictionary<AudioSource, float> audioSources, float normalizedVolume)
	{
		yield return null;
	}

	/// <summary>
	/// Needs the dictionaries created by a scene load. The tag lets the next initialize find the
	/// source again. A duplicate is ignored so its base volume is captured once; for example, base
	/// 0.8 at music volume 0.5 plays at 0.4, and later setting volume 1 restores 0.8.
	/// </summary>
	public static void AddMusicSource(AudioSource source)
	{
		if (allMusicAudioSources.ContainsKey (source))
			return;

		source.gameObject.tag = MusicAudioSourceTag;
		allMusicAudioSources.Add (source, source.volume);
		source.volume *= MusicVolume;
	}

	public static void AddSoundSource(AudioSource source)
	{
		if (allSoundAudioSources.ContainsKey (source))
			return;

		source.gameObject.tag = SoundAudioSourceTag;
		allSoundAudioSources.Add (source, source.volume);
		source.volume *= SoundVolume;
	}

	/// <summary>
	/// Проигрывает рандомный клик
	/// </summary>
	public static void ClickSound(SoundType type)
	{
		// uiSoundsActive is false for 0.5 s after every scene load, so no clicks play during that
		// time.
		if (Instance != null && Instance.uiSoundsActive) {
			if (clickSounds != null && clickSounds.Length > 0) {
				clickSource.loop = false;
				clickSource.pitch = 1.0f;
				clickSource.volume = SoundVolume;
				AudioClip clip = null;
				switch (type)
				{
					case SoundType.START_ENGINE:
						// Engine start goes through the first "Master" group of the Vroom mixer.
						// Other clicks set the group to null, so they bypass the mixer.
						clickSource.outputAudioMixerGroup = Instance.Vroom.FindMatchingGroups("Master")[0];
						clip = startEngineSound;
						break;
					case SoundType.NONE:
					default:
						clickSource.outputAudioMixerGroup = null;
						clip = clickSounds[UnityEngine.Random.Range(0, clickSounds.Length)];
						break;
				}
				clickSource.clip = clip;
				clickSource.Play();
			}
		}
	}

	public static void CarSignalSoundStart()
	{
		if (Instance != null)
		{
			if (carSignalSound != null)
			{
				carSignalSource.loop = true;
				carSignalSource.pitch = 1.0f;
				// Uses SoundVolume directly rather than a registered base volume.
				carSignalSource.volume = SoundVolume;
				carSignalSource.Play();
			}
		}
	}

	public static void CarSignalSoundStop()
	{
		if (Instance != null)
		{
			if (carSignalSound != null)
				carSignalSource.Stop();
		}
	}

	/// <summary>
	/// Car crash sound.
	/// </summary>
	public static void CarCrashSound()
	{
		if (Instance != null)
		{
			if (crashSound != null)
			{
				carCrashSource.loop = false;
				carCrashSource.pitch = 1.0f;
				carCrashSource.volume = SoundVolume;
				carCrashSource.Play();
			}
		}
	}
		
	public static void PopupShowSound()
	{
		if (Instance != null && Instance.uiSoundsActive)
			Instance.StartCoroutine(showSound());
	}

	public static void PopupHideSound()
	{
		if (Instance != null && Instance.uiSoundsActive)
			Instance.StartCoroutine(hideSound());
	}

	IEnumerator enableUISounds()
	{
		yield return new WaitForSeconds (0.5f);

		uiSoundsActive = true;
	}

	/// <summary>
	/// Clearing the registries means base volumes are read again from whatever volume each tagged
	/// source has at this moment.
	/// </summary>
	void initialize()
	{
		if (allMusicAudioSources == null)
		{
			allMusicAudioSources = new Dictionary<AudioSource, float>(20);
		}
		else
		{
			allMusicAudioSources.Clear();
		}

		if (allSoundAudioSources == null)
		{
			allSoundAudioSources = new Dictionary<AudioSource, float>(20);
		}
		else
		{
			allSoundAudioSources.Clear();
		}

		GameObject[] MusicAudioObjects = GameObject.FindGameObjectsWithTag(MusicAudioSourceTag);
		foreach (GameObject obj in MusicAudioObjects)
		{
			addAudioSource(obj, allMusicAudioSources);
		}

		GameObject[] SoundAudioObjects = GameObject.FindGameObjectsWithTag(SoundAudioSourceTag);
		foreach (GameObject obj in SoundAudioObjects)
		{
			addAudioSource(obj, allSoundAudioSources);
		}
	}

	/// <summary>
	/// Tries to add an objects AudioSource to a list to be managed by this controller.
	/// </summary>
	/// <param name="obj">Object to check.</param>
	/// <param name="to">List to add to.</param>
	void addAudioSource(GameObject obj, Dictionary<AudioSource, float> to)
	{
		AudioSource audioObjAudioSource = obj.GetComponent<AudioSource>();

		// GetComponent returns only the first AudioSource on the object, so any others on it are
		// not managed.
		if (audioObjAudioSource != null && !to.ContainsKey(audioObjAudioSource))
		{
			to.Add(audioObjAudioSource, audioObjAudioSource.volume);
		}
	}

	/// <summary>
	/// Updates the volume for all audiosources in the dictionary.
	/// </summary>
	/// <param name="audioSources">Audiosource dictionary.</param>
	/// <param name="normalizedVolume">Normalized volume 0.0f - 1.0f.</param>
	static void UpdateVolume(Dictionary<AudioSource, float> audioSources, float normalizedVolume)
	{
		//обновляем Volume для всех аудиоисточников, которым также нужно его регулировать

		foreach (KeyValuePair<AudioSource, float> audioSource in audioSources)
		{
			// Destroyed sources compare equal to null in Unity and are skipped rather than
			// removed.
			if (audioSource.Key != null)
			{
				// For example, base 0.6 with slider 0.5 gives 0.3.
				float volume = audioSource.Value * normalizedVolume;
				audioSource.Key.volume = volume;
			}
		}
	}

	static void UpdateVolume(AudioSource audioSource, float normalizedVolume)
	{
		//обновляем Volume для музыки
		audioSource.volume = normalizedVolume;
	}

	static IEnumerator showSound()
	{
		yield return new WaitForSeconds(0.25f);
	}

	static IEnumerator hideSound()
	{
		yield return new WaitForSeconds(0.25f);
	}
		
	/// <summary>
	/// Only these two scenes get a watcher. It checks once a second and starts a new track whenever
	/// the music has stopped. In other scenes the coroutine ends at once, but its handle stays set
	/// until unload.
	/// </summary>
	IEnumerator MusicNonStopInspector(Scene scene)
	{
		if (scene.name == "showroom_test" || scene.name == "TrafficTest")
		{
			while (true)
			{
				yield return new WaitForSeconds(1f);
				if (!musicSource.isPlaying)
				{
					AddNewMusic(scene);
				}
			}
		}
	}

	private void AddNewMusic(Scene scene)
	{
		switch (scene.name)
		{
			case "showroom_test":
				musicSource.clip = music[0];
				break;
			case "TrafficTest":
				// Random.Range with ints excludes the maximum, so with four clips it picks index
				// 1, 2 or 3, leaving index 0 for the showroom.
				musicSource.clip = music[UnityEngine.Random.Range(1, music.Length)];
				break;
		}
		musicSource.Play();
	}

	protected override void Awake ()
	{
		// A later copy destroys its whole GameObject, so the first instance keeps the static
		// sources.
		if (instance != null) {
			Destroy(gameObject);
			return;
		}

		//при первом запуске приложения загружает все звуки нажатия кнопок в массив
		clickSounds = Resources.LoadAll<AudioClip>("Sounds/UI/Clicks");
		carSignalSound = Resources.Load<AudioClip>("Sounds/car_signal");
		startEngineSound = Resources.Load<AudioClip>("Sounds/carEngineStart");
		crashSound = Resources.Load<AudioClip>("Sounds/carCrash");
		clickSource = gameObject.AddComponent<AudioSource>();
		carCrashSource = gameObject.AddComponent<AudioSource>();
		carSignalSource = gameObject.AddComponent<AudioSource>();
		musicSource = gameObject.AddComponent<AudioSource>();
		carSignalSource.clip = carSignalSound;
		carSignalSource.Stop();
		carCrashSource.clip = crashSound;
		carCrashSource.Stop();

		instance = this;
				
		// The object survives scene changes, which is why it listens for load and unload to rescan
		// sources.
		DontDestroyOnLoad(this);

		//волшебная функция, позволяющая находить другие аудиоисточники при загрузке новой сцены
		SceneManager.sceneUnloaded += onSceneUnloaded;
		SceneManager.sceneLoaded += onSceneLoaded;
	}

	private void onSceneUnloaded(Scene scene)
	{
		if (MusicInspectorRoutine != null)
		{
			StopCoroutine(MusicInspectorRoutine);
		}
		// Music stops on every unload; the next watcher restarts it after up to a second.
		musicSource.Stop();
		MusicInspectorRoutine = null;
	}

	private void onSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		initialize ();
		UpdateVolume (allSoundAudioSources, SoundVolume);
		UpdateVolume (allMusicAudioSources, MusicVolume);
		// Volumes are reapplied right after the rescan, so sources in the new scene match the
		// saved sliders.
		UpdateVolume (musicSource, MusicVolume);
		AudioListener.volume = SoundVolume == 0f && MusicVolume == 0f ? 0f : 1f;

		if (waitCoroutine != null)
		{
			// Stopping the previous delay ensures that quick successive loads cannot re-enable UI
			// sounds early.
			StopCoroutine(waitCoroutine);
		}
		uiSoundsActive = false;
		waitCoroutine = StartCoroutine (enableUISounds ());

		// The unload handler clears this handle, so each load normally starts a fresh watcher for
		// the new scene.
		if (MusicInspectorRoutine == null)
		{
			MusicInspectorRoutine = StartCoroutine(MusicNonStopInspector(scene));
		}
	}
}
