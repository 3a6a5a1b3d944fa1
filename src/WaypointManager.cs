/*
 * Holds a scene-wide list of waypoint transforms reached through a lazily found singleton. Start
 * launches a coroutine that prunes destroyed entries every two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaypointManager : MonoBehaviour {
	
	// Singleton
	private static WaypointManager s_Instance = null;
	public static WaypointManager instance { 
		get {
			if (s_Instance == null) {
				s_Instance = FindObjectOfType(typeof(WaypointManager)) as WaypointManager;
			}
			return s_Instance;
		}
	}
	
	public List<Transform> waypoints; 
	
	void Start () {
		StartCoroutine(DeleteNullWaypoints());
	}
	
	public void  AddWaypoint ( Transform transform  ) {
		// Ignores duplicates, so each transform appears once.
		if (!waypoints.Contains(transform))
			waypoints.Add(transform);
	}
	
	public void  RemoveWaypoint ( Transform transform  ) {
		waypoints.Remove(transform);
	}
	
	// The delay isn't that important, so it checks every two seconds
	IEnumerator  DeleteNullWaypoints ()
	{
		while(true)
		{
			// Iterates backwards so that RemoveAt does not shift entries that have not been
			// checked yet.
			for(int i=waypoints.Count-1; i>=0; i--)
			{
				if(waypoints[i]==null)
					waypoints.RemoveAt(i);
			}
			
			yield return new WaitForSeconds(2);
		}
	}
		
}
