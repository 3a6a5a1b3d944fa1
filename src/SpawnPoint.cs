/*
 * Tags its object as a spawn point and draws an editor icon.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
	void Awake()
	{
		gameObject.tag = "Spawnpoint";
	}
	
	void OnDrawGizmos() 
	{
		Gizmos.DrawIcon(transform.position, "Spawnpoint.tif");
    }
}
