/*
 * Runs three independent sound loops (gun, voice and walk), each spawned from its own optional
 * prefab as a child at this object's origin and driven by its own coroutine. Each coroutine waits
 * its own random initial delay, plays, then waits a random gap, repeating while the shared loop
 * flag is set. One paused flag silences all three without stopping their timers.
 */
using UnityEngine;
using System.Collections;

public class VirtualTitanWalker : MonoBehaviour
{
	public AudioEvent gunPrefab;
	AudioEvent gunSound;
	public AudioEvent voicePrefab;
	AudioEvent voiceSound;
	public AudioEvent walkPrefab;
	AudioEvent walkSound;
	/// <summary>
	/// All three coroutines share this value, but each one writes and reads it with no yield in
	/// between, so none sees another's value.
	/// </summary>
	float delay = 1.0f;
	bool paused = false;
	public float initialGunDelay_min = 0.0f;
	public float initialGunDelay_max = 0.0f;
	public float initialVoiceDelay_min = 0.0f;
	public float initialVoiceDelay_max = 0.0f;
	public float initialWalkDelay_min = 0.0f;
	public float initialWalkDelay_max = 0.0f;
	/// <summary>
	/// Each coroutine reads this after every gap, so clearing it at runtime ends each loop after
	/// its next wait.
	/// </summary>
	public bool loop = false;
	public float betweenGunDelay_min = 1.0f;
	public float betweenGunDelay_max = 1.0f;
	public float betweenVoiceDelay_min = 1.0f;
	public float betweenVoiceDelay_max = 1.0f;
	public float betweenWalkDelay_min = 1.0f;
	public float betweenWalkDelay_max = 1.0f;

	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "Audio.tif");
	}

	// Use this for initialization
	void Start ()
	{
		// A missing prefab leaves that sound null and its coroutine unstarted, and the other
		// sounds still run.
		if (gunPrefab)
		{
			gunSound = Instantiate(gunPrefab) as AudioEvent;
			gunSound.transform.parent = transform;
			gunSound.transform.localPosition = Vector3.zero;
			StartCoroutine(PlayGunSound());
		}

		if (voicePrefab)
		{
			voiceSound = Instantiate(voicePrefab) as AudioEvent;
			voiceSound.transform.parent = transform;
			voiceSound.transform.localPosition = Vector3.zero;
			StartCoroutine(PlayVoiceSound());
		}

		if (walkPrefab)
		{
			walkSound = Instantiate(walkPrefab) as AudioEvent;
			walkSound.transform.parent = transform;
			walkSound.transform.localPosition = Vector3.zero;
			StartCoroutine(PlayWalkSound());
		}
	}

	IEnumerator PlayGunSound()
	{
		yield return new WaitForSeconds(Random.Range(initialGunDelay_min, initialGunDelay_max));
		do {
			if (!paused && gunSound)
				gunSound.Play();
			delay = Random.Range(betweenGunDelay_min, betweenGunDelay_max);
			// For example, a 0..0 range gives 0, which is raised to 0.01 s.
			delay = Mathf.Max(delay, 0.01f);
			yield return new WaitForSeconds(delay);
		} while (loop);
	}

	IEnumerator PlayVoiceSound()
	{
		yield return new WaitForSeconds(Random.Range(initialVoiceDelay_min, initialVoiceDelay_max));
		do {
			if (!paused && voiceSound)
				voiceSound.Play();
			delay = Random.Range(betweenVoiceDelay_min, betweenVoiceDelay_max);
			delay = Mathf.Max(delay, 0.01f);
			yield return new WaitForSeconds(delay);
		} while (loop);
	}

	IEnumerator PlayWalkSound()
	{
		yield return new WaitForSeconds(Random.Range(initialWalkDelay_min, initialWalkDelay_max));
		do {
			if (!paused && walkSound)
				walkSound.Play();
			delay = Random.Range(betweenWalkDelay_min, betweenWalkDelay_max);
			delay = Mathf.Max(delay, 0.01f);
			yield return new WaitForSeconds(delay);
		} while (loop);
	}

	/// <summary>
	/// Play calls are skipped while paused, but the waits go on, so after Resume each loop plays at
	/// its next scheduled moment.
	/// </summary>
	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
