/*
 * Plays car engine and brake sounds. In Awake it loads the clips from Resources and creates
 * looping audio sources under an "All Audio Sources" child. Each frame, ApplyEngineSound moves
 * currentSoundValue between 0.5 and 1 based on go and brake input; each time it passes 1 it drops
 * back to 0.5 and counterValue rises, up to five steps. In the "showroom_test" scene, only the
 * start clip plays a frame later and IsUpdateSound stays false, so Update never drives the engine
 * loops there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CarSound : MonoBehaviour
{

    public AudioClip engineStartClip;
    public AudioClip engineClipOn;
    public AudioClip engineClipOff;
    public AudioClip engineClipIdle; 
    public AudioClip brakeClip; 

    public bool engineRunning;

    AudioSource engineStartSound;
    internal AudioSource engineSoundOn;
    AudioSource engineSoundOff;
    AudioSource engineSoundIdle;
    AudioSource brakeSound;
    CarController carController;
    bool IsUpdateSound = false;
    float maxSoundValue;
    int counterValue = 1;
    float currentSoundValue = 0.5f;

    /// <summary>
    /// When both distances are 0 the source is 2D; otherwise it is fully 3D. With
    /// destroyAfterFinished, the object is destroyed after the clip's length, or at once if there
    /// is no clip. Only sources created with volume above 0 are registered with AudioController.
    /// </summary>
    public static AudioSource NewAudioSource(GameObject go, string audioName, float minDistance, float maxDistance, float volume, AudioClip audioClip, bool loop, bool playNow, bool destroyAfterFinished)
    {

        //create a new audio source
        GameObject audioSourceObj = new GameObject(audioName);
        audioSourceObj.AddComponent<AudioSource>();
        AudioSource source = audioSourceObj.GetComponent<AudioSource>();
        source.transform.position = go.transform.position;
        source.transform.rotation = go.transform.rotation;
        source.transform.parent = go.transform;
        source.minDistance = minDistance;
        source.maxDistance = maxDistance;
        source.volume = volume;
        source.clip = audioClip;
        source.loop = loop;
        source.dopplerLevel = 0.5f;

        //3D or 2D
        if (minDistance == 0 && maxDistance == 0)
            source.spatialBlend = 0;
        else
            source.spatialBlend = 1;

        //play the sound        
        if (playNow)
        {
            source.playOnAwake = true;
            source.Play();
        }
        else
        {
            source.playOnAwake = false;
        }

        //destroy the sound object when the sound is finished
        if (destroyAfterFinished)
        {
            if (audioClip)
            {
                Destroy(audioSourceObj, audioClip.length);
            }
            else
            {
                Destroy(audioSourceObj);
            }
        }

        //To keep the scene hierarchy tidy
        if (go.transform.Find("All Audio Sources"))
        {
            // Reuses an existing container child if there is one, and creates it on first use
            // otherwise.
            audioSourceObj.transform.SetParent(go.transform.Find("All Audio Sources"));
        }
        else
        {
            GameObject audioSources = new GameObject("All Audio Sources");
            audioSources.transform.SetParent(go.transform, false);
            audioSourceObj.transform.SetParent(audioSources.transform, false);
        }
        if (volume > 0)
            AudioController.AddSoundSource(source);
        // Return as an AudioSource so I can pass it around better.
        return source;


    }

    /// <summary>
    /// At full speed, LimitCount equals counterValue, so the first branch fails while accelerating
    /// and the final branch raises the value toward a cap of 1. Below 0.7 the value rises by 0.0025
    /// times counterValue per call, and above it by 0.001 divided by counterValue. With
    /// counterValue at 2, that is +0.005 and then +0.0005.
    /// </summary>
    public void ApplyEngineSound(bool IsGo, bool IsBreak)
    {
        // Both speeds are truncated to whole numbers before comparing, so any speed within the
        // same integer as maxSpeed counts as maximum.
        bool MaxSpeed = (int)carController.maxSpeed == (int)carController.speedMS;
        int LimitCount = 5;
        if (MaxSpeed)
            LimitCount = counterValue;
        if (!engineRunning)
        {
            // With a fixed step of 0.02, the factor is 1, so each pitch drops to 0 in a single
            // call and the sources stop on the same call.
            engineSoundOn.pitch = Mathf.Lerp(engineSoundOn.pitch, 0f, Time.fixedDeltaTime * 50);
            engineSoundOff.pitch = Mathf.Lerp(engineSoundOff.pitch, 0f, Time.fixedDeltaTime * 50);
            engineSoundIdle.pitch = Mathf.Lerp(engineSoundIdle.pitch, 0f, Time.fixedDeltaTime * 50);

            if (engineSoundOn.pitch <= 0.1f && engineSoundOff.pitch <= 0.1f && engineSoundIdle.pitch <= 0.1f)
            {
                engineSoundOn.Stop();
                engineSoundOff.Stop();
                engineSoundIdle.Stop();
                return;
            }
        }
        else
        {
            if (!engineSoundOn.isPlaying) engineSoundOn.Play();
            if (!engineSoundOff.isPlaying) engineSoundOff.Play();
            if (!engineSoundIdle.isPlaying) engineSoundIdle.Play();
        }

        //pitch
        if (engineSoundOn)
        {
            if (IsGo && !IsBreak && counterValue < LimitCount)
            {
                if (currentSoundValue >= 1f)
                {
                    currentSoundValue = 0.5f;
                    counterValue++;
                }

                currentSoundValue += currentSoundValue > 0.7f ? 0.001f / counterValue : 0.0025f * counterValue;
            }
            else if (!IsGo && !IsBreak)
            {
                // Releasing the throttle lowers the value by 0.005 per call. Once it reaches 0.5,
                // the step count returns to 1.
                if (currentSoundValue <= 0.5f)
                {
                    currentSoundValue = currentSoundValue;
                    counterValue = 1;
                }
                else
                {
                    currentSoundValue -= 0.005f;
                }
            }
            else if (IsBreak)
            {
                // Braking lowers the value three times faster than coasting.
                if (currentSoundValue <= 0.5f)
                {
                    currentSoundValue = currentSoundValue;
                    counterValue = 1;
                }
                else
                {
                    currentSoundValue -= 0.015f;
                }
            }
            else
            {
                currentSoundValue += currentSoundValue > 0.8f ? 0.0015f / counterValue : 0.0025f * counterValue;
                if (currentSoundValue >= 1f) currentSoundValue = 1f;
            }
            // At full speed the step count is forced to 5.
            if (MaxSpeed)
                counterValue = 5;

            // Interpolates by the frame time: at 60 fps with a value of 0.5, the pitch is about
            // 0.6 + 1.9 × 0.0167 ≈ 0.63.
            var Pitch = Mathf.Lerp(currentSoundValue * 1.2f, currentSoundValue * 5f, Time.deltaTime);
            engineSoundOn.pitch = Pitch;
            // The volume eases toward value × pitch × global volume instead of jumping there.
            engineSoundOn.volume = Mathf.Lerp(engineSoundOn.volume, currentSoundValue * engineSoundOn.pitch * AudioController.SoundVolume, Time.deltaTime);
        }

        if (engineSoundOff)
            engineSoundOff.volume = 0.5f * AudioController.SoundVolume;

        if (engineSoundIdle)
            engineSoundIdle.volume = 0.3f * AudioController.SoundVolume;
    }

    /// <summary>
    /// Does nothing when the source is null. The resonance is taken from the integer level.
    /// </summary>
    public static void NewHighPassFilter(AudioSource source, float freq, int level)
    {
        if (source == null) return;

        AudioHighPassFilter filter = source.gameObject.AddComponent<AudioHighPassFilter>();
        filter.cutoffFrequency = freq;
        filter.highpassResonanceQ = level;
    }

    /// <summary>
    /// Waits one frame, then plays the start clip on a one-shot source that destroys itself after
    /// the clip ends.
    /// </summary>
    public IEnumerator StartEngineDelayed()
    {
        yield return null;

        engineStartSound = NewAudioSource(gameObject, "Engine Start AudioSource", 5, 10, 1, engineStartClip, false, true, true);
        if (engineStartSound.isPlaying) engineStartSound.Play();
        engineRunning = true;
    }

    /// <summary>
    /// Speed above CarController.minSpeed in km/h, divided by 5. It is read once in Awake.
    /// </summary>
    float MaxSoundValue()
    {
        return (carController.SpeedKMH - CarController.minSpeed) / 5f;
    }

    void SoundsInitialize()
    {
        engineSoundOn = NewAudioSource(gameObject, "Engine Sound On AudioSource", 5, 50, 0, engineClipOn, true, true, false);
        engineSoundOff = NewAudioSource(gameObject, "Engine Sound Off AudioSource", 5, 25, 0, engineClipOff, true, true, false);
        engineSoundIdle = NewAudioSource(gameObject, "Engine Sound Idle AudioSource", 5, 25, 0, engineClipIdle, true, true, false);
        brakeSound = NewAudioSource(gameObject, "Brake Sound AudioSource", 1, 10, 0, brakeClip, true, true, false);
    }

    /// <summary>
    /// The clips loaded here replace any clips assigned in the inspector.
    /// </summary>
    void Awake()
    {
        carController = GetComponent<CarController>();
        //Load engine sound clips from resource folder
        engineStartClip = Resources.Load<AudioClip>("Sounds/Car/EngineStart_old");
        engineClipOn = Resources.Load<AudioClip>("Sounds/Car/med_on");
        engineClipOff = Resources.Load<AudioClip>("Sounds/Car/med_off");
        engineClipIdle = Resources.Load<AudioClip>("Sounds/Car/idle"); 
        brakeClip = Resources.Load<AudioClip>("Sounds/Car/Brakes"); 
        maxSoundValue = MaxSoundValue();
        SoundsInitialize();

        if (SceneManager.GetActiveScene().name != "showroom_test")
        {
            IsUpdateSound = engineRunning = true;
        }
        else
        {
            StartCoroutine(StartEngineDelayed());
        }
    }

    private void Update()
    {
        if (IsUpdateSound)
            ApplyEngineSound(InputManager.IsGo, InputManager.IsBreak);
    }
}
