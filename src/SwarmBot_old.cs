/*
 * Drives a bot that picks one behavior per frame by priority: attack a target, follow a path,
 * listen for the player, or wander to random points inside a bounds object. Perception sets the
 * target once a raycast toward the player reaches it within listenDistance, and being hit does the
 * same. With a target, the bot explodes when close, rage-charges inside chargeDistance and
 * otherwise walks toward it. Movement, pathing and death come from BaseBot.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Bot/TestBot")]
public class Swarmbot_old : BaseBot 
{
	public GameObject deathExplosionPrefab;
	public GameObject brokenBotsBitsPrefab;
	
	protected float RotationSpeed=1;
	
	/// <summary>
	/// Set by RageCharge and TakeHitInfo and never cleared here, so once raged the bot keeps
	/// charging at rageSpeed at any distance.
	/// </summary>
	protected bool bRaged;
	public Transform player;
	
	protected Transform target;
	protected float nextListenTime;
	/// <summary>
	/// Seconds left in the current listen window; while positive, Listen takes the frame.
	/// </summary>
	protected float listenTime;
	protected Vector3 idleDirection;
	
	public float normalSpeed = 1.0f;
	public float rageSpeed = 4.0f;
	
	public PhysicMaterial physicMaterial;
	
	public bool bChaseOnAwake = true;
	
	public float chargeDistance = 6.0f;
	public float listenDuration = 2.0f;
	public float listenDelay = 2.0f;
	public float listenDistance = 4.0f;
	public float scanDistance = 12.0f;
	public float explodeDistance = 2.0f;
	
	public AudioEvent sndNormalPrefab;
	public AudioEvent sndRagePrefab;
	public AudioEvent sndExplodePrefab;
	public AudioEvent sndSpawnPrefab;
	
	private AudioEvent sndNormal;
	private AudioEvent sndRage;
	
	protected override void Awake() {
		base.Awake();
		sndNormal = InstantiateAudioEvent(sndNormalPrefab);
		sndRage = InstantiateAudioEvent(sndRagePrefab);
		if(sndNormal) {
			sndNormal.Play();
		}
	}
	protected override void Start() {
		// Falls back to the object tagged "Player" when none is assigned.
		if(!player) {
			player = GameObject.FindGameObjectWithTag("Player").transform;
		}
		if(bChaseOnAwake) {
			target = player;
		}
		AudioEvent snd = InstantiateAudioEvent(sndSpawnPrefab);
		if(snd) {
			snd.Play();
		}
		idleDirection = transform.forward;
	}
	/// <summary>
	/// Returns null for an unassigned prefab, so callers test before playing; parenting keeps the
	/// sound on the bot.
	/// </summary>
	private AudioEvent InstantiateAudioEvent(AudioEvent prefab) {
		if(prefab) {
			AudioEvent sndObj = Instantiate(prefab) as AudioEvent;
			sndObj.transform.parent = transform;
			return sndObj;
		}
		return null;
	}
	
	protected override void Update() {
		if(Input.GetKey(KeyCode.Backspace)) {
			StartPathCreation(player.position);
		}
		
		Profiler.BeginSample("UpdatePerception()");
		UpdatePerception();
		Profiler.EndSample();
		
		
		Profiler.BeginSample("UpdateBehavior()");
		UpdateBehavior();
		Profiler.EndSample();
	}
	
	/// <summary>
	/// True only if the first collider the ray meets is the player itself, so anything in between
	/// blocks detection, e.g. player 3 units away with range 4 and a clear line gives true.
	/// </summary>
	protected bool IsPlayerWithinRange(float range) {
		Vector3 direction = player.position - transform.position;
		RaycastHit hit;
		if(Physics.Raycast(transform.position, direction, out hit, range) && 
			hit.collider.transform == player) {
				return true;
		}
		return false;
	}
	
	protected bool UpdatePerception() {
		if(IsPlayerWithinRange(listenDistance)) {
			target = player;
		}
		return true;
	}
	
	/// <summary>
	/// The first behavior to return true wins the frame; AttackMove always returns true, so with a
	/// target set the lower behaviors never run.
	/// </summary>
	protected bool UpdateBehavior() {
		if(bAlive) {
			if(AttackTarget()){ 
				return true;
			}
			if(Investigate()) {
				return true;
			}
			if(Listen()){
				return true;
			}			
			if(IdleMove()) {
				return true;
			}
		}
		return false;
	}
	
	protected bool Investigate() {
		if(FollowPath(normalSpeed)) {
			animation.Play("charge_a");
			return true;
		}
		return false;
	}
	
	protected bool Listen(){
		if(listenTime > 0) {
			animation.Play("patrol");
			// With defaults of 2 and 2 the window starts at 4: while listenTime is above 2 only
			// the patrol animation plays, and below 2 each frame with the player visible within
			// scanDistance restarts a path to them.
			if(listenTime < listenDuration && IsPlayerWithinRange(scanDistance)) {
				StartPathCreation(player.position);
			}
			listenTime -= Time.deltaTime;
			return true;
		}
		// Arms a new window but returns false, so the lower behaviors still run this frame.
		if(Time.time >= nextListenTime) {
			nextListenTime = Time.time;
			listenTime = listenDuration + listenDelay;
		}
		return false;		
	}
	
	public GameObject boundsObject;
	
	private bool IdleMove() {
		if(boundsObject) {
			Bounds bounds = boundsObject.collider.bounds;
			
			float x;
			float z;
			// Picks a point on the bounds' horizontal plane at its center height.
			x=Random.Range(bounds.min.x,bounds.max.x);
			z=Random.Range(bounds.min.z,bounds.max.z);
			
			Vector3 randomPointInBounds =
			new Vector3(
				x,
				bounds.center.y,
				z);
			
			StartPathCreation(randomPointInBounds);
			
			return true;
		}
		return false;
	}
	
	protected bool AttackTarget() {
		if(target) {
			// Checked before the charge so a close bot explodes rather than charging.
			if(UpdateProximityExplosion()) {
				return true;
			}
			if(RageCharge()) {
				return true;
			}
			if(AttackMove()) {
				return true;
			}
		}
		return false;
	}
	
	protected bool AttackMove() {
		MoveTowards(target.position, normalSpeed);
		return true;
	}
	
	protected bool RageCharge() {
		animation.Play("attack");
		Vector3 distance = target.position - transform.position;
		// Squared compare avoids a square root: chargeDistance 6 means under 36.
		if(bRaged || distance.sqrMagnitude < (chargeDistance * chargeDistance)) {
			bRaged = true;
			MoveTowards(target.position, rageSpeed);
			// Either sound may be missing, as Awake allows.
			if(sndNormal) {
				sndNormal.Stop();
			}
			if(sndRage) {
				sndRage.LoopPlay();
			}
			return true;
		}
		return false;
	}
	
	protected bool UpdateProximityExplosion() {
		Vector3 distance = target.position - transform.position;
		if(distance.sqrMagnitude < (explodeDistance * explodeDistance)) {
			// Deals 10 pain to the target, then the bot dies as exploded.
			target.SendMessage("TakePain", 10);
			Explode();
			return true;
		}
		return false;
	}
	
	protected void Explode() {
		SpawnExplosionEffect();
		Death(null, DeathType.Exploded);
	}
	protected override bool TakeHitInfo(HitInfo hi) {
		bool bRes = base.TakeHitInfo(hi);
		// Any hit aims the bot at the player and rages it for the next frame.
		target = player;
		bRaged = true;
		return bRes;
	}
	private void SpawnExplosionEffect() {
		if(sndExplodePrefab) {
			AudioEvent snd = Instantiate(sndExplodePrefab) as AudioEvent;
			snd.transform.position = transform.position;
		}
		if(physicMaterial) {
			// The emitter is picked by the bot's physic material and placed one unit up.
			CombinedParticleEmitters particleEmitter = ImpactEffectManager.instance.GetParticleEmitter(physicMaterial);
			if(particleEmitter) {
				particleEmitter.transform.position = transform.position + Vector3.up;
				particleEmitter.Emit();
			}
		}
	}
	
	protected override void SpawnDeathEffect() {
		if(sndExplodePrefab) {
			AudioEvent snd = Instantiate(sndExplodePrefab) as AudioEvent;
			snd.transform.position = transform.position;
		}
		if(deathExplosionPrefab) {
			GameObject obj = Instantiate(deathExplosionPrefab, 
				transform.position + transform.up, Quaternion.identity) as GameObject;
			// Particles are emitted only if the spawned object has an emitter.
			if(obj.particleEmitter) {
				obj.particleEmitter.Emit();
			}
		}
		if(brokenBotsBitsPrefab) {
			Instantiate(brokenBotsBitsPrefab,transform.position ,transform.rotation );
		}
	}
	
	/// <summary>
	/// Shows the wander bounds in the editor when selected.
	/// </summary>
	protected override void OnDrawGizmosSelected() {
		base.OnDrawGizmosSelected();
		if(boundsObject) {
			Bounds bounds = boundsObject.collider.bounds;
			Gizmos.DrawWireCube(bounds.center, bounds.size);
		}
	}
}
