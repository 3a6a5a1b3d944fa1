/*
 * Each frame, moves this object to the followed transform's position on just the axes whose flags
 * are set, and copies its yaw while keeping its own pitch and roll.
 */
using UnityEngine;

public class FollowTransform:MonoBehaviour
{
	public Transform follow;

	//Position
	public bool x, y, z;
	
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (follow)
		{
			float x_Pos;
			float y_Pos;
			float z_Pos;
			
			x_Pos = transform.position.x;
			y_Pos = transform.position.y;
			z_Pos = transform.position.z;
			
			// With x and z set, self at (0,1,0) and target at (5,2,9) gives (5,1,9).
			if (x)	x_Pos	= follow.transform.position.x;
			if (y)	y_Pos	= follow.transform.position.y;
			if (z)	z_Pos	= follow.transform.position.z;
			
			transform.position = new Vector3(x_Pos, y_Pos, z_Pos);
			
			//Rotation

			Quaternion b = follow.transform.rotation;
			Vector3 followRotation = b.eulerAngles;

			Vector3 c = transform.rotation.eulerAngles;

			transform.rotation = Quaternion.Euler(c.x, followRotation.y, c.z);
		}
	}
}
