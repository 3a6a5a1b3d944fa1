/*
 * Keeps the light on only while the player is closer than distance, checked every frame. The
 * component disables itself at Start when nothing is tagged Player.
 */
using UnityEngine;

public class ToggleLightDistance : MonoBehaviour {
	#region Fields
	public float distance = 30.0f;
	
	Transform playerTransform;
	#endregion
	
	#region Unity Overrides
	void Start() {
		
		GameObject player = GameObject.FindWithTag("Player");
		
		if (player)
			playerTransform = player.transform;
		else
			enabled = false;
	}
	
	void Update() {
		
		light.enabled = Vector3.Distance(transform.position, playerTransform.position) < distance;
	}
	#endregion
}
