/*
 * Tracks whether the player's collider is inside this trigger and raises PlayerTriggered with the
 * new state on every enter or exit, so listeners can react without polling.
 */
using UnityEngine;

public class PlayerInsideTrigger : MonoBehaviour {

	public delegate void PlayerTriggeredHandler(PlayerInsideTrigger sender, bool entered);
	public event PlayerTriggeredHandler PlayerTriggered;
	
	private bool playerInside = false;
	public bool PlayerInside
	{
		get { return playerInside; }
	}
	
	private GameObject player = null;
	
	void Start () 
	{
		player = GameObject.FindWithTag("Player");
	}
	
	void OnTriggerEnter(Collider other) 
	{
		if (player.collider == other)
		{
			SetPlayerInside(true);
		}
	}
	
	void OnTriggerExit(Collider other) 
	{
		if (player.collider == other)
		{
			SetPlayerInside(false);
		}
	}
	
	private void SetPlayerInside(bool entered)
	{
		playerInside = entered;
	
		// The null check skips raising the event when nothing is subscribed.
		if (PlayerTriggered!= null)
			PlayerTriggered(this, playerInside);
	}
}
