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

		// Unity sends trigger callbacks to disabled behaviours too, so the enabled flag is checked
		// here to stop repeat starts.
		if (enabled && other == player.collider) {
			if(levelObject)
				levelObject.SendMessage("StartMission");

			this.enabled= false;
		}
	}
}
