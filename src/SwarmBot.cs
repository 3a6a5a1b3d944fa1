/*
 * Controls a melee swarm bot built on BaseBot. Each frame it retires finished additive attack and
 * hit layers, updates perception, then runs one behaviour chosen by a fixed priority. The order is
 * EMP stun first; with a valid target it tries EMP detonation, melee, rage charge and following;
 * without one it tries path following, listening and idle wandering around patrol objects.
 * Perception, hits and Start share the target field, and charging or any hit latches bRaged. An
 * EMP-charged bot counts down once in melee range, then damages the target, stuns and damages
 * nearby enemy-layer bots, weakens ragdoll joints and dies.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Bot/SwarmBot")]

public class SwarmBot : BaseBot
{
	// Movement parameters
	protected float RotationSpeed = 10.0f;
	public float normalSpeed = 1.0f;    
	public float rageSpeed = 4.0f;
	public bool bFollowOnAwake = true; 
	public float chargeDistance = 20.0f;
	public float listenDuration = 2.0f;
	public float listenDelay = 2.0f;
	public float listenDistance = 4.0f;
	public float seeDistance = 16.0f;
	public float seeAngle = 60.0f;
	public float scanDistance = 12.0f;
	public GameObject deathFXPrefab;

	public GameObject deathColliderFXPrefab;

	/// <summary>
	/// Set by RageCharge or by any hit and never cleared in this class, so a raged bot keeps
	/// charging at rageSpeed.
	/// </summary>
	protected bool bRaged = false;
	
	// Melee parameters
	public float meleeDistance = 3.0f;
	/// <summary>
	/// Width of the band inside meleeDistance where the bot still closes in. With 3 and 1 it moves
	/// while 2 to 3 units away and halts when closer.
	/// </summary>
	public float meleeThresshold = 1.0f;
	public float meleeDamage = 5.0f;

	// Target
	public Transform player;
	protected Transform target;
	protected IMController playerController;
	
	// Listen (investigate last target sighting) 
	protected float nextListenTime = 0.0f;
	/// <summary>
	/// Seconds left in the current listen period. The first listenDelay seconds of it pass without
	/// scanning.
	/// </summary>
	protected float listenTime = 0.0f;
	
	// Shield
	public Transform[] shieldLocation;
	public GameObject shieldPrefab;
	
	// EMP
	public GameObject empFXPrefab;
	public float empRadius = 10.0f;
	public float empDebuffDuration = 2.0f;
	public float EMPTimeCharge = 4.0f;
	/// <summary>
	/// Zero until the target first comes within meleeDistance while charged. It then holds the
	/// Time.time at which the EMP detonates.
	/// </summary>
	float EMPChargedTimer = 0.0f;
	public bool bEMPCharged = false;
	public Collider empCollider = null;
	public float EMPDamage = 40.0f;
	public float EMPPlayerShootMod = 0.5f;
	private bool bEMPExploded = false;
	public float empExplosionFxForce = 600.0f;
	public float empExplosionFxSize = 4.0f;
	public Vector3 empExplosionFxOffset = Vector3.zero;
	public float empExplosionFxUpdrift = 0.7f;
	/// <summary>
	/// Time.time until which an EMP stun keeps the bot halted. EMPStruck sets it.
	/// </summary>
	float empDBTime = 0.0f; //debuff

	// Temporary animation array
	protected AnimationState attackA;
	protected AnimationState attackB;
	protected AnimationState attackC;
	protected AnimationState attackD;
	
	protected AnimationState hitreactionA;
	protected AnimationState hitreactionB;
	protected AnimationState hitreactionC;
	
	// Audio events
	public AudioEvent sndSpawnPrefab;
	
	// Sound timings
	private float timeBetweenFs = 0.5f;
	/// <summary>
	/// Time of the last footstep message. With timeBetweenFs 0.5, footsteps go out at most twice a
	/// second.
	/// </summary>
	private float lastPlayedFs = 0.0f;
	
	// Patrol targets
	public List<Transform> patrolObjects;

	// Defines the origin of VFX spawns - defaults to the abdomen
	public GameObject botCenter;
	
	// Setup references
	override protected void Awake ()
	{
		// Additive layers are set up first. Upgrades may then replace shieldPrefab before
		// AddShields reads it, and base.Awake runs last.
		initAdditiveAnim(ref attackA, "attack_a_copy", false);
		initAdditiveAnim(ref attackB, "attack_b_copy", false);
		initAdditiveAnim(ref attackC, "attack_c_copy", false);
		initAdditiveAnim(ref attackD, "attack_d_copy", false);

		initAdditiveAnim (ref hitreactionA, "hit_reaction_a", false);
		initAdditiveAnim (ref hitreactionB, "hit_reaction_b", false);
		initAdditiveAnim (ref hitreactionC, "hit_reaction_c", false);

		// Apply upgrades
		ApplyUpgrades();
		
		// Add shields
		AddShields();
		
		base.Awake();
	}
	
	private void ApplyUpgrades()
	{
		// Without a difficulty manager, or without an upgrade for this botType, the inspector
		// values stand.
		if (BotDifficultyManager.instance != null)
		{
			BotDifficultyManager.BotUpgrade upgrade = BotDifficultyManager.instance.GetBotUpgrade(botType);
			if (upgrade != null)
			{
				// Upgrades override only with positive values; a zero or negative field keeps the
				// current value. A null shield keeps the current prefab.
				health = (upgrade.health > 0) ? upgrade.health : health;
				meleeDamage = (upgrade.meleeDamage > 0) ? upgrade.meleeDamage : meleeDamage;
				normalSpeed = (upgrade.normalSpeed > 0) ? upgrade.normalSpeed : normalSpeed;
				rageSpeed = (upgrade.rageSpeed > 0) ? upgrade.rageSpeed : rageSpeed;

				EMPDamage = (upgrade.empDamage > 0) ? upgrade.empDamage : EMPDamage;
				empRadius = (upgrade.empRadius > 0) ? upgrade.empRadius : empRadius;
					
				if (upgrade.shield)
				{
					shieldPrefab = upgrade.shield;
				}
			}
		}
	}
	
	private void AddShields()
	{
		if (shieldPrefab)
		{
			// Apply shield
			GameObject shieldObject = Instantiate (shieldPrefab, transform.position, transform.rotation) as GameObject;
			// Set shield transform
			int index = Mathf.Min (shieldObject.transform.childCount, shieldLocation.Length);
			// Child i of the new container pairs with shieldLocation[i]. Walking down from the
			// last index keeps lower indices valid while reparenting removes children. Children
			// beyond min(childCount, locations) are destroyed together with the container.
			for (int i = index - 1; i >= 0; --i)
			{
				// For each shield
				if (shieldLocation[i])
					shieldObject.transform.GetChild (i).parent = shieldLocation[i];		// ...assign proper equipment position
				else
					Destroy (shieldObject.transform.GetChild (i).gameObject);			// ...remove unnecessary equipment
			}
			// Remove the emptied container
			Destroy (shieldObject);
		}
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		// Base initializations
		base.Start();
		
		// Starting the footstep clock now delays the first footstep by timeBetweenFs.
		lastPlayedFs = Time.time;
		
		// Find player target
		if (!player)
		{
			GameObject obj = GameObject.FindGameObjectWithTag("Player");
			if (obj)
			{
				player = obj.transform;
			}
		}
		if (player)
		{
			playerController = player.GetComponent<IMController>();
		}
		
		// Add player to the 'patrol points'
		if (bFollowOnAwake && player)
		{
			// The player also becomes a patrol object, so idle wandering can pick spots around the
			// player.
			target = player;
			patrolObjects.Add(player);
		}
	}
	
	/// <summary>
	/// Returns a copy of prefab parented to this bot, or null when prefab is null.
	/// </summary>
	AudioEvent InstantiateAudioEvent(AudioEvent prefab)
	{
		if (prefab)
		{
			AudioEvent audioEvent = Instantiate (prefab) as AudioEvent;
			audioEvent.transform.parent = transform;
			return audioEvent;
		}
		
		return null;
	}
	
	protected override void Update()
	{
		// Base updates
		base.Update();
		
		// Remove temporary animations
		UpdateAttackAnim();
		UpdateHitreactionAnim();
		
		// Perception runs before behaviour, so this frame's decisions use the freshly assigned
		// target.
		UpdatePerception();
		
		Profiler.BeginSample("UpdateBehavior()");
		UpdateBehavior();
		Profiler.EndSample();
	}
	
	/// <summary>
	/// An attack layer is switched off once normalizedTime passes 1, after one full play. That
	/// frees StarAttackAnim to start another.
	/// </summary>
	void UpdateAttackAnim()
	{
		if (attackA.normalizedTime > 1.0f)
			attackA.enabled = false;
		
		if (attackB.normalizedTime > 1.0f)
			attackB.enabled = false;
		
		if (attackC.normalizedTime > 1.0f)
			attackC.enabled = false;
		
		if (attackD.normalizedTime > 1.0f)
			attackD.enabled = false;
	}
	
	void UpdateHitreactionAnim()
	{
		if (hitreactionA && hitreactionA.normalizedTime > 1.0f)
			hitreactionA.enabled = false;
		
		if (hitreactionB && hitreactionB.normalizedTime > 1.0f)
			hitreactionB.enabled = false;
		
		if (hitreactionC && hitreactionC.normalizedTime > 1.0f)
			hitreactionC.enabled = false;
	}
	
	/// <summary>
	/// A ray from this collider's center toward the player's collider center must hit the player's
	/// own transform first, within range. Any collider in between therefore blocks it.
	/// </summary>
	protected bool IsPlayerWithinRange(float range)
	{
		// Is player is within the range
		if (player)
		{
			Vector3 rayDirection;
			RaycastHit hit;
			rayDirection = player.collider.bounds.center - collider.bounds.center;

			if (Physics.Raycast(collider.bounds.center, rayDirection, out hit, range))
			{
				if (hit.collider.transform == player)
				{
					return true;
				}
			}
		}

		return false;
	}
	
	protected bool IsPlayerWithinRange(float range, float angle)
	{
		// Is player within cone in front of the Bot
		if (player)
		{
			Vector3 toTarget = (player.position - transform.position).normalized;
			Vector3 forwardVector = transform.forward;
			
			// With seeAngle 60, cos is 0.5, so the player must lie within 60 degrees of forward (a
			// 120-degree cone) before the ray check runs.
			if (Mathf.Cos (Mathf.Deg2Rad * angle) <= Vector3.Dot(toTarget, forwardVector))
			{
				return IsPlayerWithinRange(range);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// False when there is no target, or when the target is the player and its IMController reports
	/// it dead. Any other existing target counts as valid.
	/// </summary>
	protected bool IsTargetValid()
	{
		// Is target valid
		if (target)
		{
			// Follow player
			if (target == player && playerController && !playerController.IsAlive)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		return false;
	}
	
	protected bool UpdatePerception()
	{
		// Update perception
		if (bAlive)
		{
			// Hear the player
			if (IsPlayerWithinRange(listenDistance))
			{
				// Hearing within listenDistance needs no facing, and sight is tried only if
				// hearing fails. Neither branch clears target, so a player who is lost stays the
				// target.
				target = player;
			}
			// See the player
			else
			if (IsPlayerWithinRange(seeDistance, seeAngle))
			{
				target = player;
			}

			if (target)
			{
				// Vector from bot to target; a negative dot with the target's forward means the
				// target faces the bot, so the bot is in front of the target.
				Vector3 localToTarget = target.position - transform.position;
				float similarity = Vector3.Dot(localToTarget.normalized, target.forward);
				
				// With meleeDistance 3, the target is sent LockedFocus when closer than 6 units
				// and facing the bot.
				if ((localToTarget.magnitude < meleeDistance*2.0f) &&
					(similarity < 0))
				{
					target.SendMessage("LockedFocus");
				}
			}
		}

		return true;
	}

	protected bool UpdateBehavior()
	{
		// Update behavior
		if (bAlive)
		{
			// Each step returns true when it takes control for this frame. Later steps run only
			// when earlier ones decline.
			if (EMPDebuffed())
				return true;

			if (AttackTarget())
				return true;
			
			if (Investigate())
				return true;
			
			if (Listen())
				return true;
			
			if (IdleMove())
				return true;
		}
		
		return false;
	}

	protected bool EMPDebuffed()
	{
		Profiler.BeginSample("AttackMove()");

		// Stand still while stunned by an EMP
		if (empDBTime > Time.time)
		{
			// While the stun lasts, every other behaviour is skipped.
			HaltMovement();

			Profiler.EndSample();
			return true;
		}

		Profiler.EndSample();
		
		return false;
	}
	
	protected bool Investigate()
	{
		// Delegates to FollowPath at normalSpeed. When that returns true, Listen and IdleMove are
		// skipped.
		Profiler.BeginSample("Investigate()");

		// If Path is Created then follow
		if (FollowPath(normalSpeed))
		{
			Profiler.EndSample();
			return true;
		}
		Profiler.EndSample();

		return false;
	}
	
	protected bool Listen ()
	{
		Profiler.BeginSample("Investigate()");
		
		// Stop to listen and play idle animation while waiting
		if (listenTime > 0.0f)
		{
			// Look at target if can
			if ((listenTime < listenDuration) && IsPlayerWithinRange(scanDistance))
			{
				// Example with listenDelay 2 and listenDuration 2: listenTime starts at 4, and the
				// first 2 seconds only wait. During the last 2 seconds, each frame with a clear
				// ray to the player within scanDistance starts a path to the player.
				StartPathCreation(player.position);
			}

			listenTime -= Time.deltaTime;
			
			if (Time.time - lastPlayedFs > timeBetweenFs)
			{
				BroadcastMessage("PlayWalkFootsteps", SendMessageOptions.DontRequireReceiver);
				lastPlayedFs = Time.time;
			}

			Profiler.EndSample();
			return true;
		}
		else
		// Listen
		if (Time.time >= nextListenTime)
		{
			// nextListenTime is set to now, so once a listen period runs out the next call starts
			// a new one. That restarting call returns false, letting IdleMove run that frame.
			nextListenTime = Time.time;
			listenTime = listenDuration + listenDelay;
		}

		Profiler.EndSample();

		return false;
	}
		
	bool IdleMove()
	{
		Profiler.BeginSample("IdleMove()");
		
		// Idle wander
		if (patrolObjects != null && 
			patrolObjects.Count > 0 &&
			!IsSeeking())
		{
			// Integer Random.Range excludes its upper bound, so every index in the list can be
			// chosen.
			int patrolPoint = Random.Range(0, patrolObjects.Count);
			
			Vector3 worldDirection = Random.insideUnitCircle;
			// x comes from one insideUnitCircle sample and z from another, each within -1..1. The
			// destination therefore lies in a square of half-width arrivalRadius around the patrol
			// object.
			Vector3 localDirection = new Vector3(worldDirection.x, 0.0f, Random.insideUnitCircle.y);
			Vector3 destination = localDirection * arrivalRadius + patrolObjects[patrolPoint].position;

			StartPathCreation(destination);

			Profiler.EndSample();
			return true;
		}

		Profiler.EndSample();

		return false;
	}
	
	protected bool AttackTarget()
	{
		// Act upon target
		if (IsTargetValid())  
		{
			if (EMPAttack())
				return true;
			
			if (CloseAttack())
				return true;

			if (RageCharge())
				return true;
			
			// AttackMove always returns true. With a valid target, AttackTarget therefore always
			// claims the frame, and the lower-priority behaviours do not run.
			if (AttackMove())
				return true;
		}

		return false;
	}
	
	protected bool AttackMove()
	{
		Profiler.BeginSample("AttackMove()");
		
		FollowTarget(target, normalSpeed);
		
		if (Time.time - lastPlayedFs > timeBetweenFs)
		{
			BroadcastMessage("PlayWalkFootsteps", SendMessageOptions.DontRequireReceiver);
			lastPlayedFs = Time.time;
		}

		Profiler.EndSample();

		return true;
	}
	
	protected bool RageCharge()
	{
		Profiler.BeginSample("RageCharge()");
		
		// Rage charge at target
		Vector3 toTarget  = target.position - transform.position;
		
		// Distances are compared squared: with chargeDistance 20, rage starts when closer than 20
		// units (400 squared). Once bRaged is set, distance no longer matters.
		if (bRaged || (toTarget.sqrMagnitude < (chargeDistance * chargeDistance)))
		{
			bRaged = true;
			if ( FollowTarget(target, rageSpeed) )
			{
				// When FollowTarget returns true, the bot also pushes toward a point rageSpeed
				// units along the straight line to the target.
				Vector3 chargePoint = transform.position + (target.position - transform.position).normalized * rageSpeed;
				MoveTowards(chargePoint, rageSpeed);
			}

			if (Time.time - lastPlayedFs > timeBetweenFs)
			{
				BroadcastMessage("PlayRunFootsteps", SendMessageOptions.DontRequireReceiver);
				lastPlayedFs = Time.time;
			}

			Profiler.EndSample();

			return true;
		}

		Profiler.EndSample();

		return false;
	}
	
	protected bool EMPAttack()
	{
		Profiler.BeginSample("EMPAttack()");
		
		// EMP close target
		Vector3 toTarget = target.position - transform.position;
		
		// Only an EMP-charged bot within meleeDistance enters here. It approaches or halts as in
		// CloseAttack while the detonation timer runs.
		if (bEMPCharged && (toTarget.sqrMagnitude < (meleeDistance * meleeDistance)))
		{
			// Move to target if outside 'close range'
			if (toTarget.sqrMagnitude > ((meleeDistance - meleeThresshold) * (meleeDistance - meleeThresshold)))
			{
				Vector3 chargePoint = transform.position + (target.position - transform.position).normalized * rageSpeed;
				MoveTowards(chargePoint, rageSpeed);
			}
			// Ready to EMP
			else
			{
				HaltMovement(toTarget);
			}
			
			// The timer is not cleared when the target leaves range. If the target comes back
			// after the deadline, the bot detonates on the first frame back.
			if (EMPChargedTimer > 0.0f && Time.time > EMPChargedTimer)
			{
				// Core explosion
				target.SendMessage("TakePain", EMPDamage * (1.0f - EMPPlayerShootMod));
				
				// The target takes EMPDamage times (1 - EMPPlayerShootMod) here, plus EMPDamage
				// times EMPPlayerShootMod in EMPExplosion when that ray check passes. With 40 and
				// 0.5 that is 20 plus 20.
				EMPExplosion();
				
				Death(null, DeathType.Exploded);
			}
			else
			if (EMPChargedTimer == 0.0f)
			{
				// Starting from zero, += sets the deadline to now plus EMPTimeCharge, for example
				// 4 seconds.
				EMPChargedTimer += Time.time + EMPTimeCharge;
			}

			Profiler.EndSample();
			return true;
		}

		Profiler.EndSample();

		return false;
	}
		
	protected bool CloseAttack()
	{
		Profiler.BeginSample("CloseAttack()");
		
		// Melee close target
		Vector3 toTarget  = target.position - transform.position;
		
		// Comparisons use squared distances, so no square root is needed.
		if (toTarget.sqrMagnitude < (meleeDistance * meleeDistance))
		{
			// Move to target if outside 'close range'
			if (toTarget.sqrMagnitude > ((meleeDistance - meleeThresshold) * (meleeDistance - meleeThresshold)))
			{
				Vector3 chargePoint = transform.position + (target.position - transform.position).normalized * rageSpeed;
				MoveTowards(chargePoint, rageSpeed);
			}
			// Ready to attack
			else
			{
				HaltMovement( target.position - transform.position);
			}
			
			// This runs on every frame in range, but StarAttackAnim starts a new attack only when
			// none is playing.
			StarAttackAnim();

			Profiler.EndSample();
			return true;
		}

		Profiler.EndSample();

		return false;
	}
	
	void StarAttackAnim()
	{
		resetStuckDetection();
		
		if (!attackA.enabled && 
			!attackB.enabled && 
			!attackC.enabled && 
			!attackD.enabled)
		{
			//initiating arms movement...
			int pick = Random.Range(0,4);
			// Random.Range(0,4) on ints yields 0 to 3, one value per attack layer, each with its
			// own sound message.
			if (pick == 0)
			{
				attackA.enabled = true;
				attackA.normalizedTime = 0.0f;
				BroadcastMessage("PlayBotAttackA", SendMessageOptions.DontRequireReceiver);
			}
			else
			if (pick == 1)
			{
				attackB.enabled = true;
				attackB.normalizedTime = 0.0f;
				BroadcastMessage("PlayBotAttackB", SendMessageOptions.DontRequireReceiver);
			}
			else
			if (pick == 2)
			{
				attackC.enabled = true;
				attackC.normalizedTime = 0.0f;
				BroadcastMessage("PlayBotAttackC", SendMessageOptions.DontRequireReceiver);
			}
			else
			if (pick == 3)
			{
				attackD.enabled = true;
				attackD.normalizedTime = 0.0f;
				BroadcastMessage("PlayBotAttackD", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	protected void MeleeTarget()
	{
		// Transfer damage to target
		if (target)
		{
			Vector3 toTarget = target.position - transform.position;

			// Distance is checked again when damage lands, so a target that stepped out of
			// meleeDistance during the swing takes no pain.
			if (toTarget.magnitude < meleeDistance)
			{
				target.SendMessage("TakePain", meleeDamage);
				target.BroadcastMessage("EMPShake");
			}
		}
	}
	
	protected override bool TakeHitInfo(HitInfo hi)
	{
		bool bValidHit = base.TakeHitInfo(hi);

		// Apply hit reaction animation to make it additive
		if (!hitreactionA.enabled ||
			!hitreactionB.enabled ||
			!hitreactionC.enabled)
		{
			// Up to five tries to pick an animation that is not already playing
			int iterations = 0;
			// Random picks can repeat, so even with one layer free, all five tries may miss it and
			// no reaction plays.
			AnimationState hitanimation = null;
			while (hitanimation == null &&
			       iterations++ < 5)
			{
				int pick = Random.Range(0,3);
				if (pick == 0)
				{
					if (!hitreactionA.enabled)
						hitanimation = hitreactionA;
				}
				else
				if (pick == 1)
				{
					if (!hitreactionB.enabled)
						hitanimation = hitreactionB;
				}
				else
				{
					if (!hitreactionC.enabled)
						hitanimation = hitreactionC;
				}
			}
			
			if (hitanimation)
			{
				hitanimation.enabled = true;
				hitanimation.normalizedTime = 0.0f;		// Reset to beginning
			}
		}
		
		// Aggress Player
		target = player;
		// Any hit, valid or not, latches rage after the target has been set to the player.
		bRaged = true;
		
		// Hit info
		if (bValidHit)
		{
			// EMP
			if (bEMPCharged && (hi.hit.collider == empCollider))
			{
				// A shot on a charged bot's EMP collider sets off the EMP. The bot is not killed
				// in this method.
				EMPExplosion ();
			}
			// Core
			else
			{
				if (deathColliderFXPrefab)
				{
					Quaternion hitorientation = Quaternion.identity;
					// LookRotation needs a non-zero direction. A zero hit normal, as in the
					// default RaycastHit that EMPExplosion sends, keeps the identity rotation.
					if (hi.hit.normal != Vector3.zero)
					{
						hitorientation = Quaternion.LookRotation(hi.hit.normal);
					}
					GameObject collisionObject = Instantiate(deathColliderFXPrefab, hi.hit.point, hitorientation) as GameObject;
					// Trigger the effect
					collisionObject.SendMessage("Emit", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		
		return bValidHit;
	}
	
	protected void EMPExplosion()
	{
		BroadcastMessage ("PlayExplodeSound");

		// ApplyRagdollDeathForce reads this flag to add the blast force.
		bEMPExploded = true;

		// Debilitate attached ragdoll joints
		foreach (Collider col in ragdollparts)
		{
			CharacterJoint joint = (col.gameObject.transform.parent).GetComponent<CharacterJoint>();
			if (joint)
			{
				// Integer Random.Range excludes its max. The spine joint breaks outright with
				// chance 1 in 5, and thighs and upper arms get weak limits with chance 1 in 3
				// each. Any joint but the head may then get 0..1 limits with chance 1 in 10,
				// overriding earlier ones.
				if (joint.gameObject.name == "Base HumanSpine3" && Random.Range(0, 5) == 0)
				{
					joint.breakForce = 0.0f;
					joint.breakTorque = 0.0f;
				}
				if (joint.gameObject.name == "Base HumanLThigh" && Random.Range(0, 3) == 0)
				{
					joint.breakForce = Random.Range(0.0f, 0.5f);
					joint.breakTorque = Random.Range(0.0f, 0.5f);
				}
				if (joint.gameObject.name == "Base HumanRThigh" && Random.Range(0, 3) == 0)
				{
					joint.breakForce = Random.Range(0.0f, 0.5f);
					joint.breakTorque = Random.Range(0.0f, 0.5f);
				}
				if (joint.gameObject.name == "Base HumanLUpperarm" && Random.Range(0, 3) == 0)
				{
					joint.breakForce = Random.Range(0.0f, 0.5f);
					joint.breakTorque = Random.Range(0.0f, 0.5f);
				}
				if (joint.gameObject.name == "Base HumanRUpperarm" && Random.Range(0, 3) == 0)
				{
					joint.breakForce = Random.Range(0.0f, 0.5f);
					joint.breakTorque = Random.Range(0.0f, 0.5f);
				}
				
				if (joint.gameObject.name != "Base HumanHead" && Random.Range(0, 10) == 0)
				{
					joint.breakForce = Random.Range(0.0f, 1.0f);
					joint.breakTorque = Random.Range(0.0f, 1.0f);
				}
			}
		}
		
		// Check EMP range
		LayerMask lm = 1 << LayerMask.NameToLayer("Enemy");
		// The mask is one bit at the Enemy layer index, so only colliders on that layer are
		// gathered. The bot's own mainCollider is skipped.
		Collider[] cols = Physics.OverlapSphere(transform.position, empRadius, lm);
		foreach (Collider col in cols)
		{
			if (col != mainCollider)
			{
				// Debilitate & damage (unless attacker)
				col.transform.parent.SendMessage("EMPStruck", empDebuffDuration, SendMessageOptions.DontRequireReceiver);
				
				// Damage other Bots that are not attacker
				RaycastHit xhit = new RaycastHit();
				// Messages go to each collider's parent. The push direction runs from this bot's
				// center (botCenter, or else one unit up from the pivot) to that parent, paired
				// with an empty RaycastHit and EMPDamage.
				Vector3 normal = (col.transform.parent.position - (botCenter ? botCenter.transform.position : transform.position + transform.up)).normalized;
				HitInfo hi = new HitInfo(xhit, normal, EMPDamage, EMPDamage, gameObject);
				col.transform.parent.SendMessage("TakeHitInfo", hi, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// Damage player if in range
		if (IsPlayerWithinRange(empRadius))
		{
			// Gated on a clear ray to the player within empRadius, so cover spares the target this
			// share.
			target.SendMessage("TakePain", EMPDamage * EMPPlayerShootMod);
			target.BroadcastMessage("EMPShake");
		}

		// EMP VFX
		if (empFXPrefab)
		{
			Vector3 instPosition = transform.position + transform.up;
			if (botCenter)
				instPosition = botCenter.transform.position;
			
			GameObject fx = Instantiate(empFXPrefab, instPosition, Quaternion.identity) as GameObject;
			fx.SendMessage("Emit", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	override protected void ApplyRagdollDeathForce()
	{
		// Base ApplyRagdollDeathForce
		base.ApplyRagdollDeathForce();
		
		// Additional EMP force for the ragdoll
		if (bEMPExploded)
		{
			// The explosion is centered at position plus empExplosionFxOffset with radius
			// empExplosionFxSize, and is applied to each ragdoll part's parent rigidbody.
			foreach (Collider col in ragdollparts)
			{
				Rigidbody rigidbodypart = (col.gameObject.transform.parent).GetComponent<Rigidbody>();
				if (rigidbodypart) 
				{
					rigidbodypart.AddExplosionForce(empExplosionFxForce,(transform.position + empExplosionFxOffset),empExplosionFxSize, empExplosionFxUpdrift);
				}
			}
		}
	}
	
	public void EMPStruck(float duration)
	{
		// A new strike replaces the end time rather than adding to it, so overlapping stuns end
		// duration seconds after the latest one.
		empDBTime = Time.time + duration;
	}
	
	protected override void SpawnDeathEffect()
	{
		BroadcastMessage ("PlayDeathSound");

		// Death VFX
		if (deathFXPrefab)
		{
			// The effect spawns at botCenter when set, otherwise one unit up from the bot's pivot.
			Vector3 instPosition = transform.position + transform.up;
			if (botCenter)
				instPosition = botCenter.transform.position;

			GameObject fx = Instantiate(deathFXPrefab, instPosition, Quaternion.identity) as GameObject;
			fx.SendMessage("Emit", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The four attack callbacks all deal the same melee damage through MeleeTarget.
	/// </summary>
	private void AttackCB_A()
	{
		MeleeTarget();
	}
	private void AttackCB_B()
	{
		MeleeTarget();
	}
	private void AttackCB_C()
	{
		MeleeTarget();
	}
	private void AttackCB_D()
	{
		MeleeTarget();
	}
	
	protected void ExplodeEffect()
	{
	}
}
