using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(Seeker))]
public abstract class BaseBot : MonoBehaviour
{
	public BotDifficultyManager.UpgradeType botType;

	public bool bDebugRagdoll = false;
	public bool destroyAfterAwake = false;


	//------START OF THE WEIGHT WORLD------
	// the current world-space velocity of the bot
	protected Vector3 velocity;

	// the current world-space rotation of the bot
	protected Quaternion rotation;

	// how strong is gravity for this bot
	protected Vector3 gravityVelocity;

	protected CharacterController controller;

	protected enum MoveAction
	{
		DirectMove,
		PathMove
	}

	// what move action to take
	protected MoveAction moveAction;

	// how fast are we moving along the path
	protected float pathspeed;


	//this isn't really a good place for this class, but
	//hey the other classes really aren't bots... I may move this later
	[System.Serializable]
	public class HitModifier
	{
		public Collider collider;
		public enum BodyPart { Body, Head };
		public BodyPart bodyPart;
		public float modifier = (float)1;
	}

	// distance from the target and how often a path may be searched at that distance
	[System.Serializable]
	public class PathSearchLOD
	{
		public float distance;
		public float frequency;
	}


	// list of the different modifiers
	public HitModifier[] hitModifiers;

	//This is the main collider for the robot.  Only used for scoping purposes in newt
	public Collider mainCollider;

	public enum DeathType { Shot, HeadShot, Exploded, Other };

	public delegate void DeathHandler(BaseBot killed, GameObject killedBy, DeathType deathType);
				
	DeathHandler di;  // The Event
	public event DeathHandler OnDeath
	{
		// Accessors lock on this instance so adding and removing handlers is serialised.
		add { lock(this) { di += value; } } // note add {} syntax
		remove { lock(this) { di -= value; } }       // note remove{} syntax
	}

	public float health = 15.0f;
	protected enum State { Dead, Alive, Predying, Dying, Init };
	protected State state = State.Init;

	protected bool bAlive {get {return state == State.Alive;}}
	public float adjustmentSpeed = 6.0f;
	public float arrivalRadius = 1.0f;

	public float pathForceWeight = 4.0f;
	public float containForceWeight = 1.0f;
	public float spreadForceWeight = 1.0f;
	
	//------START OF THE PATH WORLD-------
	// the path to follow, we'll pick an even distribution of points along the path
	private Vector3[] path;

	// we don't really need to index the path, we can search it
	// we mostly use this right now for debugging
	private int currentPathIndex;

	//this is used to create paths
	private Seeker seeker;
	private bool bIsSeeking;

	//this is an array that sets at what distances paths are calculated from the player
	//if this is initialized as null, then paths are always calculated
	public PathSearchLOD[] pathSearchLod;

	private float lastSearchTime = 0.0f;

	//mesh renderer fun
	private SkinnedMeshRenderer meshrenderer;
	private bool bDestroy = false;

	public float stuckLocationTimeout = 4.0f;
	public float stuckLocationRadius = 1.0f;
	private int stuckCounter = 2;


	//ragdoll stuff
	protected Collider[] colliders;
	protected Collider[] ragdollparts;
	protected Collider[] shieldParts;



	protected LegAnimator leganim;
	protected CharacterController playerCharacterController;



	
	//this code obsession must end!!
	private static List<GameObject> visibleBots = new List<GameObject>();
	private int maxVisibleBots
	{
		get
		{
			// Without a quality setting the limit is zero, so every corpse is eligible for removal
			// once it reaches the front of the list.
			return GameManager.instance.curGMQualitySetting == null ? 0 : GameManager.instance.curGMQualitySetting.MaxBotCorpses;
		}
	}



	protected virtual void Start()
	{
		GameObject go = GameObject.FindGameObjectWithTag("Player");
		if(go)
		{
			playerCharacterController = (CharacterController)go.transform.GetComponent<CharacterController>();
		}
	}

	protected virtual void Awake()
	{
		
		controller = GetComponent<CharacterController>();
		meshrenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		seeker = GetComponent<Seeker>();
		
		RagdollInit();
		if(destroyAfterAwake)
		{
			Destroy(gameObject);
		}
		// Alive expects colliders, ragdollparts, leganim and mainCollider to be set up by
		// RagdollInit, which is why it runs first.
		GotoState(State.Alive);
	}

	private void DisableColliders()
	{
		foreach(Object o in FindObjectsOfType(typeof(BaseBot)))
		{
			BaseBot bot = (BaseBot)o;
			if(bot != this)
			{
				// Collisions are ignored only between a living and a dead bot, whichever of the
				// pair this one is.
				if(bAlive != bot.bAlive)
				{
					if(!bAlive)
					{
						foreach(Collider c in this.GetComponentsInChildren<Collider>())
						{
							Physics.IgnoreCollision(c, bot.controller);
						}
					}
					else
					{
						foreach(Collider c in bot.GetComponentsInChildren<Collider>())
						{
							if(controller)
							{
								Physics.IgnoreCollision(c, controller);
							}
						}
					}
				}
				if(!bAlive && playerCharacterController)
				{
					foreach(Collider c in this.GetComponentsInChildren<Collider>())
					{
						Physics.IgnoreCollision(c, playerCharacterController);
					}
				}

			}
		}
	}

	private void GotoDeadState()
	{
		GotoState(State.Dead);
	}

	private void GotoState(State s)
	{
		if(state != s)
		{
			switch(s)
			{
				case State.Alive:
					animation.enabled = true;
					leganim.enabled = true;
					foreach(Collider c in colliders)
					{
						// Colliders under an inactive parent are left alone, so pieces switched
						// off elsewhere are not re-enabled here.
						if(c.transform.parent.gameObject.active)
						{
							c.gameObject.active = true;
						}
					}
					foreach(Collider c in ragdollparts)
					{
						c.transform.parent.rigidbody.isKinematic = true;
						c.transform.parent.rigidbody.detectCollisions = false;
					}
					mainCollider.gameObject.active = true;
					animation.animatePhysics = false;
					break;
				case State.Predying:
					delayragdoll = 1;
					animation.animatePhysics = true;
					break;
				case State.Dying:
					foreach(Collider c in colliders)
					{
						if(c.transform.parent.gameObject.active)
						{
							c.gameObject.active = true;
						}
					}
					foreach(Collider c in ragdollparts)
					{
						c.transform.parent.rigidbody.isKinematic = false;
						c.transform.parent.rigidbody.detectCollisions = true;
						c.transform.parent.rigidbody.useGravity = false;
						Physics.IgnoreCollision(c, controller);
						Physics.IgnoreCollision(c, mainCollider);
					}
					mainCollider.gameObject.active = false;
					foreach(CharacterJoint cj in breakList)
					{
						// Break limits between 0.2 and 2 are very low, so the joints hit earlier
						// in the fight are likely to snap as the ragdoll activates.
						cj.breakForce = Random.Range(.2f, 2);
						cj.breakTorque = Random.Range(.2f, 2);					
					}
					animation.animatePhysics = true;
					// Gravity stays off on the ragdoll bodies for 0.2 seconds so the joints can
					// break under the random low limits before the corpse starts to fall.
					Invoke("GotoDeadState", 0.2f);
					break;
				case State.Dead:
					animation.enabled = false;
					leganim.enabled = false;
					foreach(Collider c in ragdollparts)
					{
						c.transform.parent.rigidbody.useGravity = true;
					}
					Destroy(controller);
					ApplyRagdollDeathForce();
					break;
				default:
					Debug.Log("Invalid state: " + s);
					break;
			}
			// The new state is stored only after its setup, so the case code still sees the
			// previous state through bAlive.
			state = s;
		}
		else
		{
			Debug.Log("Already in this state: " + s);
		}
	}

	protected virtual void ApplyRagdollDeathForce()
	{
		
	}

	private int maxbreaks = 3;

	private List<CharacterJoint> breakList = new List<CharacterJoint>();
	public float kickassUpdrift = 0.5f;
	public float kickassFactor = 200f;

	public void resetStuckDetection()
	{
		stuckLocationTime = Time.time;
		
	}

	protected virtual void Update()
	{
		if((transform.position - stuckLocation).magnitude > stuckLocationRadius)
		{
			stuckLocation = transform.position;
			stuckLocationTime = Time.time;
		}

		// Fires only after the bot stays inside stuckLocationRadius for stuckLocationTimeout
		// seconds; the timer is reset so the next check waits a full timeout again.
		if(Time.time - stuckLocationTime > stuckLocationTimeout && bAlive)
		{
			stuckLocationTime = Time.time;
			// Post-decrement with a starting value of 2 gives two anti-stuck attempts; the third
			// stuck event shuts the bot down.
			if(stuckCounter-- > 0)
			{
				AntiStuck();
			}
			else
			{
				Shutdown();
			}
		}
		
	}

	protected virtual void OnSearchComplete()
	{

	}

	public Vector3 GetVelocity()
	{
		return velocity;
	}
	
	protected bool IsSeeking()
	{
		return bIsSeeking;
	}

	protected virtual void FixedUpdate()
	{
		switch(state)
		{
			case State.Alive:
				// adjust the velocity based on path...
				if(moveAction == MoveAction.PathMove)
				{
					UpdatePathMove();
				}

				// this should always happen
				UpdateMovement();
				break;
			case State.Predying:
				UpdateMovement();
				// delayragdoll is set to 1 on entering Predying, so the ragdoll switches on after
				// two fixed steps, giving the animation time to sync with physics first.
				if(delayragdoll-- <= 0)
				{
					GotoState(State.Dying);
				}
				break;
			case State.Dying:
				UpdateMovement();
				break;
			case State.Dead:
				//do absolutely nothing
				break;
			default:
				Debug.Log("Invalid state");
				break;
		}
	}

	private void UpdateBreakList(HitInfo hi)
	{
		if(hi.hit.collider)
		{
			Transform t = hi.hit.collider.gameObject.transform.parent;
			CharacterJoint cj = t.GetComponent<CharacterJoint>();
			if(cj != null)
			{
				if(bAlive)
				{
					if(!breakList.Contains(cj))
					{
						bool add = true;
						if(cj.gameObject.name == "Base HumanSpine3")
						{
							add = false;
						}
						if(cj.gameObject.name == "Base HumanHead")
						{
							// A head joint is kept for breaking with a one-in-ten chance per hit.
							if(Random.Range(0, 10) != 0)
							{
								add = false;
							}
						}

						if(add)
						{
							breakList.Add(cj);
							// The list is capped: with maxbreaks at 3, adding the third joint
							// drops the oldest, so at most two joints break on death.
							if(breakList.Count >= maxbreaks)
							{
								breakList.RemoveAt(0);
							}
						}
					}
				}
				else
				{
					if(cj.gameObject.name != "Base HumanSpine3")
					{
						// On a corpse, four hits in five loosen the hit joint so it can break
						// under further shots.
						if(Random.Range(0,5) != 0)
						{
							cj.breakForce = Random.Range(1f,3f);
							cj.breakTorque = Random.Range(1f,3f);					
						}
					}
				}
			}
		}
	}


	private void ApplyImpulse(HitInfo hi, float bulletAcc)
	{
		if(hi.hit.collider)
		{
			Transform t = hi.hit.collider.gameObject.transform.parent;
			Rigidbody r = t.GetComponent<Rigidbody>();
			
			if(r != null)
			{
				r.AddForce(Camera.mainCamera.transform.rotation * Vector3.forward * bulletAcc);
			}			
		}
	}

	private void ApplyLocationalDamage(HitInfo hi)
	{
		if(hi.hit.collider)
		{
			Transform t = hi.hit.collider.gameObject.transform.parent;
			t.SendMessage("TakeLocationalDamage", hi, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void Kickass(HitInfo hi)
	{
		foreach(Collider c in ragdollparts)
		{
			Vector3 v = Vector3.up*kickassUpdrift*velocity.magnitude*kickassFactor*Random.Range(0.8f, 1.2f);
			c.transform.parent.rigidbody.AddForce(v, ForceMode.Impulse);
		}
	}

	protected virtual bool TakeHitInfo(HitInfo hi)
	{
		var killed = false;
		var mult = 0.0f;

		// A hit without a collider deals full damage; a hit on a collider not listed in
		// hitModifiers deals none.
		if(!hi.hit.collider)
		{
			mult = 1.0f;
		}

		var bodypart = HitModifier.BodyPart.Body;
		foreach(var hm in hitModifiers)
		{
			if(hi.hit.collider == hm.collider)
			{
				mult = hm.modifier;
				bodypart = hm.bodyPart;
				break;
			}
		}

		health -= hi.damage * mult;
		UpdateBreakList(hi);
		var totalForceToAdd = hi.force;
		
		if(bAlive && health <= 0.0f)
		{
			// The killing hit's impulse is doubled and applied after Death, so the push lands
			// while the bot is entering Predying.
			totalForceToAdd *= 2.0f;
			Death(hi.damagedBy, (bodypart != HitModifier.BodyPart.Head) ? DeathType.Shot : DeathType.HeadShot);
			killed = true;
		}

		ApplyImpulse(hi, totalForceToAdd);
		ApplyLocationalDamage(hi);
		
		return killed;
	}

	private void sanitycheck(string name)
	{
		if(animation[name]==null)
			Debug.LogError(name+" is not available in animation. Is it added in the array?");
	} 

	protected void initAdditiveAnim(ref AnimationState a, string name, bool stopped, float index = 1.0f)
	{
		sanitycheck(name);
		a = animation[name];
		a.enabled= true;
		a.layer = 1;
		a.blendMode = AnimationBlendMode.Additive;
		if(stopped)
			a.normalizedSpeed = 0;
		a.weight = 1.0f;
		a.normalizedTime = index;
	}

	public void OnShutdown(float juiceTime)
	{
		Invoke("Shutdown", juiceTime);
	}

	private void Shutdown()
	{
		if(!bAlive) return;
		Death(null, DeathType.Other);
		BroadcastMessage("PlayShutdownSound");
	}

	private int delayragdoll = 0;

	protected void Death(GameObject killedBy, DeathType deathType)
	{
		GotoState(State.Predying);
		if(deathType != DeathType.Other)
		{
			SpawnDeathEffect();
		}
		if(di != null)
		{
			di(this, killedBy, deathType);
		}
		visibleBots.Add(gameObject);
		// The first cleanup check runs three seconds after death, then every two seconds until the
		// bot is destroyed.
		InvokeRepeating("ApplyForDestroy",3.0f,2.0f);
		// Delayed so the colliders are switched over after the state change begins; living bots
		// and the player then stop colliding with this corpse.
		Invoke("DisableColliders",0.25f);
		

	}
	private void ApplyForDestroy()
	{
		// Only a destroyed head entry is cleared per call; the list order is the order of death,
		// so the oldest corpse is removed first once the count exceeds the quality limit.
		if(visibleBots[0]==null)
		{
			visibleBots.RemoveAt(0);
		}
		if(visibleBots.Count>maxVisibleBots &&visibleBots[0]==this.gameObject)
		{
			DestroyBot();
		}

		// A corpse is destroyed only after it is off screen on two checks in a row, two seconds
		// apart; becoming visible again resets that.
		if(!meshrenderer.isVisible)
		{
			if(bDestroy)
			{
				DestroyBot();
			}
			bDestroy = true;
		}
		else
		{
			bDestroy = false;
		}
	}

	private void DestroyBot()
	{
		visibleBots.Remove(gameObject);
		Destroy(gameObject);
	}

	

	protected abstract void SpawnDeathEffect();

	protected void StartPathCreation(Vector3 end)
	{
		StartPathCreation(transform.position, end);
	}

	protected void StartPathCreation(Vector3 start, Vector3 end)
	{
		bIsSeeking = true;
		if(seeker)
		{
			seeker.StartPath(start, end);
		}
	}

	protected void PathComplete(Vector3[] newPoints)
	{
		bIsSeeking = false;
		path = newPoints;
		currentPathIndex = 0;
		OnSearchComplete();
	}

	protected void PathError()
	{
		bIsSeeking = false;
		path = null;
		currentPathIndex = 0;
	}

	protected bool HasPath()
	{
		// since OnSearchComplete() doesn't fire on error...
		if(path != null && path.Length > 0)
		{
			if((path[path.Length - 1] - transform.position).sqrMagnitude > arrivalRadius*arrivalRadius)
			{
				return true;
			}
		}
		return false;
	}

	// this does not take into account the curve of the segments
	// but should be fine for all but the most pedantic uses
	protected Vector3 GetPointOnPath(float dist)
	{
		Profiler.BeginSample("GetPointOnPath()");
		Vector3 point = GetPointOnPath(1, dist);
		Profiler.EndSample();

		return point;
	}

	protected Vector3 GetPointOnPath(int index, float dist)
	{
		Vector3 point = Vector3.zero;

		if(path != null && path.Length > 0)
		{
			// check to see if path[index - 1] is the last point in our path...
			// this could be where we sign on for updates
			if(0 < index && index < path.Length)
			{
				Vector3 segment = path[index] - path[index - 1];
				float segLength = segment.magnitude;

				// are we past this segment?
				if(!(segLength > 0) || segLength < dist)
				{
					point = GetPointOnPath(index + 1, dist - segLength);
				}
				else
				{
					// Example: with a 4-unit segment and dist 1, the point lies a quarter of the
					// way along it.
					point = Vector3.Lerp(path[index - 1], path[index], dist/segLength);
				}
			}
			else if(index == 0)
			{
				point = path[index];
			}
			else if(index >= path.Length)
			{
				point = path[path.Length - 1];
			}

		}

		return point;
	}

	// returns the difference between this point and the closest point on the path,
	// seems that path point + diff = point on path
	protected Vector3 PointToPath(Vector3 point)
	{
		Profiler.BeginSample("PointToPath()");
		Vector3 diff = Vector3.zero;
		int closestIndex = ClosestPathSegment(point);
		// The index is -1 with no path, which leaves the offset at zero.
		if(closestIndex > 0)
		{
			diff = PointToLine(path[closestIndex - 1], path[closestIndex], point);
		}
		else if(closestIndex == 0)
		{
			diff = path[0] - point;
		}
		Profiler.EndSample();

		return diff;
	}

	// returns the index of the NEXT point on the segment
	// initial naive implementation is inefficient, iterative/binary search works better
	// on the second point of the path
	protected int ClosestPathSegment(Vector3 point)
	{
		Profiler.BeginSample("ClosestPathSegment()");
		int index = -1;
		if(path != null && path.Length > 0)
		{
			index = 0;
			Vector3 curMin = path[0] - point;
			if(path.Length > 1)
			{
				index = 1;
				curMin = PointToLine(path[0], path[1], point);
				for(int i = 2; i < path.Length; i++)
				{
					Vector3 test = PointToLine(path[i - 1], path[i], point);
					if(test.sqrMagnitude < curMin.sqrMagnitude)
					{
						index = i;
						curMin = test;
					}
				}
			}
		}
		Profiler.EndSample();

		return index;
	}

	// returns the difference between the point and the closest point
	// 	on the line segment from start to end,
	// this version has been optimized using projection
	protected Vector3 PointToLine(Vector3 start, Vector3 end, Vector3 point)
	{
		Profiler.BeginSample("PointToLine()");
		Vector3 lineDir = end - start;
		Vector3 perpToStart = point - start;
		Vector3 perpToEnd = point - end;
		Vector3 negDir = start - end;

		// closest to start
		if(Vector3.Dot(perpToStart, lineDir) <= 0)
		{
			Profiler.EndSample();
			return -perpToStart;
		}

		// closest to end
		if(Vector3.Dot(perpToEnd, negDir) <= 0)
		{
			Profiler.EndSample();
			return -perpToEnd;
		}

		// Projection minus the vector gives the perpendicular from the point back onto the line,
		// pointing toward the line.
		Vector3 result = Vector3.Project(perpToStart, lineDir) - perpToStart;
		Profiler.EndSample();

		return result;
	}

	// returns the distance the worm has traveled along the path
	protected float GetDistanceOnPath(Vector3 point)
	{
		Profiler.BeginSample("GetDistanceOnPath()");
		float distance = 0;

		// make sure we can calculate this
		if(path != null && path.Length > 0)
		{
			int index = ClosestPathSegment(point);
			if(index > 0)
			{
				Vector3 nearPoint = PointToLine(path[index - 1], path[index], point) + point;
				// Distance is summed backward from the projected point through every earlier path
				// point to the start.
				for(int i = index - 1; i >= 0; i--)
				{
					Vector3 nextPoint = path[i];
					distance += (nearPoint - nextPoint).magnitude;
					nearPoint = nextPoint;
				}
			}
		}
		Profiler.EndSample();

		return distance;
	}

	// we want to reference the path...
	protected bool FollowPath(float speed)
	{
		if(HasPath())
		{
			pathspeed = speed;
			moveAction = MoveAction.PathMove;
			return true;
		}
		return false;
	} // seems good

	protected bool FollowTarget(Transform target, float speed)
	{
		Profiler.BeginSample("FollowTarget()");
		bool result = false;
		float arriveDist = arrivalRadius;
		if(target && (transform.position - target.position).sqrMagnitude > arriveDist*arriveDist)
		{
			// start creating a path if we don't have one already
			if(!HasPath() && !bIsSeeking)
			{
				StartPathCreation(target.position);
			}
			else // one way or another, start following the path
			{

				{
					FollowPath(speed);
					if(!bIsSeeking)
					{
						float endDist = (path[path.Length - 1] - target.position).magnitude;
						// is the path close to our target?
						if(endDist > arriveDist && CanSearch(endDist))
						{
							StartPathCreation(target.position);
							lastSearchTime = Time.time;
						}
					}
				}
			}
		}
		else
		{
			path = null;
			result = true;
		}

		Profiler.EndSample();
		return result;
	}

	private bool CanSearch(float targetDistance)
	{
		bool result = true;

		// do we need to search at all?
		if(pathSearchLod != null && pathSearchLod.Length > 0)
		{
			// we want the closest distance greater than or equal to our
			// target, and the closest distance less than or equal to our
			// target
			float gtDist = float.PositiveInfinity;
			float gtFreq = float.PositiveInfinity;
			float ltDist = float.NegativeInfinity;
			float ltFreq = float.PositiveInfinity;

			for(int i = 0; i < pathSearchLod.Length; i++)
			{
				// test is positive for LOD entries farther than the target; the nearest farther
				// entry wins, falling back to the nearest closer one.
				float test = pathSearchLod[i].distance - targetDistance;
				if(test < gtDist && test >= 0)
				{
					gtDist = test;
					gtFreq = pathSearchLod[i].frequency;
				}
				if(test > ltDist && test <= 0)
				{
					ltDist = test;
					ltFreq = pathSearchLod[i].frequency;
				}
			}

			float frequency = float.PositiveInfinity;
			if(gtFreq < float.PositiveInfinity)
			{
				frequency = gtFreq;
			}
			else if(ltFreq < float.PositiveInfinity)
			{
				frequency = ltFreq;
			}

			// With no usable entry, frequency stays infinite and no search is allowed.
			if(Time.time > lastSearchTime + frequency)// enough time has past
			{

				result = true;
			}
			else
			{
				result = false;
			}
		}

		return result;
	}

	// moves the bot towards a point
	protected bool MoveTowards(Vector3 pos, float speed) {
		
		return MoveTowards(pos, speed, Vector3.zero);
	}

	// the speed here is how fast we want to accellerate towards the desired heading,
	// not the heading itself
	protected bool MoveTowards(Vector3 pos, float speed, Vector3 lookVector)
	{		
		Profiler.BeginSample("MoveTowards()");
		moveAction = MoveAction.DirectMove;
		Vector3 diff = (pos - transform.position);

		// don't overshoot
		if(diff.sqrMagnitude > speed*speed)
		{
			diff = diff.normalized*speed;
		}

		// for now, rotation is equal to velocity, might need to change this later
		Vector3 lookVectorTmp = lookVector;
		if(lookVectorTmp == Vector3.zero)
		{
			lookVectorTmp = velocity; 
		}
		if(lookVectorTmp != Vector3.zero)
		{
			rotation = Quaternion.LookRotation(lookVectorTmp);
		}

		diff.y = 0;
		// this is a hack, but I'm really tire...
		velocity = Vector3.Lerp(velocity, diff, Time.deltaTime*adjustmentSpeed);

		Profiler.EndSample();

		return true;
	}


	// rotates toward, and moves in the direction of our current velocity
	private void UpdateMovement()
	{		
		Profiler.BeginSample("UpdateMovement()");
		
		//rotate the transform	smoothly using slerp...
		Profiler.BeginSample("Rotate");
		Quaternion dRot = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime*10.0f);
		
		var rigidbody = this.rigidbody;
		var euler = new Vector3(0, dRot.eulerAngles.y, 0);
		rigidbody.MoveRotation(Quaternion.Euler(euler));

		Profiler.EndSample();

		Profiler.BeginSample("Move");
		if(controller.isGrounded)
		{
			gravityVelocity = Vector3.zero;
		}
		else
		{
			gravityVelocity += Physics.gravity*Time.deltaTime;
		}
		// Each fixed step keeps 95% of the push, so an 8-unit kick fades to about 3 after twenty
		// steps.
		antistuckVector = Vector3.Lerp(antistuckVector, Vector3.zero,0.05f);
		var v = velocity+antistuckVector;
		// The anti-stuck push only bends the direction; rescaling to the unblended speed keeps it
		// from adding speed, and with zero velocity it adds no motion at all.
		v = v.normalized * velocity.magnitude;
		controller.Move((v+gravityVelocity)*Time.deltaTime);
		Profiler.EndSample();

		Profiler.EndSample();
	}

	private void UpdatePathMove()
	{
		Profiler.BeginSample("UpdatePathMove()");
		if(HasPath())
		{
			// note: force weight is the range we will look ahead on the path
			Vector3 force = Vector3.zero;

			// add path force
			force += pathForceWeight*GetPathForce(2);

			// add spread force
			force += spreadForceWeight*GetSpreadForce(8);

			Vector3 desired =  force.normalized*pathspeed;
			desired.y = 0f; // don't have vertical movement, but in the future may want to be tied to the ground

			// rotation is the same as the force direction lol
			rotation = Quaternion.LookRotation(desired);

			velocity = Vector3.Lerp(velocity, desired, Time.deltaTime*adjustmentSpeed);
		}
		Profiler.EndSample();
	}

	// based on how fast this thing is moving along the path
	//custom path; does not rely on the seeker
	protected Vector3 GetPathForce(float f)
	{
		Profiler.BeginSample("GetPathForce()");
		Vector3 force = Vector3.zero;

		float distOnPath = GetDistanceOnPath(transform.position);
		Vector3 diff = PointToPath(transform.position);

		// Near the path, the offset is added so the look-ahead point is followed parallel to the
		// path; farther off, the look-ahead shrinks by that distance, steering back first.
		if(diff.sqrMagnitude < arrivalRadius*arrivalRadius)
		{
			distOnPath += f;
			force = GetPointOnPath(distOnPath) - transform.position - diff;
		}
		else
		{
			distOnPath += Mathf.Max(0, f - diff.magnitude);
			force = GetPointOnPath(distOnPath) - transform.position;
		}

		Profiler.EndSample();
		return force;
	}

	// pushes back from walls
	protected Vector3 GetContainForce(float radius)
	{
		Vector3 force = Vector3.zero;
		// get objects around us
		Collider[] colliders = Physics.OverlapSphere(transform.position, radius, 1 << LayerMask.NameToLayer("Unwalkable"));
		foreach(Collider c in colliders)
		{

			Vector3 closePoint = transform.position - c.ClosestPointOnBounds(transform.position);
			// Only walls the bot is moving toward contribute, scaled by how directly it is heading
			// at them.
			if(Vector3.Dot(velocity.normalized, closePoint.normalized) < 0)
			{
				force += Vector3.Reflect(velocity/closePoint.sqrMagnitude, closePoint)*-Vector3.Dot(velocity.normalized, closePoint.normalized);
			}
		}

		return force;
	}

	// flocking; things are repulsed by one another
	protected Vector3 GetSpreadForce(float radius)
	{
		Vector3 force = Vector3.zero;

		Collider[] colliders = Physics.OverlapSphere(transform.position, radius, 1<<LayerMask.NameToLayer("Enemy"));

		// disperse from other bots
		foreach(Collider c in colliders)
		{
			if(c != collider)
			{
				Vector3 sub = transform.position - c.transform.position;
				// The push falls off with the inverse square of the distance, so a bot 1 unit away
				// pushes 16 times harder than one 4 units away.
				force += sub.normalized*1.0f/sub.sqrMagnitude;
			}
		}

		return force;
	}

	// interrupts movement
	protected bool HaltMovement()
	{
		return HaltMovement(Vector3.zero);
	}

	protected bool HaltMovement(Vector3 lookVector)
	{
		MoveTowards(transform.position, 0, lookVector);
		return true;
	}

	private void OnEnableColliders(bool b)
	{
		if(bAlive)
		{
			foreach(Collider c in colliders)
			{
				if(c.transform.parent.gameObject.active)
				{
					c.gameObject.active = b;
				}
			}
		}
	}

	// shut off the ragdoll colliders until we need them
	protected void RagdollInit()
	{
		List<Collider> cs = new List<Collider>(GetComponentsInChildren<Collider>());
		cs.Remove(controller);
		cs.Remove(mainCollider);

		foreach(Collider c in cs)
		{
			Physics.IgnoreCollision(c, mainCollider);
			Physics.IgnoreCollision(c, controller);
		}

		// The controller and the main collider must never push each other or the ragdoll pieces
		// while alive.
		Physics.IgnoreCollision(controller, mainCollider);

		colliders = cs.ToArray();

		List<Collider> extras = new List<Collider>();
		// Walks backward so RemoveAt keeps the remaining indices valid; colliders whose parent has
		// no rigidbody become shield parts.
		for (int i =cs.Count-1; i >= 0; i--) 
		{
			if(cs[i].transform.parent.rigidbody)
			{
				if(cs[i].GetType() == typeof(CapsuleCollider))
				{
					cs[i].transform.parent.rigidbody.centerOfMass = ((CapsuleCollider)cs[i]).center;
				}
				
				if(cs[i].GetType() == typeof(BoxCollider))
				{
					cs[i].transform.parent.rigidbody.centerOfMass = ((BoxCollider)cs[i]).center;
				}
				
				if(cs[i].GetType() == typeof(SphereCollider))
				{
					cs[i].transform.parent.rigidbody.centerOfMass = ((SphereCollider)cs[i]).center;
				}
				
			}
			else
			{
				extras.Add(cs[i]);
				cs.RemoveAt(i);
			}
		}
		shieldParts = extras.ToArray();
		ragdollparts = cs.ToArray();
		leganim = ((LegAnimator)transform.GetComponent<LegAnimator>());
	}

	private Vector3 stuckLocation;
	private float stuckLocationTime;
	private Vector3 antistuckVector;
	private void AntiStuck()
	{
		// Backs away from the facing direction with a random sideways jitter; the two
		// insideUnitCircle reads are independent samples, so x and z come from different points.
		antistuckVector = 8.0f*(-2f*transform.forward + new Vector3(Random.insideUnitCircle.x, 0, Random.insideUnitCircle.y));
	}

	protected virtual void OnDrawGizmosSelected()
	{


		 // my velocity (testing rigidbody stuff)
		 Gizmos.color = Color.white;
		 Gizmos.DrawLine(transform.position, transform.position + velocity);

		// draw the path...
		if(path != null && path.Length > 0)
		{
			Gizmos.color = Color.magenta;
			for(int i = 0; i < path.Length; i++)
			{
				// show the currently tracked node
				if(i == currentPathIndex)
				{
					Gizmos.color = Color.green;
				}
				else
				{
					Gizmos.color = Color.magenta;
				}
				Gizmos.DrawWireSphere(path[i], 0.1f);
			}

			Gizmos.color = Color.blue;
			Gizmos.DrawLine(transform.position, transform.position + GetSpreadForce(8)*spreadForceWeight);
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.position, transform.position + GetPathForce(2)*pathForceWeight);

			Gizmos.color = Color.magenta;
			Vector3 force = Vector3.zero;
			force += pathForceWeight*GetPathForce(2);
			force += containForceWeight*GetContainForce(3);
			force += spreadForceWeight*GetSpreadForce(8);
			Gizmos.DrawLine(transform.position, transform.position + force.normalized*2);

			Gizmos.color = Color.red;
			Vector3 diff = PointToPath(transform.position);
			Gizmos.DrawLine(transform.position, diff + transform.position);

			Gizmos.color = Color.green;
			Vector3 nearPoint2 = transform.position;
			float dist2 = 0;
			int index2 = ClosestPathSegment(nearPoint2);
			if(index2 > 0)
			{
				Vector3 nextPoint;
				Vector3 segPoint = PointToLine(path[index2 - 1], path[index2], nearPoint2) + nearPoint2;
				for(int i = index2 - 1; i >= 0; i--)
				{
					nextPoint = path[i];
					Gizmos.DrawLine(nextPoint, segPoint);
					dist2 += (segPoint - nextPoint).magnitude;
					segPoint = nextPoint;
				}
			}
		}
	}
}
