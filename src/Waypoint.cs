using UnityEngine;

public class Waypoint : MonoBehaviour {

	public GameObject nextWaypoint;
	
	public string managerName = "WaypointManager";
	
	GameObject player;

	// Use this for initialization
	void Start () {
		player = GameObject.FindGameObjectWithTag("Player");		
		// Only the first waypoint of a chain registers at start; the rest come in as the player reaches each.
		foreach(Waypoint w in FindObjectsOfType(typeof(Waypoint)))
			if(w.nextWaypoint == gameObject) return;
		WaypointManager.instance.AddWaypoint (transform);
	}
	
	
	public void OnTriggerEnter(Collider col)
	{
		// Reaching a waypoint swaps it for the next one in the chain.
		if(gameObject.active == true && col.gameObject == player)
		{
			WaypointManager.instance.RemoveWaypoint(transform);
			if(nextWaypoint != null)
			{
				WaypointManager.instance.AddWaypoint (nextWaypoint.transform);	
			}
		}
	}
}
