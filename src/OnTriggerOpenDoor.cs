/*
 * Opens the assigned door when the player's collider enters this trigger and, if closeDoorOnExit
 * is set, closes it when that collider leaves; without a door, Awake deactivates the object.
 */
using UnityEngine;

public class OnTriggerOpenDoor : MonoBehaviour
{
	public Door door;
	
	GameObject player;
	
	public bool closeDoorOnExit = true;
	
	void Awake()
	{
		if(!door)
		{
			Debug.LogError ("OnTriggerOpenDoor: No door specified. Disabling");
			gameObject.active = false;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		player = GameObject.FindWithTag("Player");
	}
	
	
	void OnTriggerEnter(Collider other)
	{
		if(other == player.collider)
		{
			door.OpenDoor ();	
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if(closeDoorOnExit)
		{
			if(other == player.collider)
			{
				door.CloseDoor ();	
			}
		}	
	}
}
