using UnityEngine;

/// <summary>
/// One playing voice of an AudioEvent. AudioEvent.PlayClip puts it on its own object, sets the
/// fields below and lets Start play it. The voice owns an AudioSource; when its clip ends or it is
/// stopped it destroys its object and tells its event through AudioSourceExDestroyed, which keeps
/// the event's voice list, and with it IsPlaying, current.
/// </summary>
public class AudioSourceEx : MonoBehaviour
{
    public AudioEvent AudioEvent;
    public string type;

    public AudioClip clip;
    public bool loop = false;
    public bool playOnAwake = false;

    public float volume = 1.0f;
    public float minVolume = 0.0f;
    public float maxVolume = 1.0f;
    public float pitch = 1.0f;
    public float rolloffFactor = 1.0f;
    public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
    public bool ignoreListenerVolume = false;

    public float initialDelay = 0.0f;

    public float fadeInTime = 0.0f;
    public float fadeOutTime = 0.0f;
    public bool volumeStartZero = false;

    public bool crossfade = false;
    public float crossfadeTime = 0.2f;

    public bool ducker = false;
    public bool duckSafe = true;

    // Volume of a voice that is not duck safe while a ducker plays.
    private const float duckedVolume = 0.3f;
    private const float duckSpeed = 2.0f;

    private AudioSource source;
    private float fade = 1.0f;
    private float fadeTarget = 1.0f;
    private float fadeSpeed = 0.0f;
    private bool stopWhenFaded = false;
    private bool fadeCalled = false;
    private float duck = 1.0f;
    private bool started = false;
    private bool paused = false;

    void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
    }

    void Start()
    {
        source.clip = clip;
        source.loop = loop;
        source.pitch = pitch;
        source.rolloffFactor = rolloffFactor;
        source.velocityUpdateMode = velocityUpdateMode;
        source.ignoreListenerVolume = ignoreListenerVolume;

        // A voice that starts at zero stays silent until FadeIn is called (which may come before
        // Start, in the frame the voice is made); otherwise a fade in time (or the crossfade of a
        // sequence) ramps it up from zero.
        if (volumeStartZero == true)
        {
            fade = 0.0f;
            if (fadeCalled == false)
            {
                fadeTarget = 0.0f;
            }
        }
        else if (fadeInTime > 0.0f)
        {
            fade = 0.0f;
            StartFade(1.0f, fadeInTime);
        }
        else if (crossfade == true && crossfadeTime > 0.0f)
        {
            fade = 0.0f;
            StartFade(1.0f, crossfadeTime);
        }
        ApplyVolume();

        if (playOnAwake == true)
        {
            if (initialDelay > 0.0f)
            {
                Invoke("PlaySource", initialDelay);
            }
            else
            {
                PlaySource();
            }
        }
    }

    void PlaySource()
    {
        source.Play();
        started = true;
    }

    void Update()
    {
        fade = Mathf.MoveTowards(fade, fadeTarget, fadeSpeed * Time.deltaTime);
        if (stopWhenFaded == true && fade == fadeTarget)
        {
            Stop();
            return;
        }

        // A sequence voice fades out over its last crossfadeTime while the next one fades in.
        if (crossfade == true && loop == false && started == true && clip != null && fadeTarget > 0.0f
            && source.time >= clip.length - crossfadeTime)
        {
            StartFade(0.0f, crossfadeTime);
        }

        float duckTarget = IsDucked() ? duckedVolume : 1.0f;
        duck = Mathf.MoveTowards(duck, duckTarget, duckSpeed * Time.deltaTime);
        ApplyVolume();

        // The clip has ended (a paused voice is kept).
        if (started == true && paused == false && source.isPlaying == false)
        {
            DestroyAudioSourceEx();
        }
    }

    bool IsDucked()
    {
        if (duckSafe == true || AudioManager.instance == null)
        {
            return false;
        }
        foreach (AudioEvent duckingSound in AudioManager.instance.duckingSounds)
        {
            if (duckingSound != null && duckingSound != AudioEvent && duckingSound.IsPlaying())
            {
                return true;
            }
        }
        return false;
    }

    void ApplyVolume()
    {
        source.volume = Mathf.Clamp(volume, minVolume, maxVolume) * fade * duck;
    }

    void StartFade(float target, float time)
    {
        fadeTarget = target;
        // A fade time of zero jumps straight to the target.
        fadeSpeed = time > 0.0f ? 1.0f / time : float.MaxValue;
        if (time <= 0.0f)
        {
            fade = target;
        }
    }

    public void FadeIn()
    {
        fadeCalled = true;
        stopWhenFaded = false;
        StartFade(1.0f, fadeInTime);
    }

    public void FadeOut()
    {
        fadeCalled = true;
        StartFade(0.0f, fadeOutTime);
    }

    public void FadeOutAndStop()
    {
        FadeOut();
        stopWhenFaded = true;
    }

    public void SetVolumeDirect(float newVolume)
    {
        if (type == "Direct")
        {
            volume = newVolume;
        }
    }

    public void SetVolumeReverb(float newVolume, string reverbType)
    {
        if (type == reverbType)
        {
            volume = newVolume;
        }
    }

    public void Stop()
    {
        CancelInvoke("PlaySource");
        source.Stop();
        DestroyAudioSourceEx();
    }

    public void Pause()
    {
        source.Pause();
        paused = true;
    }

    public void Resume()
    {
        if (paused == true)
        {
            paused = false;
            source.Play();
        }
    }

    public bool IsPlaying()
    {
        return started == true && paused == false && source.isPlaying;
    }

    public void DestroyAudioSourceEx()
    {
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        if (AudioEvent)
        {
            AudioEvent.AudioSourceExDestroyed(this);
        }
    }
}
