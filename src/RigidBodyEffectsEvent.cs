/*
 * Plays an impact sound and particle effect at most once, on this rigidbody's first collision.
 */
using UnityEngine;

public class RigidBodyEffectsEvent : MonoBehaviour {
	
	public float minPlayVelocity = 0.1f;
	public LayerMask collisionLayer;
	public AudioEvent fallEventSoundPrefab;
	
	public GameObject particlePrefab;
	
	bool bHasPlayed =  false;
	void OnCollisionEnter (Collision col) {
		if(!bHasPlayed) {
			// The first collision uses up the single chance even when it is too slow or on a layer
			// outside collisionLayer.
			bHasPlayed = true;
			
			if(rigidbody.velocity.sqrMagnitude > minPlayVelocity*minPlayVelocity &&  (1<<col.gameObject.layer & collisionLayer) != 0) {
				if(fallEventSoundPrefab) {
					AudioEvent sndEvent = Instantiate(fallEventSoundPrefab) as AudioEvent;
					sndEvent.transform.position = transform.position;	
				}
				
				//the particle
				if(particlePrefab) {
					// The particle sits at the first contact point, turned so its up axis follows
					// the contact normal.
					ContactPoint contact = col.contacts[0];
					Quaternion rotation= Quaternion.FromToRotation(Vector3.up, contact.normal);
					Vector3 position = contact.point;
					
					GameObject particle = Instantiate(particlePrefab, position, rotation) as GameObject;
					particle.SendMessage("Emit",SendMessageOptions.DontRequireReceiver );
				}
				
			}
		}
	}
}
