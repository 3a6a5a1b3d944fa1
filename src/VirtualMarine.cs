/*
 * Plays a gun sound and a voice sound from this object on separate randomized timers. Start
 * creates child instances of whichever prefabs are assigned and starts one coroutine for each.
 * Pause and Resume only toggle a flag that skips plays while the timers keep running.
 */
using UnityEngine;
using System.Collections;

public class VirtualMarine : MonoBehaviour
{	
	public AudioEvent gunPrefab;
	private AudioEvent gunSound;
	public AudioEvent voicePrefab;
	private AudioEvent voiceSound;
	
	/// <summary>
	/// Shared by both coroutines. This does no harm because each one writes and reads it without
	/// yielding in between.
	/// </summary>
	private float delay = 1.0f;
	
	private bool paused;
	
	public float initialGunDelay_min;
	public float initialGunDelay_max;
	public float betweenGunDelay_min = 1.0f;
	public float betweenGunDelay_max = 1.0f;
	
	public float initialVoiceDelay_min;
	public float initialVoiceDelay_max;
	public float betweenVoiceDelay_min = 1.0f;
	public float betweenVoiceDelay_max = 1.0f;
	
	public bool loop;

	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "Audio.tif");	
	}

	void Start()
	{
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
	}
	
	IEnumerator PlayGunSound()
	{
		yield return new WaitForSeconds(Random.Range(initialGunDelay_min, initialGunDelay_max));
		
		// Runs once when loop is false. Because loop is read after each wait, clearing it ends the
		// sequence after the current wait.
		do
		{
			if (!paused && gunSound)
			{
				gunSound.Play();
			}
			
			delay = Random.Range(betweenGunDelay_min, betweenGunDelay_max);
			// Keeps at least 0.01 s between plays; a range of 0 to 0 gives a 0.01 s gap.
			delay = Mathf.Max(delay, 0.01f);
			
			yield return new WaitForSeconds(delay);
			
		} while (loop);
    }
	
	IEnumerator PlayVoiceSound()
	{
		yield return new WaitForSeconds(Random.Range(initialVoiceDelay_min, initialVoiceDelay_max));
		
		do
		{
			if (!paused && voiceSound)
			{
				voiceSound.Play();
			}
			
			delay = Random.Range(betweenVoiceDelay_min, betweenVoiceDelay_max);
			delay = Mathf.Max(delay, 0.01f);
			
			yield return new WaitForSeconds(delay);
			
		} while (loop);
	}
	
	public void Pause ()
	{
		paused = true;
	}
	
	public void Resume ()
	{
		paused = false;
	}

	void Update()
    {		
        
	}
}
