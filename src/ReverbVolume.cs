using UnityEngine;

/// <summary>
/// Apply the Reverb Volume script to a Game Object with a Box Collider that is sized and placed to correspond with the bounds of the appropriate interior spaces with which one wants to apply Reverb Tails. This Script allows the individual Audio Events within these spaces to have reverb tails. These will reverb tails will last a user-determined length after an AudioEvent stops playing. This will continue to be true when entering and leaving Reverb Volumes. The current reverb tail will continue to play until it stops finishes playing.
/// </summary>

public class ReverbVolume : MonoBehaviour {
	public bool reverbShortActive;
	public bool reverbMediumActive;
	public bool reverbLongActive;
	
	public float reverbShortVolumeModifier = 1;
	public float reverbMediumVolumeModifier = 1;
	public float reverbLongVolumeModifier = 1;
	
	public ReverbVolume targetReverbVolume;
	
	private ReverbManager reverbManager;
	
	private GameObject player;
	
	void Start()
	{
		reverbManager = ReverbManager.instance;
		// The ReverbManager instance must exist before this Start runs.
		reverbManager.reverbVolumes.Add(this);
		
		player = GameObject.FindWithTag("Player");		
	}
	
	void OnTriggerEnter(Collider other) {
		// Only the player's collider counts; other bodies entering the box are ignored.
		if (player.collider == other)
		{
			AudioEvent[] allChildAudioEvents = other.GetComponentsInChildren<AudioEvent>();
			
			foreach (AudioEvent thisAudioEvent in allChildAudioEvents)
			{
				thisAudioEvent.SetReverbState(reverbShortActive, reverbMediumActive, reverbLongActive, reverbShortVolumeModifier, reverbMediumVolumeModifier, reverbLongVolumeModifier);
				
				// With no target volume, events are aimed at this volume's own position with all
				// reverb turned off.
				if (targetReverbVolume)
				{
					thisAudioEvent.SetTargetReverbVolume(targetReverbVolume.transform.position, targetReverbVolume.reverbShortActive, targetReverbVolume.reverbMediumActive, targetReverbVolume.reverbLongActive);
				}
				else
				{
					thisAudioEvent.SetTargetReverbVolume(gameObject.transform.position, false, false, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Unregisters from the manager before destroying the component so the manager's list never
	/// holds a destroyed volume.
	/// </summary>
	public void Destroy()
	{
		reverbManager.reverbVolumes.Remove(this);
		Object.Destroy(this);
	}
}
