/*
 * On Start, detaches the object, gives it a five-second TimedDestruction and a new Rigidbody, then
 * pushes it with an explosion force.
 */
using UnityEngine;

public class BrokenBotFX : MonoBehaviour
{
	public float explosionForce = 300;
	public float explosionRadius = 2;
	
	public Vector3 offset = Vector3.up;
	
	void Start ()
	{
		// The origin lies exactly one unit from the object, against the rotated offset.
		Vector3 explosionOrigin = transform.position - transform.TransformDirection(offset).normalized;
		transform.parent = null;
		
		TimedDestruction td = gameObject.AddComponent<TimedDestruction>();
		td.timeToDestroy = 5;
		
		Rigidbody rb = gameObject.AddComponent<Rigidbody>();
		rb.AddExplosionForce(explosionForce, explosionOrigin, explosionRadius);
	}
	
	void Update ()
	{
	}
}
