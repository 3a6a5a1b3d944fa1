/*
 * When a joint on this object breaks, reparents it to the nearest ancestor that has BaseBot.
 */
using UnityEngine;

public class CharacterJointDetach : MonoBehaviour {
	
	void Start () {
		
		baseBot = transform;
		while (baseBot && !baseBot.GetComponent<BaseBot>())
			baseBot = baseBot.parent;
	}
	
	void OnJointBreak() {

		if (baseBot)
			transform.parent = baseBot;
	}
	
	Transform baseBot;
}
