using UnityEngine;

/// <summary>
/// Apply this script to Game Objects that have Box Colliders placed in environments where there is an background atmospheric that inplies a certain level of ambience, but should only be applied to the player when inside the specified area.
/// </summary>
public class RoomTone : MonoBehaviour
{
	public AudioEvent roomTonePrefab;
	
	private AudioEvent roomToneSound;
	
	private GameObject player;
	
	void Start()
	{
		// The player is looked up only when a prefab is set; with no prefab the triggers do
		// nothing because roomToneSound stays null.
		if (roomTonePrefab)
		{
			roomToneSound = Instantiate(roomTonePrefab) as AudioEvent;
			roomToneSound.transform.parent = transform;
			player = GameObject.FindWithTag("Player");
		}
	}
	
	void OnTriggerEnter(Collider other)  // handling for when the player enters the AreaBoundary
	{
		if (roomToneSound && player.collider == other)
		{
			roomToneSound.Play();
			// The tone is started before fading in so the fade applies to a playing sound.
			roomToneSound.EventFadeIn();
		}
	}
	
	void OnTriggerExit(Collider other) // handling for when the player leaves the AreaBoundary
	{
		if (roomToneSound && player.collider == other)
		{
			// Leaving fades the tone out before stopping it rather than cutting it off.
			roomToneSound.EventFadeOutAndStop();
		}
	}
	
	void Update()
	{
		
	}
}
