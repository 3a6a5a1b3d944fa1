/*
 * On start, moves the object tagged Player to this object's position and rotation.
 */
using UnityEngine;

public class EriksPlayerCheckpoint : MonoBehaviour 
{
	
	void Start () 
	{
		Transform player = GameObject.FindGameObjectWithTag("Player").transform;
		player.position = this.transform.position;
		player.rotation = this.transform.rotation;
		
	}
}
