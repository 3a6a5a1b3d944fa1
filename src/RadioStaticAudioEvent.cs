/*
 * Extends AudioEvent so that a child radio-static event follows it through Play, Stop, Pause and
 * Resume, and both are destroyed once the event stops playing.
 */
using UnityEngine;

public class RadioStaticAudioEvent : AudioEvent {	
	public AudioEvent radioStaticPrefab;
	private AudioEvent radioStaticSound;
	public bool playAllOnAwake;
	
	void Start() {
		if (radioStaticPrefab)
		{
			radioStaticSound = Instantiate(radioStaticPrefab) as AudioEvent;
			radioStaticSound.transform.parent = transform;
		}
		
		if (playAllOnAwake)
		{
			Play();
		}
	}
	
	public void Play () {
		base.Play();
		if (radioStaticSound)
			radioStaticSound.Play();
	}
	
	public void Stop () {
		base.Stop();
		if (radioStaticSound)
			radioStaticSound.Stop();
	}
	
	public void Pause () {
		base.Pause();
		if (radioStaticSound)
			radioStaticSound.Pause();
	}
	
	public void Resume () {
		base.Resume();
		if (radioStaticSound)
			radioStaticSound.Resume();
	}
	
	/// <summary>
	/// Start runs before the first Update, so playback begun there by playAllOnAwake is under way
	/// before this check. As soon as IsPlaying reports false, the static child and this object are
	/// destroyed.
	/// </summary>
	void Update () {
		if (!IsPlaying ())
		{
			if (radioStaticSound)
			{
				radioStaticSound.Stop();
				Destroy (radioStaticSound.gameObject);
			}
			Destroy (gameObject);
		}
	}	
}
