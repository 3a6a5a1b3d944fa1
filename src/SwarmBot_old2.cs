/*
 * Runs a self-contained bot that each frame measures its distance to the player, rages on first
 * entering chargeDistance, explodes within explodeDistance and otherwise steers toward the player
 * or the next waypoint of a path. When usePathfinding is set it asks its Seeker for a new path
 * every frame, and PathComplete installs a new point array and restarts from its first point. Hits
 * lower health by which collider was struck; the charge and head colliders kill outright. A kill
 * through the explosion collider also sends TakeRadiusDamage to nearby colliders on layer 8, so
 * other bots explode in turn.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController),typeof(Seeker))]
public class SwarmBot_old2 : MonoBehaviour {
	
	public bool usePathfinding;
	
	// States
	private enum State {Active, Rage};
	
	/// <summary>
	/// Starts as Active, the enum's first value; only Rage changes it, and never back.
	/// </summary>
	private State state;
	private GameObject player;
	private CharacterController controller;
	/// <summary>
	/// Edge flag: rage and the charge collider trigger once per entry into chargeDistance and
	/// re-arm only after the player leaves it.
	/// </summary>
	private bool charged;
	
	// Speed
	public float normalSpeed = 1f;
	public float rageSpeed = 4f;
	
	// Scale
	public float chargeDistance = 6.0f;
	public float explodeDistance = 2.0f;
	
	
	// Colliders
	public Collider chargeCollider;
	public Collider headCollider;
	public Collider explosionCollider;
	/// <summary>
	/// A hit on one of these hides that part.
	/// </summary>
	public Collider[] shootableColliders;
	
	public GameObject explosionPrefab;
	public PhysicMaterial physicMaterial;
	
	public float health = 40.0f;
	public float explosionRadius = 5.0f;
	public float explodePackDamage = 20.0f;
	
	public AudioEvent sndNormalPrefab;
	public AudioEvent sndRagePrefab;
	public AudioEvent sndExplodePrefab;
	public AudioEvent sndSpawnPrefab;
	
	private AudioEvent sndNormal;
	private AudioEvent sndRage;
	
	// Move
	private Transform target;
	private Vector3[] path;
	/// <summary>
	/// Index of the waypoint being steered to; a finished path is set to null.
	/// </summary>
	private int currentPathIndex;
	private Seeker seeker;
	
	
	private Vector3 nextWaypoint;
	public float arrivalRadius = 1.0f;
	
	void Awake() {
		player = GameObject.FindGameObjectWithTag("Player");
		controller = GetComponent<CharacterController>();
		if(physicMaterial) {
			controller.collider.sharedMaterial = physicMaterial;
		}
		sndNormal = InstantiateAudioEvent(sndNormalPrefab);
		sndRage = InstantiateAudioEvent(sndRagePrefab);
		if(sndNormal) {
			sndNormal.Play();
		}
		seeker = GetComponent<Seeker>();
		// The target stays the player; path requests go toward it.
		target = player.transform;
	}
	void Start() {
		AudioEvent snd = InstantiateAudioEvent(sndSpawnPrefab);
		if(snd) {
			snd.Play();
		}
		Collider[] colliders = GetComponentsInChildren<Collider>();
		// Stops the controller's own collider from colliding with the bot's hit-zone colliders.
		foreach(Collider c in colliders) {
			if(c != collider) {
				Physics.IgnoreCollision(collider, c);
			}
		}
	}
	private AudioEvent InstantiateAudioEvent(AudioEvent prefab) {
		if(prefab) {
			AudioEvent sndObj = Instantiate(prefab) as AudioEvent;
			sndObj.transform.parent = transform;
			return sndObj;
		}
		return null;
	}
	
	
	void Update () {
		float distance = Vector3.Distance(transform.position, player.transform.position);
		
		// Example with chargeDistance 6: at 5.9 rage fires on that frame only; once at 6 or more,
		// charged resets.
		if(distance < chargeDistance && !charged) {
			charged = true;
			if(chargeCollider) {
				chargeCollider.gameObject.active = true;
			}
			Rage();
		}
		else if(distance >= chargeDistance) {
			charged = false;
		}
		
		// Distance includes height and needs no line of sight; after Explode the path request
		// below still runs this frame.
		if(distance < explodeDistance) {
			player.SendMessage("TakePain",10);
			Explode();
		}
		else {
			UpdateMovement();
		}
		StartPathCreation();
	}
	// Switches an active bot to Rage and from the normal sound to the rage sound.
	private void Rage() {
		if(state == State.Active) {
			state = State.Rage;
			// Either sound may be missing, as Awake allows.
			if(sndNormal) {
				sndNormal.Stop();
			}
			if(sndRage) {
				sndRage.Play();
			}
		}
	}
	private void Explode() {
		if(sndExplodePrefab) {
			AudioEvent snd = Instantiate(sndExplodePrefab) as AudioEvent;
			snd.transform.position = transform.position;
		}
		CombinedParticleEmitters particleEmitter = ImpactEffectManager.instance.GetParticleEmitter(physicMaterial);
		if(particleEmitter) {
			particleEmitter.transform.position = transform.position + Vector3.up;
			particleEmitter.Emit();
		}
		// Destroy removes the bot at the end of the frame.
		Destroy(gameObject);
	}
	private void SpawnExplosionEffect() {
		GameObject exp = Instantiate(explosionPrefab, transform.position, Quaternion.identity) as GameObject;
		exp.particleEmitter.Emit();
	}
	
	/// <summary>
	/// Sent by a nearby exploding bot; explodes regardless of health.
	/// </summary>
	private void TakeRadiusDamage() {
		SpawnExplosionEffect();
		Explode();
	}
	private void TakeHitInfo(HitInfo hi) {
		// A hit rages the bot as coming near does, sounds included.
		Rage();
		// Head shots also start bullet time and leave a loose copy of the head, pushed by an
		// explosion force at the hit point and destroyed after 5 seconds.
		if(hi.hit.collider == chargeCollider) {
			health = 0;
		}
		else if(hi.hit.collider == headCollider) {
			if(TimeManager.instance) {
				TimeManager.instance.GoBulletTime();
			}
			health = 0;
			
			GameObject head = Instantiate(headCollider.gameObject, hi.hit.collider.transform.position + (Vector3.up * 0.5f), hi.hit.collider.transform.rotation) as GameObject;
			headCollider.gameObject.active = false;
			TimedDestruction timedDestruction = head.AddComponent<TimedDestruction>();
			timedDestruction.timeToDestroy = 5.0f;
			Rigidbody rigidbody = head.AddComponent<Rigidbody>();
			rigidbody.AddExplosionForce(300, hi.hit.point, 1);
			
		}
		else if (hi.hit.collider == explosionCollider) {
			// Fixed damage: with defaults of 40 health and 20 per hit, two hits kill.
			health -= explodePackDamage;
		}
		else {
			health -= hi.damage;
			foreach(Collider c in shootableColliders) {
				if(c == hi.hit.collider) {
					c.gameObject.active = false;
					break;
				}
			}
			
		}
		if(health <= 0) {
			if (hi.hit.collider == explosionCollider) {
				// Mask selects only layer index 8; the bot's own collider is skipped below.
				int AffectedLayer = 1 << 8;
				Collider[] affectedObjects = Physics.OverlapSphere(transform.position, explosionRadius, AffectedLayer);
				foreach(Collider c in affectedObjects) {
					if(c != collider) {
						c.SendMessage("TakeRadiusDamage",SendMessageOptions.DontRequireReceiver);
					}
				}
				SpawnExplosionEffect();
				
			}
			Explode();
		}
	}
	void StartPathCreation() {
		if(target && seeker && usePathfinding) {
			seeker.StartPath(transform.position, target.position);
		}
	}
	void UpdateMovement() {
		// path navigation
		if(path != null && currentPathIndex < path.Length) {
			// check if close to current next waypoint
			Vector3 diff = nextWaypoint - transform.position;
			// With arrivalRadius 1 the waypoint counts as reached inside one unit.
			if(diff.sqrMagnitude < (arrivalRadius * arrivalRadius)) {
				currentPathIndex++;
				if(currentPathIndex < path.Length) {
					nextWaypoint = path[currentPathIndex];
				} 
				else {
					// Past the last point the path is dropped and steering returns to the player.
					path = null;
				}
			}
		}
		Vector3 direction = player.transform.position - transform.position; 
		if(path != null  && currentPathIndex < path.Length) {
			direction = nextWaypoint - transform.position;
		}
		// rotate towards the target
		direction.y = 0;
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), Time.deltaTime);
		transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
		// move towards the target
		Vector3 forward = transform.TransformDirection(Vector3.forward);
		float speed = (state != State.Rage) ? normalSpeed : rageSpeed;
		// SimpleMove takes a speed in units per second and applies gravity; rageSpeed is used once
		// raged.
		controller.SimpleMove(forward * speed);
	}
	
	void DebugPath() {
		if(path != null && path.Length > 0) {
			for(int i=1;i<path.Length;i++) {
				// Draws each segment between consecutive points in red.
				Debug.DrawLine(path[i-1], path[i], Color.red);
			}
		}
	}
	/// <summary>
	/// Replaces any current path and restarts at its first point.
	/// </summary>
	public void PathComplete(Vector3[] newPoints) {
		path = newPoints;
		currentPathIndex = 0;
		nextWaypoint = path[currentPathIndex];
	}
	public void OnDrawGizmosSelected() {
		if(path != null && path.Length > 0) {
			for(int i=0;i<path.Length;i++) {
				Gizmos.color = Color.magenta;
				// Marks each waypoint with its arrival radius.
				Gizmos.DrawWireSphere(path[i], arrivalRadius);
			}
		}
	}
		
}
