/*
 * On player entry, asks LevelManager to load the next level, then opens the exit door when the
 * load is reported.
 */
using UnityEngine;

public class OnTriggerLoadLevel : MonoBehaviour {

	public Door exitDoor;
	private GameObject player;
	
	void Start() {
		if(!exitDoor) {
			Debug.LogError("OnTriggerLoadLevel: No door specified. Disabling.");
			gameObject.active = false;
		} else {
			player = GameObject.FindWithTag("Player");
		}
	}
	
	void OnTriggerEnter(Collider other) {
		if(other == player.collider) {
			// Attached before LoadNextLevel is called; the handler opens the door on the first
			// reported load of any name.
			LevelManager.instance.LevelLoaded += OnLevelLoaded;		
			LevelManager.instance.LoadNextLevel();
			// Deactivating the object stops further triggers. The subscribed handler is a plain
			// delegate, so it is still called afterwards.
			gameObject.active = false;
		}
	}
	
	void OnLevelLoaded(string lvlName) {
		exitDoor.OpenDoor();
		LevelManager.instance.LevelLoaded -= OnLevelLoaded;
	}
	
}
