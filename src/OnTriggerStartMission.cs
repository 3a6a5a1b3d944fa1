using UnityEngine;

public class OnTriggerStartMission : MonoBehaviour {

	GameObject player = null;
	GameObject levelObject= null;
	
	void Start () {
		player = GameObject.FindWithTag("Player");
		
		Transform curTransform= transform;
		// Walks up the parent chain from this object; the nearest ancestor with a Level component
		// receives StartMission.
		while(!levelObject && curTransform) {
			Level level = curTransform.GetComponent<Level>();
			if(level)
				levelObject= level.gameObject;
			
			curTransform= curTransform.parent;
		}
	}

	void OnTriggerEnter(Collider other) {

		if (other == player.collider) {
			if(levelObject)
				levelObject.SendMessage("StartMission");

			// Disabling stops repeat starts, since Unity skips trigger callbacks on disabled
			// behaviours.
			this.enabled= false;
		}
	}
}
