/*
 * Each frame sets local rotation to the starting Euler angles plus a per-axis sine wave, so each
 * axis swings up to amplitude degrees either way at its own timeScale.
 */
using UnityEngine;

public class SinusodialRotation : MonoBehaviour
{
	public Vector3 amplitude = Vector3.one;
	public Vector3 timeScale = Vector3.one;
	
	private Vector3 initialRot;
	void Start ()
	{
		initialRot = transform.localRotation.eulerAngles;
	}
	
	void Update ()
	{
		Vector3 newRot = new Vector3(	Mathf.Sin(Time.time * timeScale.x) * amplitude.x,
										Mathf.Sin(Time.time * timeScale.y) * amplitude.y,
										Mathf.Sin(Time.time * timeScale.z) * amplitude.z);
		transform.localRotation = Quaternion.Euler (initialRot+newRot);
	}
	
	float rndNum (float numRange)
	{
		return Random.Range(-1.0f*numRange,numRange);
	}
}
