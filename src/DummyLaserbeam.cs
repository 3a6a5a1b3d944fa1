using UnityEngine;


public class DummyLaserbeam : MonoBehaviour
{
	public float distance = 10.0f;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{	
		// Casts along local forward; the hit distance becomes the beam's z scale, so the mesh must
		// be one unit long on z.
		Ray ray = new Ray(transform.position, transform.forward);
		RaycastHit hit;
        if (Physics.Raycast(ray, out hit, distance))
		{
			transform.localScale = new Vector3(1,1,hit.distance);
		}
		else
		{
			// With no hit, the beam stretches to the full distance.
			transform.localScale = new Vector3(1,1,distance);
		}
	}
}
