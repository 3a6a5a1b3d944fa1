/*
 * Purges LevelManager's levels the first time the given door closes, then stops listening to that
 * door.
 */
using UnityEngine;

public class OnDoorClosedPurgeLevels : MonoBehaviour {

	public Door door;
	
	void Start() {
		if(door) {
			door.OnDoorClosed += OnDoorClosed;
		} else {
			Debug.LogError("OnDoorClosedPurgeLevels: A door has to be specified. Disabling.");
			gameObject.active = false;
		}
	}
	
	void OnDoorClosed() {
		LevelManager.instance.PurgeLevels();	
		door.OnDoorClosed -= OnDoorClosed;
	}
		
}
