using UnityEngine;

/*

Simple AI for Bots that are static, or can patrol a short distance, and use a gun to shoot at the player.

Two different capabilities of this script can be used, Rotation and Translation:
	Rotation allows the Bot to rotate around its Y Axis, and shoot in that direction
	Translation allows the Bot to move along its Forward Axis
*/

[RequireComponent(typeof(CharacterController))]
public class GunBot_old : MonoBehaviour
{
	public float normalSpeed = 3.0f;
	public float attackRadius = 5.0f;
	public float thresshold = 1.0f;
	
	private float currentSpeed;
	private Vector3 currentForward;
	
	private GameObject player;
	private CharacterController controller;
	
	public float patrolChangeRate = 1.0f;
	private float lastPatrolChange;
	
	public float projectileDamage = 1.0f;
	public float fireRate = 0.5f;
	
	private float lastFireTime;
	
	enum ProjectileState
	{
		None,
		Miss,
		Hit
	};
	private ProjectileState firedProjectileState;
	
	public Renderer muzzleFlash;
	public ParticleEmitter bulletTracer;
	
	private Transform focusTarget;
	
	public Collider chargeCollider;
	public Collider headCollider;
	
	/// The collider that on touch should shoot explode the robot/bot.
	public Collider[] shootableColliders;
	
	public float health = 40.0f;
	
	public GameObject explosionPrefab;
	
	public PhysicMaterial physicMaterial;
	
	// Use this for initialization
	void Awake()
	{
		controller = GetComponent<CharacterController>();
		currentSpeed = normalSpeed;
		
		if (physicMaterial)
		{
			controller.collider.sharedMaterial = physicMaterial;
		}
	}
	
	void Start()
	{
		player = GameObject.FindGameObjectWithTag("Player");
		
		Collider[] allcolliders = GetComponentsInChildren<Collider>();
		// Stops the bot's own child colliders from colliding with its controller collider.
		foreach (Collider col in allcolliders)
		{
			if (col != collider)
			{
				Physics.IgnoreCollision(collider, col);
			}
		}
		
		focusTarget = player.transform;
	}
	
	// Update is called once per frame
	void Update()
	{
		UpdateFiring();
		UpdateMovement();
		UpdateFiringEffect();
	}
	
	void Explode()
	{
		//Here try to use our particle FX pool and instantiate an explosion from there;
		CombinedParticleEmitters particle = ImpactEffectManager.instance.GetParticleEmitter(physicMaterial);
		
		if (particle)
		{
			particle.transform.position = transform.position + Vector3.up;
			particle.Emit ();
		}
		
		Destroy(gameObject);
	}
	
	//Spawn and emit the particle prefab
	void SpawnExplosionEffect()
	{
		GameObject fx = Instantiate(explosionPrefab, transform.position, Quaternion.identity) as GameObject;
		
		fx.particleEmitter.Emit();
	}
	
	void TakeRadiusDamage()
	{
		SpawnExplosionEffect();
		Explode();
	}
    
	void TakeHitInfo(HitInfo hi)
	{
		//If it hits the charge collider kill it right away
		if (hi.hit.collider == chargeCollider){
			// A hit on the charge collider kills outright and skips locational damage.
			health = 0;
		} else {//if not just tell the collider that it got hit and listen to the damage
			health -= hi.damage;
			hi.hit.collider.gameObject.SendMessage("TakeLocationalDamage", hi);
		}
		
		if (health <= 0)
		{
			Explode();
		}
	}
	
	//Firing Methods
	void UpdateFiring()
	{
		Vector3 forward = (focusTarget.position - transform.position).normalized;
		
		bool canFocus = false;
		
		float Range = 40.0f;
		RaycastHit hit = new RaycastHit();
		
		Vector3 position = bulletTracer.transform.position;
		
		//hit = player
		if (Physics.Raycast(position, focusTarget.position - position, out hit, Range))
		{
			canFocus = hit.collider.transform == focusTarget;
		}
		
		// The cosine term blocks firing for half of every 6-second cycle so the bot pauses between
		// bursts.
		if (canFocus && Mathf.Cos(Mathf.PI * Time.time/3) > 0)//Simulate missing
		{
			focusTarget.SendMessage("LockedFocus");
			
			// Shoots only once it has turned within 25 degrees of the player.
			if (Vector3.Angle(transform.forward, forward) < 25.0f)
			{
				//Fire!
				Fire();
			}
		}
	}
    
	void UpdateMovement()
	{
		Color direction = Color.blue;
		//Normalize distance considering projectile state if it will shoot attacks
		float speed = currentSpeed;
		float slerp = 1; //higher value is faster rotation
		
		float distance = (focusTarget.position-transform.position).magnitude;
		Vector3 forward = (focusTarget.position-transform.position).normalized;
		
		// Outside attackRadius ± thresshold the bot moves forward (too far) or backward (too
		// close); inside the band it strafes, keeping the side it last picked.
		if (distance > attackRadius + thresshold)
		{
			currentSpeed = normalSpeed;
			currentForward = transform.TransformDirection(Vector3.forward);
		}
		else if (distance < attackRadius - thresshold)
		{
			currentSpeed = normalSpeed;
		
			currentForward = transform.TransformDirection(-Vector3.forward);
			
			if (firedProjectileState>0)
			{
				slerp = 3.0f;
				// While a shot is active the bot stands still and turns three times faster.
				speed = 0; //Holds the movement during firing process
			}
		}
		else
		{
			direction = Color.red;
			
			//randomize move east and west to simulate free cover
			if (Time.time - lastPatrolChange > patrolChangeRate)
			{
				lastPatrolChange = Time.time;
				
				float randomside = Random.Range(-1.0f, 1.0f);
				
				// randomside in [-1, 1] also scales strafe speed, so values near 0 barely move.
				currentForward = transform.TransformDirection(Vector3.right * randomside);
			}
			
			if (firedProjectileState>0)
			{
				slerp = 3.0f;
				speed = 0; //Holds the movement during firing process
			}
		}
		
		if (forward.magnitude > 0)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(forward), Time.deltaTime*slerp);//Faces the player
			// Discards pitch and roll so the bot stays upright while facing the player.
			transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);//Just rotate on the Y axis
		}
		
		controller.SimpleMove(currentForward * speed);
		
		//Debug
		Debug.DrawRay(transform.position + transform.up,  currentForward * speed, direction);
	}
    
	void Fire()
	{
		if (focusTarget && Time.time - lastFireTime > fireRate)
		{
			firedProjectileState = ProjectileState.Miss;
			float angle = Vector3.Angle(transform.forward, focusTarget.position - transform.position);
			
			// Hit chance shrinks as the facing angle grows: at 10 degrees about 89 of 100 rolls
			// hit, at 100 or more none do.
			if (Random.Range(0,100) > angle)
			{
				firedProjectileState = ProjectileState.Hit;
				
				focusTarget.SendMessage("TakePain", projectileDamage);
				focusTarget.SendMessage("LockedFocus");
			}
			
			lastFireTime = Time.time;
		}
	}
	
	void UpdateFiringEffect()
	{
		if (firedProjectileState>0)
		{
			if (muzzleFlash)
			{
				muzzleFlash.enabled = true;
				muzzleFlash.transform.localRotation = Quaternion.AngleAxis(Random.value * 360, Vector3.forward);
			}
			if (bulletTracer)
			{
				bulletTracer.Emit();
			}
		}
		else
		{
			if (muzzleFlash)
			{
				muzzleFlash.enabled = false;
			}
		}
		

		// The flash and tracer stay on for fireRate seconds after each shot, then the state
		// resets.
		if (Time.time - lastFireTime > fireRate)
		{
			firedProjectileState = ProjectileState.None;
		}
	}
}
