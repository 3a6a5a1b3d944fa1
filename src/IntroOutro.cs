/*
 * Plays a voice line chosen by the current difficulty the first time the player enters this
 * trigger. Start reads LevelManager's LoopedAround flag to pick intro or outro. The intro path
 * opens the exit door and spawns the intro sound at once. The outro path runs a coroutine that
 * waits for its sound to end, pauses one second, then calls GameManager's outro sequence.
 */
using UnityEngine;
using System.Collections;

public class IntroOutro : MonoBehaviour {

	public Door exitDoor;
	public AudioEvent easyIntroSound;
	public AudioEvent mediumIntroSound;
	public AudioEvent hardIntroSound;
	public AudioEvent easyOutroSound;
	public AudioEvent mediumOutroSound;
	public AudioEvent hardOutroSound;

	
	private GameObject player;
	/// <summary>
	/// Read only in Start, so a change to LoopedAround after the level starts does not switch the
	/// mode.
	/// </summary>
	private bool outro;
	private bool triggered;
	
	
	void Start() {
		if(!exitDoor) {
			Debug.LogError("IntroOutro: No door specified. Disabling.");
			gameObject.active = false;
		} else {
			player = GameObject.FindWithTag("Player");
			outro = LevelManager.instance.LoopedAround;
		}
	}
	
	void OnTriggerEnter(Collider other) {
		// The triggered flag lets only the first player entry count; other colliders are ignored.
		if(!triggered && other == player.collider) {			
			triggered = true;
			if(outro) {				
				StartCoroutine(PlayOutro());
			} else {
				PlayIntro();
			}
		}
	}
	
	IEnumerator PlayOutro() {
		GameManager.Difficulty difficulty = GameManager.instance.CurDifficulty;		
		
		AudioEvent sndPrefab = null;
		if(difficulty == GameManager.Difficulty.Easy) {
			sndPrefab = easyOutroSound;
		} else if(difficulty == GameManager.Difficulty.Medium) {
			sndPrefab = mediumOutroSound;
		} else if(difficulty == GameManager.Difficulty.Hard) {
			sndPrefab = hardOutroSound;
		}		
		
		// If the difficulty matches none of the three cases, no sound plays and PlayOutroSequence
		// is never reached.
		if(sndPrefab != null) {
			GameObject outroGO = Instantiate(sndPrefab.gameObject) as GameObject;			
			AudioEvent outroSnd = outroGO.GetComponent<AudioEvent>();			
			// The do-while yields one frame before the first IsPlaying check.
			do {
				yield return null;
			} while(outroSnd.IsPlaying());
			yield return new WaitForSeconds(1.0f);
			GameManager.instance.PlayOutroSequence();			
		}
	}
	
	void PlayIntro() {
		exitDoor.OpenDoor();
		
		GameManager.Difficulty difficulty = GameManager.instance.CurDifficulty;
		
		AudioEvent sndPrefab = null;
		if(difficulty == GameManager.Difficulty.Easy) {
			sndPrefab = easyIntroSound;
		} else if(difficulty == GameManager.Difficulty.Medium) {
			sndPrefab = mediumIntroSound;
		} else if(difficulty == GameManager.Difficulty.Hard) {
			sndPrefab = hardIntroSound;
		}
		
		if(sndPrefab != null) {
			Instantiate(sndPrefab.gameObject);
		}
	}
	
	
}
