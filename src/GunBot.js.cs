/*
 * Runs a shooting bot's AI each frame: UpdatePerception first makes the player the target when a
 * short raycast reaches them, then UpdateBehavior tries attack, path following, listening and idle
 * wandering in that order and stops at the first that returns true. Attacking in turn tries a
 * timed shooting burst, then strafing while the player is inside the attack band, then charging if
 * this bot is the enemy nearest the target. Shot timing lives in the botfireTime and
 * nextbotfireTime countdowns. Hit chance comes from how far a lagging aim point,
 * targetLastPosition, trails the target.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Bot/GunBot")]
public class GunBot : BaseBot
{
	public Transform player;
	protected Transform target;
	/// <summary>
	/// Kept between AttackMove calls, so each scan starts from the previous winner; it is replaced
	/// only by an enemy strictly nearer the target, or once the stored object is destroyed.
	/// </summary>
	private Transform closest;
	
	public LayerMask layertest;
	/// <summary>
	/// Every IsPlayerVisible ray uses this mask, so the player's collider must be on one of these
	/// layers to be seen, and any other collider on them blocks sight.
	/// </summary>
	public LayerMask ListenLayerBlock;
	
	//Movement properties
	public float normalSpeed = 1.0f;
	public bool bFollowOnAwake = true;
	
	protected float RotationSpeed = 1.0f;
	
	//Listen properties
	public float listenDuration = 2.0f;
	public float listenDelay = 2.0f;
	public float listenDistance = 4.0f;
	public float scanDistance = 12.0f;

	protected float nextListenTime;
	/// <summary>
	/// Counts down from listenDuration + listenDelay; the first listenDelay seconds only wait, and
	/// scanning happens in the last listenDuration seconds.
	/// </summary>
	protected float listenTime;

	//AttackRadius for Attack
	public float attackRadius = 5.0f;
	/// <summary>
	/// Defines the band attackRadius ± thresshold: inside the outer edge the bot strafes, inside
	/// the inner edge it also backs away.
	/// </summary>
	public float attackRadiusThresshold = 1.0f;
	
	//Cover properties
	private float sidestepInterval = 2.0f;
	/// <summary>
	/// Holds -1 or +1, rerolled with forwardstepVelocity once every sidestepInterval seconds.
	/// </summary>
	private float sidestepVelocity;
	private float forwardstepVelocity;

	/// <summary>
	/// Holds the time of the next reroll, not the time of the last one.
	/// </summary>
	private float lastSidestepTime;

	//Shooting properties
	public float botfireDuration = 2.0f;
	public float botfireDelay = 2.0f;
	public float botfireInterval = 5.0f;
	public float fireAccuracy = 0.25f;
	
	protected float botfireTime;
	protected float nextbotfireTime;
	
	public float projectileDamage = 1.0f;
	public float fireRate = 0.5f;
	
	private float lastFireTime;
	
	/// <summary>
	/// A lagging aim point pulled toward the target by Time.deltaTime * fireAccuracy each frame; at
	/// 60 fps and 0.25 that closes about 0.4% of the gap per frame. The remaining gap sets
	/// FireHit's odds.
	/// </summary>
	private Vector3 targetLastPosition;
	
	// Audio properties
	public AudioEvent sndNormalPrefab;
	public AudioEvent sndExplodePrefab;
	public AudioEvent sndSpawnPrefab;
	
	// audible instances
	private AudioEvent sndNormal;
	
	//effects
	public GameObject deathExplosionPrefab;
	
	public GameObject brokenBotsBitsPrefab;
	
	public GameObject FXGunBotShotPrefab;
	protected GameObject gunShotFX;
	public GameObject gunBone;
	
	//scene specific properties
	public GameObject[] idleAreas;
	
	protected override void Awake()
	{
		base.Awake();

		if (sndNormalPrefab)
		{
			sndNormal = InstantiateAudioEvent(sndNormalPrefab) as AudioEvent;
			if (sndNormal)
			{
				sndNormal.Play();
			}
		}
	    
		if (FXGunBotShotPrefab)
		{
			// attach a new one
			Transform parent = transform;
			
			if (gunBone)
				parent = gunBone.transform;
			gunShotFX = Object.Instantiate(FXGunBotShotPrefab, parent.position, parent.rotation) as GameObject;
			gunShotFX.transform.parent = parent;
		}
		// Postpones the first burst by up to 5 seconds, and the delay differs from bot to bot.
		nextbotfireTime += Random.Range(0.0f, 5.0f);
	}
    
	protected override void Start()
	{
		if (!player)
		{
			// With no player assigned, a Player-tagged object must exist here, or reading
			// .transform on the null result throws.
			player = GameObject.FindGameObjectWithTag("Player").transform;
		}
		
		if (bFollowOnAwake)
		{
			target = player;
		}
		
		// InstantiateAudioEvent returns null when sndSpawnPrefab is unset, so the check skips
		// playback.
		AudioEvent sound = InstantiateAudioEvent(sndSpawnPrefab);
		if (sound)
			sound.Play();
	}
    
	AudioEvent InstantiateAudioEvent(AudioEvent prefab)
	{
		if (prefab)
		{
			AudioEvent obj = Object.Instantiate(prefab) as AudioEvent;
			obj.transform.parent = transform;
			
			return obj;
		}
		else
		{
			return null;
		}
	}
    
	protected override void Update()
	{
		base.Update();
		// While Backspace is held, a path to the player's current position is restarted every
		// frame.
		if (Input.GetKey(KeyCode.Backspace))
			StartPathCreation(player.position);
		
		Profiler.BeginSample("UpdatePerception()");
		UpdatePerception();
		Profiler.EndSample();
		
		Profiler.BeginSample("UpdateBehavior()");
		UpdateBehavior();
		Profiler.EndSample();
	}
	
	//Line of sight
	protected bool IsPlayerVisible(float range)
	{
		return IsPlayerVisible(transform.position, range);
	}
	
	/// <summary>
	/// The ray starts at this bot's collider center shifted as if the bot stood at position, and it
	/// aims at the player's collider center. It returns true only when the first hit within range
	/// is the player's own transform, so a hit on a child collider counts as blocked.
	/// </summary>
	protected bool IsPlayerVisible(Vector3 position, float range)
	{
		Vector3 dir;
		dir = player.collider.bounds.center - collider.bounds.center - transform.position + position;

		RaycastHit hit = new RaycastHit();
		
		if (Physics.Raycast(collider.bounds.center - transform.position + position, dir, out hit, range, ListenLayerBlock))
		{
			if (hit.collider.transform == player)
			{
				return true;
			}
		}
		
		return false;
	}

	//Deals with overall bots behaviours
	protected bool UpdatePerception()
	{
		//Test for Visibility
		if (bAlive && IsPlayerVisible(listenDistance))
		{
			target = player;
		}
		
		return true;
	}
    
	//Deals with overall bots behaviours
	protected bool UpdateBehavior()
	{
		//Am I alive?
		if (bAlive)
		{
			//Attack player
			if (AttackTarget())
			{
				return true;
			}

			//Investigate last known stimulus
			if (Investigate())
			{
				return true;
			}
			
			//Pretend to look around
			if (Listen())
			{
				return true;
			}

			//default idle move
			if (IdleMove())
			{
				return true;
			}
		}
		
		return false;
	}
	
	protected bool Investigate()
	{
		//if seeking to target
		if (FollowPath(normalSpeed))
		{
			return true;
		}
		
		return false;
	}
	
	protected bool Listen()
	{
		//If can Hear target
		if (listenTime > 0)
		{
			if (listenTime < listenDuration && IsPlayerVisible(scanDistance))
			{
				StartPathCreation(player.position);
			}
			
			listenTime -= Time.deltaTime;
			
			return true;
		}
		else
		{
			//check if interval is over
			if (Time.time >= nextListenTime)
			{
				nextListenTime = Time.time;
				listenTime = listenDuration + listenDelay;
			}
		}
		
		return false;
	}
	
	private bool IdleMove()
	{
		if (idleAreas != null && idleAreas.Length > 0 && !IsSeeking())
		{
			int area = Random.Range(0, idleAreas.Length);
			// A null slot makes this frame return false; another random slot is tried next frame.
			if (idleAreas[area])
			{
				Bounds b = idleAreas[area].collider.bounds;
				float x;
				float z;
				x = Random.Range(b.min.x, b.max.x);
				z = Random.Range(b.min.z, b.max.z);
				
				Vector3 TargetPos = new Vector3(x, b.center.y, z);
				
				StartPathCreation(TargetPos);
				
				return true;
			}
		}
		return false;
	}
    
	protected bool AttackTarget()
	{
		if (target != null)
		{
			//Shooting attack
			if (AttackShot())
			{
				return true;
			}
			
			//Random Cover
			if (SidestepMove())
			{
				return true;
			}
			
			//Charge approach
			if (AttackMove())
			{
				return true;
			}
		}

		return false;
	}
    
	//Tactical Charge Movements
	protected bool AttackMove()
	{
		//Find all enemies within visible radius
		float rad = 100.0f;
		// This bot is counted only if its own collider sits on the Enemy layer on this transform;
		// otherwise closest can never equal transform.
		Collider[]	hitColliders = Physics.OverlapSphere(target.position, rad, 1 << LayerMask.NameToLayer("Enemy"));
		
		foreach (Collider col in hitColliders)
		{
			//check the closest to player
			if (!closest || (col.transform.position - target.position).sqrMagnitude < (closest.position - target.position).sqrMagnitude)
			{
				closest = col.transform;
			}
		}
		
		//If its the closest one to the player
		if (closest == transform)
		{
			FollowTarget(target, normalSpeed);
			return true;
		}
		return false;
	}
    
	//Shooting Attacks
	protected bool AttackShot()
	{
		//fire while in field of view
		if (botfireTime > 0 && IsPlayerVisible(attackRadius + attackRadiusThresshold))
		{
			Debug.DrawLine(targetLastPosition, target.position, Color.green);
			Vector3 dir = (target.position - transform.position);
			HaltMovement(dir);
			
			targetLastPosition = Vector3.Lerp(targetLastPosition, target.position, Time.deltaTime * fireAccuracy);
			// botfireTime counts down from botfireDuration + botfireDelay: it aims for the delay,
			// then fires for the last botfireDuration seconds.
			if (botfireTime < botfireDuration)
			{
				Fire();
			}
			
			botfireTime -= Time.deltaTime;
			
			return true;
		}
		
		//decrement time to target
		else if (nextbotfireTime > 0)
		{ 
			nextbotfireTime -= Time.deltaTime;
		}
		
		//Reset and define next attack interval
		else
		{
			// With defaults this gives 2 s of aiming, 2 s of firing, then 5 s before rearming.
			botfireTime = botfireDuration+botfireDelay;
			nextbotfireTime = botfireInterval;
		}
		
		return false;
	}

	protected bool SidestepMove()
	{
		if (IsPlayerVisible(attackRadius+attackRadiusThresshold))
		{
			Vector3 vel;
			if (IsPlayerVisible(attackRadius-attackRadiusThresshold))
			{
				// The away-from-target direction, used only when inside the inner band edge.
				vel = (transform.position - target.position).normalized;
				Debug.DrawLine(transform.position, transform.position + transform.position - target.position, Color.yellow);
			}
			else
			{
				vel = Vector3.zero;    
			}
			
			//Sidestep force
			vel += GetRandomSidestepForce()*normalSpeed;
			
			//Applies force
			MoveTowards(transform.position + vel.normalized * normalSpeed, normalSpeed);
			return true;
		}
		return false;
	}
	
	protected Vector3 GetRandomSidestepForce()
	{
		//Horizontal velocity based on randomize timers
		Vector3 vel = Vector3.zero;
		if (target)
		{
			// Unit vector perpendicular to the line toward the target in the horizontal plane; its
			// sign picks the side.
			Vector3 ssPos = Vector3.Cross(target.position - transform.position, Vector3.up).normalized;
			
			if (Time.time > lastSidestepTime)
			{
				lastSidestepTime = Time.time+sidestepInterval;
				sidestepVelocity = Random.Range(0.0f, 1.0f) < 0.5 ? -1:1;
				forwardstepVelocity = Random.Range(0.0f, 1.0f) < 0.5 ? -1:1;
			}
			
			//Explore inverted sidestep direction in case of collision
			if (Physics.Linecast(transform.position, (ssPos*Mathf.Sign(sidestepVelocity))+transform.position))
			{
				sidestepVelocity *= -1;
			}
			Debug.DrawLine(transform.position, transform.position + ssPos*sidestepVelocity, Color.magenta);
			
			// Sideways is weighted 4 to 1 over forward or back, so with signs +1 and -1 the bot
			// mostly strafes while drifting away.
			vel = ssPos*4*sidestepVelocity +  (target.position - transform.position).normalized*forwardstepVelocity;
		}
		
		return vel;
	}
	
	//Cover Attacks
	
	//Pick cover spot based on sidestep direction/velocity.
	protected Vector3 GetCoverForce()
	{
		//Horizontal velocity based on randomize timers
		Vector3 vel = Vector3.zero;
		if (target)
		{
			Vector3 ssPos = Vector3.Cross(target.position - transform.position, Vector3.up).normalized;
			float sidestepSpeed = 0;
			float speed = 1;
			
			Vector3 posLeft = transform.position + ssPos * normalSpeed;
			Vector3 posRight = transform.position - ssPos * normalSpeed;
			
			// cos(πt/3) is positive for 3 s and then negative for 3 s, so the sign of speed flips
			// every 3 seconds.
			if (Mathf.Cos(Mathf.PI * Time.time/3) > 0)
			{
				speed *= -1;
			}
			
			int unwalkable = 1 << LayerMask.NameToLayer("UnWalkable");
			
			RaycastHit info = new RaycastHit();
			
			if (Physics.Linecast(transform.position, posLeft, out info, unwalkable))
			{
				// Pulls the probe point back one unit from the UnWalkable hit toward the bot.
				posLeft = info.point - (info.point - transform.position).normalized;
			}
			
			if (!IsPlayerVisible(posLeft, attackRadius*2))
			{
				// Each side from which the player can't be seen within attackRadius*2 adds its
				// sign. If both sides are hidden they cancel to zero. With normalSpeed 1 and only
				// the left hidden, the result is 4*ssPos times speed.
				sidestepSpeed += speed;
			}
			
			if (Physics.Linecast(transform.position, posRight, out info, unwalkable))
			{
				posRight = info.point - (info.point - transform.position).normalized;
			}
			
			if (!IsPlayerVisible(posRight, attackRadius*2))
			{
				sidestepSpeed -= speed;
			}
			Debug.DrawLine(transform.position, transform.position + sidestepSpeed*ssPos*normalSpeed*4, Color.cyan);
			vel = sidestepSpeed*ssPos*normalSpeed*4;
		}
		
		return vel;
	}
	
	protected void Fire()
	{
		// lastFireTime stores the earliest time of the next shot, so shots are spaced at least
		// fireRate apart.
		if (lastFireTime < Time.time)
		{
			// Misses aim the effect up to 2 units off the camera; hits aim it within 0.02.
			Vector3 accuracy = Random.onUnitSphere*2;
			if (FireHit())
			{
				// These SendMessage calls require a receiver, so the target needs TakePain,
				// PlayBulletWhiz and LockedFocus handlers or Unity logs an error.
				target.SendMessage("TakePain", projectileDamage);
				accuracy = Random.insideUnitSphere*0.02f;
			}
			else
			{
				target.SendMessage("PlayBulletWhiz");
			}
			
			target.SendMessage("LockedFocus");
			
			// tell the game FX object to activate
			if (gunShotFX)
			{
				gunShotFX.transform.LookAt(Camera.main.transform.position + accuracy);
				gunShotFX.SendMessage("OnFire"); 
			}
			
			lastFireTime = Time.time + fireRate;
		}
	}
    
	protected bool FireHit()
	{
		bool hitTarget = false;
		
		if (target)
		{
			float dist = (targetLastPosition - target.position).magnitude;
			
			// Hit chance is 1/(1+gap): a gap of 0 always hits, 1 gives 50% and 3 gives 25%.
			float thresshold = 1/(1 + dist);
			
			if (Random.Range(0.0f, 1.0f) < thresshold)
			{
				hitTarget = true;
			}
		}
		return hitTarget;
	}
    
	//If deals with some information passed from projectile
	protected override bool TakeHitInfo(HitInfo hi)
	{
		bool retval =  base.TakeHitInfo(hi);
		// Any hit makes the player the target, whatever hi holds.
		target = player;
		
		return retval;
	}
	
	protected override void SpawnDeathEffect()
	{
		if (sndExplodePrefab)
		{
			// Not parented to the bot, unlike InstantiateAudioEvent, so the sound is placed at the
			// death position only.
			AudioEvent exp = Object.Instantiate(sndExplodePrefab) as AudioEvent;
			exp.transform.position = transform.position;
		}
		
		if (deathExplosionPrefab)
		{
			// spawn an explosion effect
			GameObject o = Object.Instantiate(deathExplosionPrefab, transform.position+transform.up,  Quaternion.identity) as GameObject;
			o.SendMessage("Emit", SendMessageOptions.DontRequireReceiver);
		}
		
		if (brokenBotsBitsPrefab)
		{
			// spawn broken robot pieces if he has any
			Object.Instantiate(brokenBotsBitsPrefab, transform.position,  transform.rotation);
		}
	}
    
	protected override void OnDrawGizmosSelected()
	{	
		// Draw idle areas
		base.OnDrawGizmosSelected();
		if (idleAreas != null && idleAreas.Length > 0)
		{
			for (int i = 0; i < idleAreas.Length; i++)
			{
				// Null slots are skipped, as in IdleMove.
				if (idleAreas[i])
				{
					Bounds b = idleAreas[i].collider.bounds;
					Gizmos.color = Color.white;
					Gizmos.DrawWireCube(b.center, b.size);
				}
			}
		}
	}
}
