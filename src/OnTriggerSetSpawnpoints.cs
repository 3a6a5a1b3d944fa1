/*
 * Tells an ancestor's SetSpawnpoints to use this trigger's spawn point list whenever the player
 * enters.
 */
using UnityEngine;

public class OnTriggerSetSpawnpoints : MonoBehaviour {

	public SpawnPoint[] spawnPoints;
	private GameObject player;

	void Start() {
		player = GameObject.FindWithTag("Player");
	}
	
	void OnTriggerEnter(Collider other) {
		if(player.collider == other) {
			// Passes itself so the receiver reads spawnPoints from this component.
			SendMessageUpwards("SetSpawnpoints", this);
		}
	}
	
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.green;
		// In the editor, draws a green line and a 1-unit wire sphere for each assigned spawn
		// point; null entries are skipped.
		foreach(SpawnPoint sp in spawnPoints) {
			if(sp != null) {
				Gizmos.DrawLine(this.transform.position, sp.transform.position);
		        Gizmos.DrawWireSphere (sp.transform.position, 1f);
			}
		}
	}
}
