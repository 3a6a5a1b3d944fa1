/*
 * Tags its object as a checkpoint, gives it a 2-unit trigger sphere, and reports to LevelManager
 * each time the player's collider enters.
 */
using UnityEngine;

public class PlayerCheckpoint : MonoBehaviour {
	
	GameObject player = null;
	
	void Awake() {
		gameObject.tag = "Checkpoint";
		gameObject.layer = 2; // IgnoreRaycast
		
		SphereCollider triggerCollider = gameObject.AddComponent<SphereCollider>();
		triggerCollider.radius = 2.0f;
		triggerCollider.isTrigger = true;
	}
	
	void Start () {
		player = GameObject.FindWithTag("Player");
	}
	
	void OnTriggerEnter(Collider other) {
		if (other == player.collider)
		{
			LevelManager.instance.CheckpointTriggered(this);
		}
	}
}
