/*
 * Shakes this object's local position and rotation with two damped springs stepped at a fixed 0.01
 * s. Kick, which both broadcast receivers also call, displaces each spring's previous state, and
 * LateUpdate then lets the motion swing back and settle to zero.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour{

	public float pAmplitude = 0.1f; //Change these
	public float pDamping = 0.1f;   //values in
	public float pStiffness = 1000f;//inspector
	
	public float rAmplitude = 0.1f;
	public float rDamping = 0.1f;
	public float rStiffness = 1000f;
	
	float timeAccumulator = 0f;
	Vector3 pNow;
	Vector3 pLast = Vector3.zero;
	Vector3 rNow;
	Vector3 rLast = Vector3.zero;
	
	
	public void  Kick ()
{
		//Do this on heavy impacts only, though - let it
		//settle automatically
		pLast += Random.onUnitSphere * pAmplitude;
		// Clearing x keeps kicks in y and z, so x stays zero and the shake never rotates about the
		// local x axis.
		pLast.x = 0;
		rLast += Random.onUnitSphere * rAmplitude;
		rLast.x = 0;
	}
	
	
	// Broadcast event receivers
		
	
	public void  FireBroadcastEvent ()
{
		Kick();
	}
	
	public void  FireSilencerBroadcastEvent ()
{
		Kick();
	}
	
	
	//Simulation proper - performed in LateUpdate
	void  LateUpdate ()
{
		float stepDelta = .01f;
		
		Vector3 old;
		timeAccumulator += Time.deltaTime;
		// Time left over that is smaller than one step stays in the accumulator, so the springs
		// advance in equal steps whatever the frame rate.
		while(timeAccumulator > stepDelta){
			old = pNow;
			// With the defaults, k·dt² is 0.1, so the step becomes x' = 1.8x - 0.9xPrev. A kick of
			// a from rest gives -0.9a on the first step.
			pNow = (2 - pDamping) * pNow-(1 - pDamping) * pLast - pNow * pStiffness * (stepDelta*stepDelta);
			pLast = old;
			old = rNow;
			rNow = (2 - rDamping) * rNow - (1 - rDamping) * rLast - rNow * rStiffness * (stepDelta*stepDelta);
			rLast = old;
			timeAccumulator -= stepDelta;
		}
		transform.localPosition = pNow;
		transform.localRotation = Quaternion.Euler(rNow);
	}
}
