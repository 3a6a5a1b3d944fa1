using UnityEngine;
/// <summary>
/// The Sound Stage can be attached to Box Colliders that delineate the boundaries of level or sub-level "areas", sometimes determined this way by visual transitions like Portals. Entering the area plays its sounds, fading in those that start at zero volume; leaving the area fades them out and stops them.
/// </summary>
public class SoundStage : MonoBehaviour
{	
	public AudioEvent[] soundStageSounds;

	void Start()
	{		
		
	}
	
	void OnTriggerEnter(Collider other)
	{
		// Any collider entering or leaving triggers the sounds, not just the player.
		if (soundStageSounds.Length > 0)
		{
			foreach (AudioEvent thisSoundStageSound in soundStageSounds)
			{
				thisSoundStageSound.Play();
				// Only sounds set to start at zero volume are faded in; the others start at their
				// normal level.
				if (thisSoundStageSound.volumeStartZero)
				{
					thisSoundStageSound.EventFadeIn();
				}
			}
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (soundStageSounds.Length > 0)
		{
			foreach (AudioEvent thisSoundStageSound in soundStageSounds)
			{
				thisSoundStageSound.EventFadeOutAndStop();
			}
		}
	}
	
	void Update()
	{
		
	}
}
