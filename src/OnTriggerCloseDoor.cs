/*
 * Closes the assigned door when the player's collider enters this trigger; with no door assigned,
 * Awake deactivates the whole object.
 */
using UnityEngine;

public class OnTriggerCloseDoor : MonoBehaviour
{
	public Door door;
	
	GameObject player;
	
	void Awake()
	{
		if(!door)
		{
			Debug.LogError ("OnTriggerCloseDoor: No door specified. Disabling");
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
			door.CloseDoor ();	
		}
	}
}
