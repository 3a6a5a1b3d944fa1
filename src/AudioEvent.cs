/*
 * Plays a configurable sound event by spawning one AudioSourceEx game object per layer: a direct
 * clip, optional short, medium and long reverb clips, and optional target reverb clips placed at a
 * stored reverb volume position. Play and PlayClipAtPosition set the reverb flags (from
 * ReverbManager when enabled) and pick a clip by first index, by a no-repeat random pool or by a
 * sequential coroutine. They hand each layer to PlayClip, which copies settings onto the new
 * voice, sets its volume and enforces the voice cap. Spawned voices are tracked in
 * audioSourceExChild, which AudioSourceExDestroyed trims and which IsPlaying, the fades and
 * LateUpdate read. LateUpdate re-applies the distance curves each frame and destroys one-shot
 * events once that list empties, while Update mirrors the GameManager pause flag through Pause and
 * Resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Audio/Audio Event")]
public class AudioEvent : MonoBehaviour
{
    /// <summary>
    /// Direct layer clips. Awake builds the random pool from this array's length, and the
    /// non-random paths read element 0, so it needs at least one clip.
    /// </summary>
    public AudioClip[] directSoundClips;
    public AudioClip[] shortReverbSoundClips;
    public AudioClip[] mediumReverbSoundClips;
    public AudioClip[] longReverbSoundClips;
    /// <summary>
    /// Target reverb clips are spawned unparented at targetReverbVolumePosition rather than on this
    /// object, and PlayClip overrides their volume, rolloff, delay and pitch with fixed values.
    /// </summary>
    public AudioClip[] targetReverbShortSoundClip;
    public AudioClip[] targetReverbMediumSoundClip;
    public AudioClip[] targetReverbLongSoundClip;

    public bool reverbShortActive = false;
    public bool reverbMediumActive = false;
    public bool reverbLongActive = false;
    /// <summary>
    /// Written only by SetTargetReverbVolume, which Play calls with the flags of the reverb volume
    /// containing this object.
    /// </summary>
    private bool targetReverbShortActive = false;
    private bool targetReverbMediumActive = false;
    private bool targetReverbLongActive = false;

    /// <summary>
    /// Per-band multipliers applied on top of reverbVolume and the reverb falloff curve;
    /// SetReverbState overwrites them from the active ReverbVolume.
    /// </summary>
    public float reverbShortVolumeModifier = 1;
    public float reverbMediumVolumeModifier = 1;
    public float reverbLongVolumeModifier = 1;

    public bool duckSafe = true; // make sound un-duckable by public ducking manager :)
    public bool ducker = false; // make this sound a ducker

    /// <summary>
    /// When on, Play, PlayClipAtPosition and LateUpdate query ReverbManager for the reverb volume
    /// at the sound's position and overwrite the reverb flags and modifiers.
    /// </summary>
    public bool useReverbManager = false;

    public bool playOnAwake = false;

    /// <summary>
    /// One-shot events are destroyed by LateUpdate as soon as no voices remain, and Start leaves
    /// their position untouched.
    /// </summary>
    public bool oneShotSound = false;

    public bool impactEffect = false;

    /// <summary>
    /// When curves are off or impactEffect is set, LateUpdate pushes the raw volume to every
    /// tracked voice each frame, so changes to volume are heard while playing.
    /// </summary>
    public bool usePublicVolume = false;

    public bool loop = false;

    /// <summary>
    /// Repeats the PlaySequential pass while true; it is checked only after a full pass over the
    /// clips.
    /// </summary>
    public bool loopEvent = false;

    public bool playSequential = false;

    public bool randomAudioClip = false;
    /// <summary>
    /// Slot index into randomPool chosen by the last random pick.
    /// </summary>
    private int randomInt = 0;
    /// <summary>
    /// Clip indices not yet played in the current random cycle; each pick removes its slot, and the
    /// list is refilled with every index once it empties.
    /// </summary>
    private List<int> randomPool = new List<int>();

    /// <summary>
    /// Current direct volume; with randomVolume, PlayClip replaces it on every direct voice with a
    /// value around startVolume.
    /// </summary>
    public float volume = 1.0f;
    public float reverbVolume = 1.0f;
    public float maxVolume = 1.0f;
    public float minVolume = 0.0f;

    public bool randomVolume = false;
    public float randomVolumeSub = 0.05f;
    public float randomVolumeAdd = 0.05f;

    /// <summary>
    /// Passed to every voice; Awake sets it to zero whenever falloffCurveDirect has keys.
    /// </summary>
    public float rolloffFactor = .1f;
    public bool ignoreListenerVolume = false;

    public float pitch = 1.0f;

    public bool randomPitch = false;
    public float randomPitchSub = 0.05f;
    public float randomPitchAdd = 0.05f;

    /// <summary>
    /// Divides the listener distance to give the curve input; at 100, a sound 25 units away
    /// evaluates the curves at 0.25.
    /// </summary>
    public float maxDistance = 100.0f;

    /// <summary>
    /// Enables distance-driven volume from falloffCurveDirect and falloffCurveReverb, both in
    /// PlayClip when a voice starts and in LateUpdate while playing.
    /// </summary>
    public bool useVolumeCurves = false;
    public AnimationCurve falloffCurveDirect;
    public AnimationCurve falloffCurveReverb;

    public float fadeOutTime = 20.0f;
    public bool volumeStartZero = false;
    public float fadeInTime = 0.0f;

    public bool crossfade = false;
    public float crossfadeTime = .2f;

    public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;

    public float initialDelay = 0.0f;
    private Vector3 targetReverbVolumePosition;
    /// <summary>
    /// Cap on tracked voices. Each layer (direct, reverb or target reverb) counts as one, and
    /// PlayClip destroys the oldest when a new one would exceed the cap.
    /// </summary>
    public int maxNumberOfVoices = 1;

    //Index for next sound to be played
    private int playNextIndex = 0;

    /// <summary>
    /// Last distance-to-listener ratio computed by PlayClip or LateUpdate.
    /// </summary>
    private float distancePercent = 1;
    /// <summary>
    /// Base volumes captured in Awake, so random volume offsets are taken from the inspector value
    /// instead of compounding on the previous random result.
    /// </summary>
    private float startVolume = 1;
    private float startReverbVolume = 1;
    /// <summary>
    /// Clip index of the last random pick, or -1 within a cycle. It is compared with the next slot
    /// index, which equals the clip index only right after a refill, so the last clip of one cycle
    /// cannot open the next.
    /// </summary>
    private int prevRandomInt = -1;
    /// <summary>
    /// Live voices spawned by PlayClip, oldest first; entries leave through AudioSourceExDestroyed
    /// and PlayClip's voice cap, and IsPlaying is true while the list is non-empty.
    /// </summary>
    List<AudioSourceEx> audioSourceExChild = new List<AudioSourceEx>();

    /// <summary>
    /// Results of the last curve evaluation, written by PlayClip and LateUpdate, so they reflect
    /// the most recently evaluated voice.
    /// </summary>
    public float volumeModifierDirect = 1;
    public float volumeModifierReverb = 1;
    private Transform gameObjectTransform;

    string type;

    /// <summary>
    /// Playing is set by PlayClip and Resume, Paused by Pause, and Stopped by Stop,
    /// EventFadeOutAndStop and the end of each PlaySequential pass; Update acts only on Playing and
    /// Paused.
    /// </summary>
    protected enum State
    {
        Stopped,
        Playing,
        Paused
    }

    private bool wasPlaying = false;

    protected State state = State.Stopped;

    /// <summary>
    /// Caches the transform and base volumes before Start can call Play, and seeds randomPool with
    /// every direct clip index, e.g. three clips give 0, 1, 2.
    /// </summary>
    private void Awake()
    {
        gameObjectTransform = transform;

        startVolume = volume;
        startReverbVolume = reverbVolume;

        // Zeroes rolloffFactor when the direct curve has keys, so voices get rolloff 0 except
        // target reverb voices, which PlayClip sets to 0.05.
        if (falloffCurveDirect.length > 0)
        {
            rolloffFactor = 0.0f;
        }

        for (int i = 0; i < directSoundClips.Length; i++)
        {
            randomPool.Add(i);
        }
    }

    private void Start()
    {
        // Non-one-shot events are snapped onto their parent's origin; one-shot events keep the
        // position they were placed at.
        if (oneShotSound == false)
        {
            gameObjectTransform.localPosition = Vector3.zero;
        }

        //Play if playOnAwake

        if (playOnAwake == true)
        {
            // Runs after Awake, so the pool and base volumes are ready when the first playback
            // starts.
            Play();
        }
    }

    public bool getShortReverbState()
    {
        return this.reverbShortActive;
    }

    public bool getMediumReverbState()
    {
        return this.reverbMediumActive;
    }

    public bool getLongReverbState()
    {
        return this.reverbLongActive;
    }

    public bool getTargetReverbShortState()
    {
        return this.targetReverbShortActive;
    }

    public bool getTargetReverbMediumState()
    {
        return this.targetReverbMediumActive;
    }

    public bool getTargetReverbLongState()
    {
        return this.targetReverbLongActive;
    }

    public Vector3 getTargetReverbVolumePosition()
    {
        return this.targetReverbVolumePosition;
    }

    public void FadeIn()
    {
        // Iterates the tracked list, so unparented voices are faded too, unlike Stop and Pause,
        // which look only at child objects.
        foreach (AudioSourceEx audioSource in audioSourceExChild)
        {
            audioSource.FadeIn();
        }
    }

    public void FadeOut()
    {
        foreach (AudioSourceEx audioSource in audioSourceExChild)
        {
            audioSource.FadeOut();
        }
    }

    //Set reverb on/off and volume of short/medium/long
    public void SetReverbState(bool sActive, bool mActive, bool lActive, float revShortVolModif, float revMediumVolModif, float revLongVolModif)
    {
        // Only stores the flags and modifiers; voices already playing are not started or stopped,
        // so the new flags pick layers on the next Play and scale reverb voices in LateUpdate.
        reverbShortVolumeModifier = revShortVolModif;
        reverbMediumVolumeModifier = revMediumVolModif;
        reverbLongVolumeModifier = revLongVolModif;
        reverbShortActive = sActive;
        reverbMediumActive = mActive;
        reverbLongActive = lActive;
    }

    //Set reverb on/off for long distance(target reverb) and saves the reverb volume position
    public void SetTargetReverbVolume(Vector3 targetReverbVolumePosition, bool targetReverbShortActive, bool targetReverbMediumActive, bool targetReverbLongActive)
    {
        // Stored for later playbacks; target reverb voices are spawned at this position for
        // whichever of these flags are set.
        this.targetReverbVolumePosition = targetReverbVolumePosition;
        this.targetReverbShortActive = targetReverbShortActive;
        this.targetReverbMediumActive = targetReverbMediumActive;
        this.targetReverbLongActive = targetReverbLongActive;
    }

    // Update is called once per frame
    void Update()
    {
        // Keeps the event in step with the GameManager pause flag: a Playing event is paused, a
        // Paused one resumes once the flag clears, and Stopped events are left alone.
        if (GameManager.instance)
        {
            if (GameManager.instance.Paused == true)
            {
                if (this.state == AudioEvent.State.Playing)
                {
                    Pause();
                }
            }
            else
            {
                if (this.state == AudioEvent.State.Paused)
                {
                    Resume();
                }
            }
        }
    }


    /// <summary>
    /// Runs after Update each frame, so an event paused there already has state Paused and skips
    /// the curve pass.
    /// </summary>
    private void LateUpdate()
    {
        // Curve tracking runs only while Playing; impactEffect events skip it once their voices
        // have started.
        if (this.state == AudioEvent.State.Playing && useVolumeCurves && !impactEffect)
        {
            if (this.state == AudioEvent.State.Playing)
            {
                // Distance ratio from the listener, e.g. 50 units with maxDistance 100 gives a
                // curve input of 0.5; beyond maxDistance the ratio exceeds 1.
                distancePercent = AudioManager.instance.DistanceToAudioListener(gameObjectTransform.position) / maxDistance;
                volumeModifierDirect = falloffCurveDirect.Evaluate(distancePercent);

                if (useReverbManager == true)
                {
                    if (ReverbManager.instance)
                    {
                        // Re-queried every frame, so a moving sound takes the flags and modifiers
                        // of whichever reverb volume it is in, and outside any volume it falls
                        // back to medium only at full modifiers. Unlike Play, this ignores the
                        // player's reverb volume.
                        ReverbVolume myReverbVolume = ReverbManager.instance.getMyReverbVolume(gameObjectTransform.position);
                        if (myReverbVolume)
                        {
                            SetReverbState(myReverbVolume.reverbShortActive, myReverbVolume.reverbMediumActive, myReverbVolume.reverbLongActive, myReverbVolume.reverbShortVolumeModifier, myReverbVolume.reverbMediumVolumeModifier, myReverbVolume.reverbLongVolumeModifier);
                        }
                        else
                        {
                            //<<20.07.08 set medium == true, now medium is played by default
                            SetReverbState(false, true, false, 1.0f, 1.0f, 1.0f);
                        }
                    }
                }

                foreach (AudioSourceEx audioSource in audioSourceExChild)
                {
                    if (audioSource != null)
                    {
                        // Direct volume is the inspector or random volume times the direct curve,
                        // e.g. 0.8 × 0.5 = 0.4.
                        audioSource.SetVolumeDirect(volume * volumeModifierDirect);

                        if (reverbShortActive == true || reverbMediumActive == true || reverbLongActive == true)
                        {
                            // The reverb curve is evaluated only when at least one band is on;
                            // each band gets reverbVolume × curve × band modifier, addressed by
                            // the same type string PlayClip assigned to its voices.
                            volumeModifierReverb = falloffCurveReverb.Evaluate(distancePercent);

                            if (reverbShortActive == true)
                            {
                                audioSource.SetVolumeReverb(reverbVolume * volumeModifierReverb * reverbShortVolumeModifier, "ShortReverb");
                            }

                            if (reverbMediumActive == true)
                            {
                                audioSource.SetVolumeReverb(reverbVolume * volumeModifierReverb * reverbMediumVolumeModifier, "MediumReverb");
                            }

                            if (reverbLongActive == true)
                            {
                                audioSource.SetVolumeReverb(reverbVolume * volumeModifierReverb * reverbLongVolumeModifier, "LongReverb");
                            }
                        }
                    }
                }
            }
        }
        else if (usePublicVolume == true)
        {
            foreach (AudioSourceEx audioSource in audioSourceExChild)
            {
                if (audioSource)
                {
                    // Pushes the raw volume without curves when usePublicVolume is set.
                    audioSource.SetVolumeDirect(volume);
                }
            }

        }

        //04.07.2020 if oneShotSound == false, there is the possibility that its a looping sound, and could overlap if it ends exactly here
        if ((oneShotSound == true && IsPlaying() == false))
        {
            // A one-shot event whose voice list is empty leaves the ducking list and destroys its
            // GameObject, so Play must run before its first LateUpdate, as Start does with
            // playOnAwake.
            if (AudioManager.instance && ducker && AudioManager.instance.duckingSounds.Contains(this))
            {
                AudioManager.instance.duckingSounds.Remove(this);
            }

            Destroy(this.gameObject);
        }

        // A ducker with no voices left is removed from the ducking list, so ducking ends with its
        // last voice; Play adds it back.
        if (ducker && IsPlaying() == false && AudioManager.instance && AudioManager.instance.duckingSounds.Contains(this))
        {
            AudioManager.instance.duckingSounds.Remove(this);
        }
    }

    public void LoopPlay()
    {
        // Restarts through Play only when loop is set and no voices remain, so calls made while
        // voices are tracked do nothing.
        if (loop == true && IsPlaying() == false)
        {
            Play();
        }
    }

    public void Play()
    {
        // Adds a ducker to the ducking list once, guarded by Contains.
        if (ducker && AudioManager.instance && !AudioManager.instance.duckingSounds.Contains(this))
        {
            AudioManager.instance.duckingSounds.Add(this);
        }
        // Cancels a running PlaySequential coroutine so a new Play does not run alongside an old
        // sequence.
        StopAllCoroutines();

        // Reseeds Unity's random generator from the current millisecond, 0 to 999, before the
        // clip, pitch and volume picks.
        Random.seed = System.DateTime.Now.Millisecond;

        if (useReverbManager == true && ReverbManager.instance)
        {
            // Needs a GameObject tagged Player whenever useReverbManager is on and a ReverbManager
            // exists, since its position is read right away.
            GameObject playerseur = GameObject.FindWithTag("Player");
            ReverbVolume myReverbVolume = ReverbManager.instance.getMyReverbVolume(this.gameObjectTransform.position);
            ReverbVolume playerReverbVolume = ReverbManager.instance.getMyReverbVolume(playerseur.transform.position);

            // Both the sound and the player must be inside reverb volumes; otherwise only the
            // medium band plays, at modifier 1.
            if (myReverbVolume != null && playerReverbVolume != null)
            {
                // if myReverb has shortActive and player is medium or long so set to player
                //or my has medium active and player has long active so set to player

                if (myReverbVolume.reverbShortActive && (playerReverbVolume.reverbMediumActive || playerReverbVolume.reverbLongActive))
                {
                    // The player's flags win when the player's volume is the longer one, e.g. the
                    // sound in a short volume and the player in a long one gives the player's
                    // flags. Modifiers always come from the sound's own volume.
                    SetReverbState(playerReverbVolume.reverbShortActive, playerReverbVolume.reverbMediumActive, playerReverbVolume.reverbLongActive, myReverbVolume.reverbShortVolumeModifier, myReverbVolume.reverbMediumVolumeModifier, myReverbVolume.reverbLongVolumeModifier);
                }
                else
                {
                    if (myReverbVolume.reverbMediumActive && playerReverbVolume.reverbLongActive)
                    {
                        SetReverbState(playerReverbVolume.reverbShortActive, playerReverbVolume.reverbMediumActive, playerReverbVolume.reverbLongActive, myReverbVolume.reverbShortVolumeModifier, myReverbVolume.reverbMediumVolumeModifier, myReverbVolume.reverbLongVolumeModifier);
                    }
                    else
                    {
                        // In every other case, including a player in a shorter volume, the sound
                        // keeps its own flags.
                        SetReverbState(myReverbVolume.reverbShortActive, myReverbVolume.reverbMediumActive, myReverbVolume.reverbLongActive, myReverbVolume.reverbShortVolumeModifier, myReverbVolume.reverbMediumVolumeModifier, myReverbVolume.reverbLongVolumeModifier);
                    }
                }

                //Use object from which the reverb should sound from
                SetTargetReverbVolume(myReverbVolume.transform.position, myReverbVolume.reverbShortActive, myReverbVolume.reverbMediumActive, myReverbVolume.reverbLongActive);
            }
            else
            {
                //<<20.07.08 set medium == true, now medium is played by default
                SetReverbState(false, true, false, 1.0f, 1.0f, 1.0f);
            }
        }

        // Random mode needs at least two clips; with one clip Play falls through to the first-clip
        // branch.
        if (randomAudioClip == true && directSoundClips.Length > 1)
        {
            // Example with three clips: slot 1 gives clip 1 and leaves 0,2; slot 1 gives clip 2
            // and leaves 0; slot 0 gives clip 0, the pool refills to 0,1,2 with prevRandomInt 0,
            // and the loop below rerolls slot 0, so clip 0 cannot play twice in a row.
            randomInt = Random.Range(0, randomPool.Count);

            // Ends because the pool holds at least two slots whenever prevRandomInt is not -1.
            while (randomInt == prevRandomInt)
            {
                randomInt = Random.Range(0, randomPool.Count);
            }

            prevRandomInt = randomPool[randomInt];

            // The pitch jitter is drawn once and shared by every layer of this playback, e.g.
            // pitch 1 with ±0.05 gives 0.95 to 1.05.
            float newPitch = 0.0f;
            if (randomPitch == true)
            {
                newPitch = Random.Range(-randomPitchSub, randomPitchAdd) + pitch;
            }
            else
            {
                newPitch = pitch;
            }

            PlayClip(directSoundClips[randomPool[randomInt]], "Direct", true, gameObjectTransform.position, newPitch);

            if (reverbShortActive == true && shortReverbSoundClips.Length > 0)
            {
                // The reverb arrays are indexed with the same clip index as the direct clip,
                // wrapped to the array's length, so a single reverb clip serves every pick.
                PlayClip(shortReverbSoundClips[randomPool[randomInt] % shortReverbSoundClips.Length], "ShortReverb", true, gameObjectTransform.position, newPitch);
            }

            if (reverbMediumActive == true && mediumReverbSoundClips.Length > 0)
            {
                PlayClip(mediumReverbSoundClips[randomPool[randomInt] % mediumReverbSoundClips.Length], "MediumReverb", true, gameObjectTransform.position, newPitch);
            }

            if (reverbLongActive == true && longReverbSoundClips.Length > 0)
            {
                PlayClip(longReverbSoundClips[randomPool[randomInt] % longReverbSoundClips.Length], "LongReverb", true, gameObjectTransform.position, newPitch);
            }

            // Target reverb layers use the same wrapped index but spawn unparented at
            // targetReverbVolumePosition.
            if (targetReverbShortActive == true && targetReverbShortSoundClip.Length > 0)
            {
                PlayClip(targetReverbShortSoundClip[randomPool[randomInt] % targetReverbShortSoundClip.Length], "targetReverbShort", false, targetReverbVolumePosition, newPitch);
            }

            if (targetReverbMediumActive == true && targetReverbMediumSoundClip.Length > 0)
            {
                PlayClip(targetReverbMediumSoundClip[randomPool[randomInt] % targetReverbMediumSoundClip.Length], "targetReverbMedium", false, targetReverbVolumePosition, newPitch);
            }

            if (targetReverbLongActive == true && targetReverbLongSoundClip.Length > 0)
            {
                PlayClip(targetReverbLongSoundClip[randomPool[randomInt] % targetReverbLongSoundClip.Length], "targetReverbLong", false, targetReverbVolumePosition, newPitch);
            }

            // Removes the used slot, not the clip index; prevRandomInt is kept only after a refill
            // and otherwise reset to -1, so draws within a cycle are never rerolled.
            randomPool.RemoveAt(randomInt);

            if (randomPool.Count == 0)
            {
                randomPool.Clear();

                for (int i = 0; i < directSoundClips.Length; i++)
                {
                    randomPool.Add(i);
                }
            }
            else
            {
                prevRandomInt = -1;
            }
        }
        else if (playSequential == true && directSoundClips.Length > 1)
        {
            // Sequential mode hands playback to the coroutine, which calls PlayNext once per clip.
            StartCoroutine(PlaySequential());
        }
        else
        {
            float newPitch = 0.0f;
            if (randomPitch == true)
            {
                newPitch = Random.Range(-randomPitchSub, randomPitchAdd) + pitch;
            }
            else
            {
                newPitch = pitch;
            }
            // Default path: the first clip of each enabled layer, so directSoundClips must hold at
            // least one clip.
            PlayClip(directSoundClips[0], "Direct", true, gameObjectTransform.position, newPitch);

            if (reverbShortActive == true && shortReverbSoundClips.Length > 0)
            {
                PlayClip(shortReverbSoundClips[0], "ShortReverb", true, gameObjectTransform.position, newPitch);
            }

            if (reverbMediumActive == true && mediumReverbSoundClips.Length > 0)
            {
                PlayClip(mediumReverbSoundClips[0], "MediumReverb", true, gameObjectTransform.position, newPitch);
            }

            if (reverbLongActive == true && longReverbSoundClips.Length > 0)
            {
                PlayClip(longReverbSoundClips[0], "LongReverb", true, gameObjectTransform.position, newPitch);
            }

            if (targetReverbShortActive == true && targetReverbShortSoundClip.Length > 0)
            {
                PlayClip(targetReverbShortSoundClip[0], "targetReverbShort", false, targetReverbVolumePosition, newPitch);
            }

            if (targetReverbMediumActive == true && targetReverbMediumSoundClip.Length > 0)
            {
                PlayClip(targetReverbMediumSoundClip[0], "targetReverbMedium", false, targetReverbVolumePosition, newPitch);
            }

            if (targetReverbLongActive == true && targetReverbLongSoundClip.Length > 0)
            {
                PlayClip(targetReverbLongSoundClip[0], "targetReverbLong", false, targetReverbVolumePosition, newPitch);
            }
        }
    }

    public void PlayNext()
    {
        // Destroys every tracked voice first, then plays the clip at playNextIndex with the same
        // pitch rules as Play.
        Random.seed = System.DateTime.Now.Millisecond;

        if (audioSourceExChild.Count > 0)
        {
            foreach (AudioSourceEx audioSourceEx in audioSourceExChild)
            {
                audioSourceEx.DestroyAudioSourceEx();
            }
        }

        float newPitch = 0.0f;
        if (randomPitch == true)
        {
            newPitch = Random.Range(-randomPitchSub, randomPitchAdd) + pitch;
        }
        else
        {
            newPitch = pitch;
        }

        PlayClip(directSoundClips[playNextIndex], "Direct", true, gameObjectTransform.position, newPitch);

        // A reverb layer plays only when its array has a clip at the same index; unlike Play,
        // indices are not wrapped, and PlayNext plays no target reverb layers.
        if (reverbShortActive == true && playNextIndex < shortReverbSoundClips.Length)
        {
            PlayClip(shortReverbSoundClips[playNextIndex], "ShortReverb", true, gameObjectTransform.position, newPitch);
        }

        if (reverbMediumActive == true && playNextIndex < mediumReverbSoundClips.Length)
        {
            PlayClip(mediumReverbSoundClips[playNextIndex], "MediumReverb", true, gameObjectTransform.position, newPitch);
        }

        if (reverbLongActive == true && playNextIndex < longReverbSoundClips.Length)
        {
            PlayClip(longReverbSoundClips[playNextIndex], "LongReverb", true, gameObjectTransform.position, newPitch);
        }

        // Advances with wrap-around: three clips give 0, 1, 2, 0.
        if (playNextIndex < directSoundClips.Length - 1)
        {
            playNextIndex++;
        }
        else
        {
            playNextIndex = 0;
        }
    }

    private IEnumerator PlaySequential()
    {
        do
        {
            // Plays one pass of clips back to back, waiting each clip's length before the next
            // PlayNext.
            foreach (AudioClip clip in directSoundClips)
            {
                PlayNext();

                if (crossfade == true)
                {
                    // Crossfade starts the next clip early, e.g. a 2.0 s clip with crossfadeTime
                    // 0.2 waits 1.8 s. The wait uses the foreach clip while PlayNext plays by
                    // playNextIndex; the two line up when playNextIndex is 0 as the pass begins.
                    yield return new WaitForSeconds(clip.length - crossfadeTime);
                }
                else
                {
                    yield return new WaitForSeconds(clip.length);
                }

            }

            // Marks the pass done; with loopEvent set, the next pass's PlayClip sets Playing
            // again.
            state = AudioEvent.State.Stopped;
        }
        while (loopEvent == true);
    }

    public void Stop()
    {
        // Looks up child AudioSourceEx objects rather than the tracked list, so unparented voices
        // (target reverb layers and PlayClipAtPosition) are not stopped here.
        AudioSourceEx[] tmp = GetComponentsInChildren<AudioSourceEx>();
        foreach (AudioSourceEx audioSourceEx in tmp)
        {
            audioSourceEx.Stop();
        }
        state = AudioEvent.State.Stopped;

        // Ends a running sequence so it does not start another clip after Stop.
        StopAllCoroutines();
    }

    public void Pause()
    {
        // Pauses only child voices that report playing, and marks the event Paused so Update can
        // resume it.
        AudioSourceEx[] child = GetComponentsInChildren<AudioSourceEx>();
        foreach (AudioSourceEx audioSourceEx in child)
        {
            if (audioSourceEx.IsPlaying() == true)
            {
                audioSourceEx.Pause();
            }
        }
        state = AudioEvent.State.Paused;
    }

    public void Resume()
    {
        // Resumes child voices that report not playing and marks the event Playing even when there
        // are none.
        AudioSourceEx[] child = GetComponentsInChildren<AudioSourceEx>();
        foreach (AudioSourceEx audioSourceEx in child)
        {
            if (audioSourceEx.IsPlaying() == false)
            {
                audioSourceEx.Resume();
            }
        }
        state = AudioEvent.State.Playing;
    }

    public bool IsPlaying()
    {
        // True while any voice is tracked, whatever its audio state; a paused voice still counts.
        if (audioSourceExChild.Count > 0)
        {
            return true;
        }

        return false;
    }

    public void EventFadeOut()
    {
        // Same fade as FadeOut, over the tracked list.
        foreach (AudioSourceEx audioSource in audioSourceExChild)
        {
            audioSource.FadeOut();
        }
    }

    public void EventFadeOutAndStop()
    {
        // Fades and stops child voices only; state becomes Stopped only when at least one child
        // exists.
        AudioSourceEx[] child = GetComponentsInChildren<AudioSourceEx>();
        foreach (AudioSourceEx audioSourceEx in child)
        {
            audioSourceEx.FadeOutAndStop();
            this.state = AudioEvent.State.Stopped;
        }
    }

    public void EventFadeIn()
    {
        // Same fade as FadeIn, over the tracked list.
        foreach (AudioSourceEx audioSource in audioSourceExChild)
        {
            audioSource.FadeIn();
        }
    }

    private void PlayClip(AudioClip clip, string type, bool child, Vector3 clipPosition, float pitch)
    {
        // Builds one voice: a new GameObject with an AudioSourceEx, parented at the event's origin
        // when child is true or left at clipPosition in world space otherwise, then the event's
        // settings are copied onto it.
        GameObject go = new GameObject("AudioSourceEx");

        if (child == true)
        {
            go.transform.parent = gameObjectTransform;
            go.transform.localPosition = Vector3.zero;
        }
        else
        {
            go.transform.position = clipPosition;
        }

        AudioSourceEx audioSourceEx = go.AddComponent<AudioSourceEx>();

        audioSourceEx.AudioEvent = this;
        // The layer name is the same string LateUpdate passes to SetVolumeReverb for reverb
        // layers.
        audioSourceEx.type = type;

        audioSourceEx.velocityUpdateMode = this.velocityUpdateMode;

        audioSourceEx.clip = clip;
        audioSourceEx.loop = loop;

        audioSourceEx.ignoreListenerVolume = ignoreListenerVolume;

        audioSourceEx.maxVolume = this.maxVolume;
        audioSourceEx.minVolume = this.minVolume;

        audioSourceEx.fadeInTime = this.fadeInTime;

        audioSourceEx.fadeOutTime = this.fadeOutTime;

        audioSourceEx.crossfade = this.crossfade;
        audioSourceEx.crossfadeTime = this.crossfadeTime;

        audioSourceEx.volumeStartZero = this.volumeStartZero;

        audioSourceEx.ducker = this.ducker;
        audioSourceEx.duckSafe = this.duckSafe;

        // Random volume rewrites the shared field, so later voices and LateUpdate reuse it, e.g.
        // startVolume 1 with ±0.05 gives 0.95 to 1.05. Every non-direct layer, target reverb
        // included, redraws reverbVolume.
        if (randomVolume == true)
        {
            if (type == "Direct")
            {
                volume = Random.Range(-randomVolumeSub, randomVolumeAdd) + startVolume;
            }
            else
            {
                reverbVolume = Random.Range(-randomVolumeSub, randomVolumeAdd) + startReverbVolume;
            }
        }

        // Curves scale by distance from clipPosition, the spawn point passed in; target reverb
        // types match no branch here and get their volume below.
        if (useVolumeCurves == true)
        {
            // Requires AudioManager.instance whenever curves are on.
            distancePercent = AudioManager.instance.DistanceToAudioListener(clipPosition) / maxDistance;
            if (type == "Direct")
            {
                volumeModifierDirect = falloffCurveDirect.Evaluate(distancePercent);
                audioSourceEx.volume = volume * volumeModifierDirect;
            }
            else if (type == "ShortReverb")
            {
                volumeModifierReverb = falloffCurveReverb.Evaluate(distancePercent);
                audioSourceEx.volume = reverbVolume * volumeModifierReverb * reverbShortVolumeModifier;
            }
            else if (type == "MediumReverb")
            {
                volumeModifierReverb = falloffCurveReverb.Evaluate(distancePercent);
                audioSourceEx.volume = reverbVolume * volumeModifierReverb * reverbMediumVolumeModifier;
            }
            else if (type == "LongReverb")
            {
                volumeModifierReverb = falloffCurveReverb.Evaluate(distancePercent);
                audioSourceEx.volume = reverbVolume * volumeModifierReverb * reverbLongVolumeModifier;
            }
        }
        else
        {
            // Without curves, direct layers take volume and all other layers take reverbVolume,
            // with no band modifiers.
            if (type == "Direct")
            {
                audioSourceEx.volume = volume;
            }
            else
            {
                audioSourceEx.volume = reverbVolume;
            }
        }

        audioSourceEx.pitch = pitch;
        audioSourceEx.rolloffFactor = rolloffFactor;


        audioSourceEx.initialDelay = initialDelay;

        //Used for the sampled (NOT directret on mixer) targetReverbArea Event - if target reverb mixer nodes changes so does these values
        if (type == "targetReverbShort")
        {
            // Target reverb voices drop the computed volume, rolloff, delay and pitch. The integer
            // form of Random.Range excludes its upper bound, so it returns -1 or 0, and the pitch
            // here is 0.79 or 0.8.
            audioSourceEx.volume = 0.9f;
            audioSourceEx.rolloffFactor = 0.05f;
            audioSourceEx.initialDelay = 0.2f;
            audioSourceEx.pitch = 0.8f + Random.Range(-1, 1) / 100f;
        }

        if (type == "targetReverbMedium")
        {
            audioSourceEx.volume = 0.9f;
            audioSourceEx.rolloffFactor = 0.05f;
            audioSourceEx.initialDelay = 0.3f;
            audioSourceEx.pitch = 1.0f + Random.Range(-1, 1) / 100f;
        }

        if (type == "targetReverbLong")
        {
            audioSourceEx.volume = 0.9f;
            audioSourceEx.rolloffFactor = 0.05f;
            audioSourceEx.initialDelay = 0.3f;
            audioSourceEx.pitch = 1.0f + Random.Range(-1, 1) / 100f;
        }


        audioSourceEx.playOnAwake = true;

        // Voice cap: with maxNumberOfVoices 2 and two voices tracked, the oldest is destroyed
        // before the new one is added. Every layer counts, so with a cap of 1 a reverb layer
        // replaces the direct voice started just before it.
        if (audioSourceExChild.Count != 0)
        {
            if (audioSourceExChild.Count + 1 > this.maxNumberOfVoices)
            {
                audioSourceExChild[0].DestroyAudioSourceEx();
                audioSourceExChild.RemoveAt(0);
            }
        }

        //save this in a list to check numbers of sounds played simulataniously
        audioSourceExChild.Add(audioSourceEx);
        // Any voice start marks the event Playing.
        state = AudioEvent.State.Playing;
    }

    public void AudioSourceExDestroyed(AudioSourceEx audioEx)
    {
        // Keeps the tracked list, and with it IsPlaying, the voice cap and the fades, in line with
        // voices that are gone; removing a voice not in the list changes nothing.
        audioSourceExChild.Remove(audioEx);
    }

    public void Destroy()
    {
        // Leaves the ducking list, stops child voices and coroutines, then removes only this
        // component; the GameObject stays.
        if (AudioManager.instance && ducker && AudioManager.instance.duckingSounds.Contains(this))
        {
            AudioManager.instance.duckingSounds.Remove(this);
        }
        Stop();
        Destroy(this);
    }

    public void PlayClipAtPosition(Vector3 playPosition)
    {
        // Places every layer unparented at playPosition. It does not cancel coroutines, register a
        // ducker or update targetReverbVolumePosition, so target reverb layers use the position
        // stored by the last Play.
        Random.seed = System.DateTime.Now.Millisecond;
        if (useReverbManager == true && ReverbManager.instance)
        {
            GameObject playerseur = GameObject.FindWithTag("Player");
            // The reverb volume is looked up at playPosition rather than at this object; the flag
            // choice then follows the same rule as Play.
            ReverbVolume myReverbVolume = ReverbManager.instance.getMyReverbVolume(playPosition);
            ReverbVolume playerReverbVolume = ReverbManager.instance.getMyReverbVolume(playerseur.transform.position);

            if (myReverbVolume != null && playerReverbVolume != null)
            {
                // if myReverb has shortActive and player is medium or long so set to player
                //or my has medium active and player has long active so set to player

                if (myReverbVolume.reverbShortActive && (playerReverbVolume.reverbMediumActive || playerReverbVolume.reverbLongActive))
                {
                    SetReverbState(playerReverbVolume.reverbShortActive, playerReverbVolume.reverbMediumActive, playerReverbVolume.reverbLongActive, myReverbVolume.reverbShortVolumeModifier, myReverbVolume.reverbMediumVolumeModifier, myReverbVolume.reverbLongVolumeModifier);
                }
                else
                {
                    if (myReverbVolume.reverbMediumActive && playerReverbVolume.reverbLongActive)
                    {
                        SetReverbState(playerReverbVolume.reverbShortActive, playerReverbVolume.reverbMediumActive, playerReverbVolume.reverbLongActive, myReverbVolume.reverbShortVolumeModifier, myReverbVolume.reverbMediumVolumeModifier, myReverbVolume.reverbLongVolumeModifier);
                    }
                    else
                    {
                        SetReverbState(myReverbVolume.reverbShortActive, myReverbVolume.reverbMediumActive, myReverbVolume.reverbLongActive, myReverbVolume.reverbShortVolumeModifier, myReverbVolume.reverbMediumVolumeModifier, myReverbVolume.reverbLongVolumeModifier);
                    }
                }

            }
            else
            {
                //<<20.07.08 set medium == true, now medium is played by default
                SetReverbState(false, true, false, 1.0f, 1.0f, 1.0f);
            }
        }
        if (randomAudioClip == true && directSoundClips.Length > 1)
        {
            randomInt = Random.Range(0, randomPool.Count);

            while (randomInt == prevRandomInt)
            {
                randomInt = Random.Range(0, randomPool.Count);
            }

            prevRandomInt = randomPool[randomInt];

            float newPitch = 0.0f;
            if (randomPitch == true)
            {
                newPitch = Random.Range(-randomPitchSub, randomPitchAdd) + pitch;
            }
            else
            {
                newPitch = pitch;
            }

            // The direct clip comes from the same no-repeat pool as in Play.
            PlayClip(directSoundClips[randomPool[randomInt]], "Direct", false, playPosition, newPitch);

            // Reverb arrays with several clips are indexed with the clip index directly, so they
            // need at least as many clips as directSoundClips; a single clip is reused for every
            // pick. No target reverb layers play in this random branch.
            if (reverbShortActive == true && shortReverbSoundClips.Length > 1)
            {
                PlayClip(shortReverbSoundClips[randomPool[randomInt]], "ShortReverb", false, playPosition, newPitch);
            }
            else if (reverbShortActive == true && shortReverbSoundClips.Length == 1)
            {
                PlayClip(shortReverbSoundClips[0], "ShortReverb", false, playPosition, newPitch);
            }

            if (reverbMediumActive == true && mediumReverbSoundClips.Length > 1)
            {
                PlayClip(mediumReverbSoundClips[randomPool[randomInt]], "MediumReverb", false, playPosition, newPitch);
            }
            else if (reverbMediumActive == true && mediumReverbSoundClips.Length == 1)
            {
                PlayClip(mediumReverbSoundClips[0], "MediumReverb", false, playPosition, newPitch);
            }

            if (reverbLongActive == true && longReverbSoundClips.Length > 1)
            {
                PlayClip(longReverbSoundClips[randomPool[randomInt]], "LongReverb", false, playPosition, newPitch);
            }
            else if (reverbLongActive == true && longReverbSoundClips.Length == 1)
            {
                PlayClip(longReverbSoundClips[0], "LongReverb", false, playPosition, newPitch);
            }

            randomPool.RemoveAt(randomInt);

            if (randomPool.Count == 0)
            {
                randomPool.Clear();

                for (int i = 0; i < directSoundClips.Length; i++)
                {
                    randomPool.Add(i);
                }
            }
            else
            {
                prevRandomInt = -1;
            }
        }
        else
        {
            // First-clip branch, including target reverb layers at the stored
            // targetReverbVolumePosition.
            float newPitch = 0.0f;
            if (randomPitch == true)
            {
                newPitch = Random.Range(-randomPitchSub, randomPitchAdd) + pitch;
            }
            else
            {
                newPitch = pitch;
            }

            PlayClip(directSoundClips[0], "Direct", false, playPosition, newPitch);
            if (reverbShortActive == true && shortReverbSoundClips.Length > 0)
            {
                PlayClip(shortReverbSoundClips[0], "ShortReverb", false, playPosition, newPitch);
            }

            if (reverbMediumActive == true && mediumReverbSoundClips.Length > 0)
            {
                PlayClip(mediumReverbSoundClips[0], "MediumReverb", false, playPosition, newPitch);
            }

            if (reverbLongActive == true && longReverbSoundClips.Length > 0)
            {
                PlayClip(longReverbSoundClips[0], "LongReverb", false, playPosition, newPitch);
            }

            if (targetReverbShortActive == true && targetReverbShortSoundClip.Length > 0)
            {
                PlayClip(targetReverbShortSoundClip[0], "targetReverbShort", false, targetReverbVolumePosition, newPitch);
            }

            if (targetReverbMediumActive == true && targetReverbMediumSoundClip.Length > 0)
            {
                PlayClip(targetReverbMediumSoundClip[0], "targetReverbMedium", false, targetReverbVolumePosition, newPitch);
            }

            if (targetReverbLongActive == true && targetReverbLongSoundClip.Length > 0)
            {
                PlayClip(targetReverbLongSoundClip[0], "targetReverbLong", false, targetReverbVolumePosition, newPitch);
            }
        }
    }
}
