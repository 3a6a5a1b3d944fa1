/*
 * Toggles a game object when the player enters this trigger.
 */
using UnityEngine;

public class OnTriggerActivateObject : MonoBehaviour {

	public GameObject activateGameObject;
	public bool activate = true;
	public bool triggerOnce = true;
	
	private GameObject player;
	private bool triggered;
	
	void Start () {
		player = GameObject.FindWithTag("Player");
		// Starts the object in the opposite state, so activate true hides it until entry.
		activateGameObject.SetActiveRecursively(!activate);
	}
	
	void OnTriggerEnter(Collider other) {
		// With triggerOnce off, every player entry applies the state again.
		if (!triggerOnce || !triggered) {
			if(other == player.collider) {
				activateGameObject.SetActiveRecursively(activate);
				triggered = true;
			}
		}
	}
}
