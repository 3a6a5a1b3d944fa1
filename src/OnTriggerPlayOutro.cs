/*
 * On the player's first entry, spawns the outro sound prefab and runs a coroutine that waits until
 * the sound stops playing.
 */
using UnityEngine;
using System.Collections;

public class OnTriggerPlayOutro : MonoBehaviour {

	public AudioEvent outroPrefab;
	
	private GameObject player;
	private bool triggered;
	private GameObject outro;
	
	void Start() {
		player = GameObject.FindWithTag("Player");
	}
	
	void OnTriggerEnter(Collider other) {
		if(other == player.collider && !triggered) {
			triggered = true;
			StartCoroutine(PlayOutro());		
		}
	}
	
	IEnumerator PlayOutro() {
		outro = Instantiate(outroPrefab.gameObject) as GameObject;
		AudioEvent outroSnd = outro.GetComponent<AudioEvent>();
		// The first IsPlaying check comes one frame after spawning.
		yield return null;
		
		while(outroSnd.IsPlaying()) {
			yield return null;
		}
	}
	
}
