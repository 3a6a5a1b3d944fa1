/*
 * Drives a character from keyboard axes and switches it between animated and ragdoll modes. Start
 * caches the motor, leg animator and child colliders, then forces animated mode. Each Update
 * passes input to the motor, and key 1 flips between StartRagdoll, which hands child bodies to
 * physics, and StopRagdoll, which reverses it.
 */
using UnityEngine;

[RequireComponent (typeof (CharacterController))]
public class IMC : MonoBehaviour
{
    private CharacterMotor motor;
  
	Collider[] ragdollparts;
	public LegAnimator leganim;
	
	/// <summary>
	/// Starts false, matching the StopRagdoll call in Start.
	/// </summary>
	bool bIsRagdoll ;

	void StartRagdoll()
	{
		animation.enabled = false;
		leganim.enabled = false;
		animation.animatePhysics = false;
		
		foreach(Collider c in ragdollparts)
		{
			// Skips null entries and this object's own collider, which GetComponentsInChildren
			// also returns.
			if (c && c != collider)
			{
				c.gameObject.rigidbody.isKinematic = false;
				c.gameObject.rigidbody.useGravity = true;
				c.gameObject.rigidbody.detectCollisions = true;
			}
		}
	}
	void StopRagdoll()
	{
		animation.enabled = true;
		leganim.enabled = true;
		animation.animatePhysics = false;
		
		foreach(Collider c in ragdollparts)
		{
			if (c && c != collider)
			{
				c.gameObject.rigidbody.isKinematic = true;
				c.gameObject.rigidbody.useGravity = false;
				c.gameObject.rigidbody.detectCollisions = false;
			}
		}
	}
  	void Start()
    {
    	leganim = transform.GetComponent<LegAnimator>();
        motor = GetComponent<CharacterMotor>();
		ragdollparts = transform.GetComponentsInChildren<Collider>();
		StopRagdoll();
    }
 
	void FixedUpdate()
	{
	}

    void  Update ()
    {
    	Vector3 vDir = new Vector3(Input.GetAxis("Horizontal") ,0, Input.GetAxis("Vertical"));
        // Converts local input axes into a world-space direction for the motor.
        motor.movement.desiredMovementDirection = transform.TransformDirection(vDir); 
        
        
		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			if (bIsRagdoll)
				StopRagdoll();
			else
				StartRagdoll();
			
			bIsRagdoll = !bIsRagdoll;
			
		}

	}
	
	void LateUpdate()
	{
	}
}
