/*
 * When any collider enters this trigger, moves its transform to the destination's position and
 * rotation, if a destination is set.
 */
using UnityEngine;


public class TeleporterScript :  MonoBehaviour {
	public Transform destination;
	
	public void OnTriggerEnter(Collider col)
	{
		if (destination)
		{
			Debug.Log("TriggerEnter: " + col.name);
			
			col.transform.position = destination.position;
			col.transform.rotation = destination.rotation;
		}
	}
}
