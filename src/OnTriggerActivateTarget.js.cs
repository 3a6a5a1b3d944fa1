using UnityEngine;

/*
	This script calls all the receivers in targets.
	It can only be triggered by a specific collider. If this isn't specified it will use the player as trigger.
*/
public class OnTriggerActivateTarget : MonoBehaviour
{

	public Collider onlyTriggerFor;
	
	//Activates the list of targets when triggered
	public GameObject[] targets;
	public bool triggerOnce;
	
	private bool triggered;
	
	void OnTriggerEnter(Collider other)
	{
		// With triggerOnce set, entries and exits stop working after the first completed exit.
		if (!triggered || !triggerOnce)
		{
			Collider col = onlyTriggerFor;
			
			// Falls back to the tagged player's collider, looked up on every event; if none is
			// found col stays null and nothing fires.
			if (!col)
			{
				GameObject p = GameObject.FindWithTag("Player");
				
				if (p)
				{
					col = p.collider;
				}
			}
			
			if (other == col)
			{
				foreach (GameObject t in targets)
				{
					if (t)
					{
						t.SendMessage("ActivateGameObject", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (!triggered || !triggerOnce)
		{
			Collider col = onlyTriggerFor;
			
			if (!col)
			{
				GameObject p = GameObject.FindWithTag("Player");
				
				if (p)
				{
					col = p.collider;
				}
			}
			
			if (other == col)
			{
				foreach (GameObject t in targets)
				{
					if (t)
					{
						t.SendMessage("DeactivateGameObject", SendMessageOptions.DontRequireReceiver);
					}
				}
				
				// Set only on exit, so a triggerOnce zone fires one full enter/exit pair.
				triggered = true;
			}
		}
	}
}
