/*
 * Waits for the enter door's first close, then opens the exit door when LevelManager reports a
 * level whose name equals levelName. Loads with other names are ignored and it keeps listening.
 */
using UnityEngine;

public class OnDoorClosedLoadLevel : MonoBehaviour {

	public Door enterDoor;
	public Door exitDoor;
	public string levelName;
		
	void Start() {
		if(enterDoor && exitDoor) {
			enterDoor.OnDoorClosed += OnDoorClosed;	
		} else {
			Debug.LogError("OnDoorClosedLoadLevel: Both doors has to be specified. Disabling.");
			gameObject.active = false;
		}
	}
		
	void OnDoorClosed() {
		LevelManager.instance.LevelLoaded += OnLevelLoaded;
		// Detaching here makes only the first close count.
		enterDoor.OnDoorClosed -= OnDoorClosed;
	}
	
	void OnLevelLoaded(string lvlName) {
		if(levelName == lvlName) {
			exitDoor.OpenDoor();
			LevelManager.instance.LevelLoaded -= OnLevelLoaded;
		}
	}
}
