/*
 * Gates a door on the user's access type. On the player's first entry a coroutine plays a checking
 * sound and waits for it to end plus one second. It then polls UserManager every frame until
 * access is allowed. Next come a one-second pause, the granted sound, half a second more, and the
 * door opening.
 */
using UnityEngine;
using System.Collections;

public class OnTriggerCheckAccessRestriction : MonoBehaviour {

	public Door accessDoor;
	public UserManager.EUserType accessType = UserManager.EUserType.Registered;
	public AudioEvent sndCheckingAccess;
	public AudioEvent sndAccessGranted;
	
	private GameObject player;
	private bool triggered;
	
	
	
	
	void Start() {
		if(sndCheckingAccess == null || sndAccessGranted == null) {
			Debug.Log("Must define all sounds, disabling..");
			enabled = false;
		} else {
			player = GameObject.FindWithTag("Player");
		}
	}
	
	
		
	void OnTriggerEnter(Collider other) {
		if(!triggered && player.collider == other) {
			StartCoroutine(CheckAccessRestriction());
			triggered = true;
		}
	}
	
	
	IEnumerator CheckAccessRestriction() {
		GameObject saraCheckingAccessGO = Instantiate(sndCheckingAccess.gameObject) as GameObject;
		AudioEvent saraCheckingSnd = saraCheckingAccessGO.GetComponent<AudioEvent>();
		
		do {
			yield return null;
		} while(saraCheckingSnd.IsPlaying());
		
		yield return new WaitForSeconds(1.0f);
		
		
		
		bool showAccessScreen = false;
		while(!UserManager.instance.CheckUserAccess(accessType)) {
			// The access screen is shown once, on the first failed check; if access is already
			// allowed it never appears.
			if(!showAccessScreen) {
				GameManager.instance.ShowAccessRestriction(accessType);
				showAccessScreen = true;
			}
			yield return null;
		}
		
		
		yield return new WaitForSeconds(1.0f);
		Instantiate(sndAccessGranted.gameObject);
		yield return new WaitForSeconds(0.5f);
		accessDoor.OpenDoor();
	}
	
	
	
}
