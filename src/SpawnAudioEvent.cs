using UnityEngine;

/// <summary>
/// The Spawn Audio Event Script facilitates the instanting of the audio objects (Audio Events) via the game proximity. When the player is within a given range, the AudioEvent is spawned and has its "MaxDistance" (within the editor) determine how loud the sound is heard from the position of the Spawn Audio Event. For instance, for a party in a skyscraper, when standing outside, one would want to hear faint music of the party. The AudioEvent respects this MaxDistance when spawning its behavior, in this case a control to fade up or down a music volume (although one could do other behavior with other types of audio). This is all done by design; as all AudioEvent spawns are controlled by the level designer only, the level designer has total control over where AudioEvents will spawn from, at what volume they will be heard, etc.
/// </summary>
public class SpawnAudioEvent : MonoBehaviour
{	
	public AudioEvent A_AudioPrefab;
	/// <summary>
	/// One instance exists per player visit: created on entering the sphere and destroyed on
	/// leaving it.
	/// </summary>
	private AudioEvent A_Sound;
	
	private GameObject player;
	
	void Start()
	{
		player = GameObject.FindWithTag("Player");
		
		// The trigger sphere is sized to the prefab's maxDistance, so the sound spawns exactly
		// where it first becomes audible. A_AudioPrefab must be set here even though the enter
		// check tests it.
		gameObject.AddComponent("SphereCollider");
		gameObject.GetComponent<SphereCollider>().radius = A_AudioPrefab.maxDistance;
		gameObject.GetComponent<SphereCollider>().isTrigger = true;
		// The trigger is kept on the Ignore Raycast layer so it does not block raycasts.
		gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
	}
	
	void Update()
    {		
        
	}
	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "Audio.tif");	
	}
	
	void OnTriggerEnter(Collider other)
	{		
		if (player.collider == other && A_AudioPrefab)
		{
			A_Sound = Instantiate(A_AudioPrefab) as AudioEvent;
			A_Sound.transform.parent = transform;
			// Placed at the spawner's centre so distance falloff is measured from this point.
			A_Sound.transform.localPosition = Vector3.zero;
			A_Sound.Play();
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (player.collider == other && A_Sound)
		{
			// A_Sound keeps the last instance after it is destroyed, so this check relies on
			// Unity's destroyed-object comparison.
			A_Sound.Destroy();
		}
	}
}
