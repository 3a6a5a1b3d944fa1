using UnityEngine;

public class EMPCameraShake : MonoBehaviour {

	public float pAmplitude = 0.3f;
	public float pDamping = 0.1f;
	public float pStiffness = 300;
	
	public float rAmplitude = 2.0f;
	public float rDamping = 0.1f;
	public float rStiffness = 1100;
	
	float timeAccumulator = 0;
	Vector3 pNow;
	Vector3 pLast = Vector3.zero;
	Vector3 rNow;
	Vector3 rLast = Vector3.zero;
	
	public void EMPShake () {
		//Do this on heavy impacts only, though - let it
		//settle automatically
		pLast += Random.onUnitSphere * pAmplitude;
		pLast.x = 0;
		rLast += Random.onUnitSphere * rAmplitude;
		rLast.x = 0;
	}

	/// <summary>
	/// Uses fixed magnitudes equal to the field defaults, so changing the amplitudes in the
	/// inspector only affects EMPShake.
	/// </summary>
	public void Kick() {
		// Do this on heavy impacts only, though - let it
		// settle automatically
		pLast += Random.onUnitSphere * 0.3f;
		pLast.x = 0;
		rLast += Random.onUnitSphere * 2.0f;
		rLast.x = 0;
	}

	//Simulation proper - performed in LateUpdate
	void LateUpdate() {
		float stepDelta = .01f;
		
		Vector3 old;
		timeAccumulator += Time.deltaTime;
		while (timeAccumulator > stepDelta) {
			old = pNow;
			// The step equals now + (1 - damping) * (now - last), minus a spring pull. With
			// damping 0.1 it keeps 0.9 of the velocity; stiffness 300 pulls back 0.03 of pNow per
			// step.
			pNow = (2 - pDamping) * pNow - (1 - pDamping) * pLast - pNow * pStiffness * (stepDelta * stepDelta);
			pLast = old;
			old = rNow;
			rNow = (2 - rDamping) * rNow - (1 - rDamping) * rLast - rNow * rStiffness * (stepDelta * stepDelta);
			rLast = old;
			timeAccumulator -= stepDelta;
		}
		transform.localPosition = pNow;
		transform.localRotation = Quaternion.Euler(rNow);
	}
}
