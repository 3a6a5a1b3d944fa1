/*
 * Spawns one voice sound from a prefab as a child at this object's origin, plays it after a random
 * initial delay, and, if loop is set, plays it again after each random gap. Pause and Resume only
 * gate the Play calls; the timing keeps running.
 */
using UnityEngine;
using System.Collections;

public class VirtualSharkCreature : MonoBehaviour
{
	public AudioEvent voicePrefab;
	AudioEvent voiceSound;
	float delay = 1.0f;
	bool paused = false;
	public float initialVoiceDelay_min = 0.0f;
	public float initialVoiceDelay_max = 0.0f;
	public bool loop = false;
	public float betweenVoiceDelay_min = 1.0f;
	public float betweenVoiceDelay_max = 1.0f;

	// Use this for initialization
	void Start ()
	{
		if (voicePrefab)
		{
			voiceSound = Instantiate(voicePrefab) as AudioEvent;
			voiceSound.transform.parent = transform;
			voiceSound.transform.localPosition = Vector3.zero;
			StartCoroutine(PlayVoiceSound());
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "Audio.tif");
	}

	IEnumerator PlayVoiceSound()
	{
		yield return new WaitForSeconds(Random.Range(initialVoiceDelay_min, initialVoiceDelay_max));
		do {
			if (!paused && voiceSound)
				voiceSound.Play();
			delay = Random.Range(betweenVoiceDelay_min, betweenVoiceDelay_max);
			// A 0..0 range would give 0 here and is raised to 0.01 s, so a looping voice always
			// waits a positive time.
			delay = Mathf.Max(delay, 0.01f);
			yield return new WaitForSeconds(delay);
		} while (loop);
	}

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
