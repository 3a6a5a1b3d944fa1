using UnityEngine;

public class HandleClipping : MonoBehaviour {

	public LayerMask mask;
	public Camera mainCam;
	private float timestamp;
	
	public float distance = 0.6f;
	public float angle = 15;
	public float duration = 0.5f;

	
	// Use this for initialization
	void Start () {
	
	}

	
	// Returns a random direction around a view cone (radius = "degrees")
	private Vector3 GetGaussianRandomDirectionWithinAngle (float degrees) {
	
		float radians = degrees * Mathf.Deg2Rad;
	
		Vector3 direction;
		
		float x, y, s;
		
		// First, come up with a point inside the unit circle.
		
		do {   
	        x = Random.Range(-1f,1f);
	        y = Random.Range(-1f,1f);
	        // Points outside the unit circle are redrawn; the base 2.718 log stands in for the
	        // natural log.
	        s = x*x + y*y;
	   } while (s >= 1f);   
	      s = Mathf.Sqrt ( -2f * Mathf.Log (s, 2.718f) / s ); 
		// Then get the Gaussian random number for this point.
		direction.x = x*s/3;
	    direction.y = y*s/3;
		direction.z = 0;
		
		// Now tweak it so it becomes a direction within the desired view angle
		direction.z = 1/Mathf.Tan(radians);
		
	    return direction;
	}
	
	
	void Update () {
	
		Vector3 direction = transform.TransformDirection(GetGaussianRandomDirectionWithinAngle(angle)).normalized;

		bool raycastSuccess = Physics.Raycast(transform.position, direction, distance, mask);

		if (raycastSuccess) {
			timestamp = Time.time;
		}
		
		// Stays enabled for duration seconds after the latest hit. Since timestamp starts at 0, it
		// is also enabled for the first duration seconds.
		camera.enabled = Time.time < timestamp + duration;
	}

}
