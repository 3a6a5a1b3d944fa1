/*
 * Each frame multiplies the original local scale per axis by one plus dimension times a sine wave;
 * defaults swing it between 1x and 3x.
 */
using UnityEngine;

public class SinusodialResize : MonoBehaviour
{
	Vector3 orgScale;	
	public float amplitude = 1;
	public float offset = 1;
	
	public float timeScale = 1;
	
	public Vector3 dimension = Vector3.one;
	void Awake()
	{
		orgScale = transform.localScale;
	}
	
	void Update()
	{
		float newScale = offset + amplitude*Mathf.Sin(Time.time * timeScale);
		transform.localScale = Vector3.Scale (orgScale, Vector3.one+dimension*newScale);
	}
	
}
