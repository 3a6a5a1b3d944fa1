using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Seeker))]
public abstract class BaseBot_old : MonoBehaviour {

	/// <summary>
	/// Modifier based on collider for damage dealing. Useful for headshots and bodyshots.
	/// </summary>
	[System.Serializable]
	public class HitModifier {
		public Collider collider;
		public enum BodyPart {
			Body,
			Head,
		}
		public BodyPart bodyPart = BodyPart.Body;
		public float modifier = 1.0f;
	}

	/// <summary>
	/// Raises the death event delegate handler.
	/// </summary>
	public delegate void DeathHandler(BaseBot_old killed, GameObject killedBy, DeathType deathType);
	private DeathHandler deathListeners;
	public event DeathHandler OnDeath {
		add { deathListeners += value; }
		remove { deathListeners -= value; }
	}
	
	public enum DeathType {
		Shot,
		HeadShot,
		Exploded,
	}
	
	public float health = 40f;
	
	protected enum State {
		Dead,
		Alive,
	}
	
	public enum RagdollMode {
		Disabled,
		Enabled,
	}

	/// <summary>
	/// Max number of bots to be visible before start destroying the the closest one out of vision cone
	/// It's useful in saving frame rate.
	/// </summary>
	private const int maxVisibleBots = 3;
	
	protected State state = State.Alive;
	
	//	unity controller vars
	protected Vector3 velocity; //	to be used for calc of velocity and speed on the agent
	public float adjustmentSpeed = 6f;
	
	//	simple AI character controller (like a stupid squirrel that cant avoid anything)
	protected Vector3 colliderForce;
	protected CharacterController controller;
	
	//	modifyers for different body parts
	public HitModifier[] hitModifiers;
	
	//	path following vars
	private Vector3[] path;					//	vectorpath from a* finder
	private int currentPathIndex = 0;		//	position on that path before last node we currently are at
	private Seeker seeker;					//	link to seeker class
	private bool bIsSeeking = false;		//	if the script is trying to detect a path
	public float arrivalRadius = 1f;
	public float pathForceWeight = 4f;
	public float containForceWeight = 1f;
	public float spreadForceWeight = 1f;
	
	//	destroy monster that is out of sight
	/// <summary>
	/// To be used to keep track of bots currently visible.
	/// </summary>
	private static List<GameObject> visibleBots = new List<GameObject>();
	/// <summary>
	/// To be used to poll if this bot is visible or not.
	/// </summary>
	private SkinnedMeshRenderer meshrenderer;
	/// <summary>
	/// Keeps track of whether the bot is going to be released if not visible.
	/// </summary>
	private bool bDestroy = false;
	
	//	dead toggle
	protected bool bAlive {
		get { return state == State.Alive; }
	}
	
	//	ragdoll setup
	public RagdollMode currentRagdollMode;
	public LegAnimator leganim;
	public GameObject[] ragdollparts;

	protected abstract void SpawnDeathEffect();


	protected virtual void Awake () {
		controller = GetComponent<CharacterController>();							//	setup basic vars
		meshrenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		seeker = GetComponent<Seeker>();											//	get access to seeker
		RagdollInit ();																//	turn off ragdoll collisions
	}
	
	protected virtual void Start() {
	}
	
	protected virtual void Update() {
	}

	void sanitycheck(string name) {
		if (animation[name] == null) {
			Debug.LogError(name + " is not available in animation. Is it added in the array?");
		}
	}

	protected virtual bool TakeHitInfo(HitInfo hi) {
		float modifier = 1.0f;
		HitModifier.BodyPart bodyPart = HitModifier.BodyPart.Body;
        // The first modifier whose collider matches wins. A hit on a collider not in the list
        // keeps modifier 1 and counts as a body hit.
        foreach (HitModifier mod in hitModifiers)
		{
			if(hi.hit.collider == mod.collider)
			{
				modifier = mod.modifier;
				bodyPart = mod.bodyPart;
				break;
			}
		}
		// Damage is subtracted even after death, so health can go well below zero. A dead bot can
		// keep taking hits.
		health -= hi.damage * modifier;

		if (hi.hit.collider)
		{
			// Every hit is passed on to the struck collider's object. DontRequireReceiver lets
			// colliders without a handler ignore it.
			hi.hit.collider.gameObject.SendMessage("TakeLocationalDamage", hi, SendMessageOptions.DontRequireReceiver);
		}

		// The bAlive check makes Death run only once. Later hits on the corpse fall through to the
		// push branch below.
		if (bAlive && health <= 0)
		{
			// Only a matching modifier marked Head gives a HeadShot. Everything else, including
			// unlisted colliders, counts as Shot.
			DeathType deathType = bodyPart == HitModifier.BodyPart.Head ? DeathType.HeadShot : DeathType.Shot;
			Death(hi.damagedBy, deathType);
	
			if(hi.hit.collider)
			{
				Rigidbody hitRigid = null;
				if (hi.hit.collider.rigidbody)
				{
					hitRigid = hi.hit.collider.rigidbody;
				}
				else if(hi.hit.transform.parent && hi.hit.transform.parent.collider && hi.hit.transform.parent.collider.rigidbody)
				{
					hitRigid = hi.hit.transform.parent.collider.rigidbody;
				}
				else if(hi.hit.transform.parent && hi.hit.transform.parent.parent && hi.hit.transform.parent.parent.collider && hi.hit.transform.parent.parent.collider.rigidbody)
				{
					hitRigid = hi.hit.transform.parent.parent.collider.rigidbody;
				}
				
				if (hitRigid)
				{
					// A killing hit pushes with 4000 and a non-lethal one with 2000. The kill push
					// lands after RagdollBegin has made the parts non-kinematic, so it moves the
					// ragdoll.
					hitRigid.AddForce(hi.dir.normalized * 4000);
				}

			}
			return true;
		}
		else if (hi.hit.collider && hi.hit.collider.rigidbody)
		{
			hi.hit.collider.rigidbody.AddForce(hi.dir.normalized * 2000);
		}
		return false;
	}

	protected void initAdditiveAnim(ref AnimationState a, string name, bool stopped, float index) {
		sanitycheck(name);
		a = animation[name];
		a.enabled = true;
		a.layer = 1;
		a.blendMode = AnimationBlendMode.Additive;
		if (stopped)
		{
			a.normalizedSpeed = 0;
		}
		a.weight = 1.0f;
		a.normalizedTime = index;
	}

	protected void Death(GameObject killedBy, DeathType deathType) {
		// The state is set first so bAlive is already false for anything the listeners or the
		// death effect trigger.
		state = State.Dead;
		RagdollBegin ();
		SpawnDeathEffect();
		if (deathListeners != null)
			deathListeners(this, killedBy, deathType);
		
		//	register this corpse for later release
		visibleBots.Add(gameObject);							//	add this given object to list
		// The first poll runs 3 seconds after death, then every 2 seconds until the object is
		// destroyed.
		InvokeRepeating("ApplyForDestroy", 3, 2);				//	poll this method every two seconds
		// Only the CharacterController is removed. The ragdoll rigidbodies then move the body
		// freely.
		Destroy(controller);									//	kill the controller for the agent, leaving ragdoll to run
	}

	/// <summary>
	/// Polled after death; releases the bot when too many corpses are kept or it stays out of sight.
	/// </summary>
	void ApplyForDestroy() {
		// A destroyed GameObject compares equal to null in Unity, so the oldest entry is dropped
		// once it is gone. Only one such entry is cleared per poll.
		if (visibleBots[0] == null)
		{
			visibleBots.RemoveAt(0);
		}

		// With more than 3 corpses, only the oldest one releases itself. The others wait for their
		// turn at index 0.
		if (visibleBots.Count > maxVisibleBots && visibleBots[0] == gameObject)
		{
			DestroyBot();
		}
		
		// Release needs two polls in a row with the mesh not visible, about 2 seconds. Becoming
		// visible again resets the flag.
		if (!meshrenderer.isVisible)
		{
			if (bDestroy)
			{
				//	we are destroying the monster!
				DestroyBot();
			}
			bDestroy = true;
		}
		else
		{
			bDestroy = false;
		}
	}
	
	void DestroyBot()
	{
		visibleBots.Remove(gameObject);
		Destroy(gameObject);
	}
	
	protected void StartPathCreation(Vector3 end) {
		StartPathCreation(transform.position, end);
	}
	
	protected void StartPathCreation(Vector3 start, Vector3 end) {
		bIsSeeking = true;
		if (seeker)
		{
			seeker.StartPath(start, end);
		}
	}
	
	protected void PathComplete(Vector3[] newPoints) {
		bIsSeeking = false;
		path = newPoints;
		currentPathIndex = 0;
		
		OnSearchComplete();
	}
	
	protected void PathError() {
		bIsSeeking = false;
		path = null;
		currentPathIndex = 0;
	}
	
	protected virtual void OnSearchComplete() {
	}
	
	/// <summary>
	/// The path counts as finished once the bot is within arrivalRadius of its last point, even if
	/// points remain.
	/// </summary>
	protected bool HasPath() {
		if (path != null && path.Length > 0)
		{
			if ((path[path.Length-1] - transform.position).sqrMagnitude > arrivalRadius * arrivalRadius)
			{
				return true;
			}
		}
		return false;
	}
	
	protected bool IsSeeking() {
		return bIsSeeking;
	}

	protected Vector3 GetPointOnPath(float dist) {
		return GetPointOnPath(1, dist);
	}
	
	//	returns the point a certain distance along the path
	protected Vector3 GetPointOnPath(int index, float dist) {
		Vector3 pos = Vector3.zero;
		if (path != null && path.Length > 0)
		{
			if (0 < index && index < path.Length)
			{
				//	calc the distance from this point to last 
				Vector3 diff = path[index] - path[index-1];
				//	get its magnitude
				float mag = diff.magnitude;
				// Zero-length segments are skipped instead of dividing by a zero magnitude.
				if (mag <= 0 || mag < dist)
				{
					pos = GetPointOnPath(index + 1, dist - mag);
				}
				else
				{
					pos = Vector3.Lerp(path[index-1], path[index], dist / mag);
				}
			}
			else if (index == 0)
			{
				pos = path[index];
			}
			else if (index >= path.Length)
			{
				pos = path[path.Length-1];
			}
		}
		return pos;
	}
	
	//	point to path vector
	protected Vector3 PointToPath(Vector3 point) {
		Vector3 pos = Vector3.zero;
		int index = ClosestPathSegment(point);
		if (index > 0)
		{
			pos = PointToLine(path[index-1], path[index], point);
		}
		else if (index == 0)
		{
			pos = path[0] - point;
		}
		return pos;
	}

	/// <summary>
	/// Returns the index of the end point of the nearest segment. It gives -1 for no path and 0 for
	/// a single-point path. On equal distances the earlier segment is kept.
	/// </summary>
	protected int ClosestPathSegment(Vector3 point) {
		int index = -1;
		if (path != null && path.Length > 0)
		{
			index = 0;
			Vector3 shortest = path[0] - point;
			if (path.Length > 1)
			{
				index = 1;
				shortest = PointToLine(path[0], path[1], point);
				for (int i = 2; i < path.Length; i++)
				{
					Vector3 temp = PointToLine(path[i-1], path[i], point);
					if (temp.sqrMagnitude < shortest.sqrMagnitude)
					{
						index = i;
						shortest = temp;
					}
				}
			}
		}
		return index;
	}

	/// <summary>
	/// Result is the vector from point to the closest spot on the segment, clamped to the end
	/// points.
	/// </summary>
	protected Vector3 PointToLine(Vector3 start, Vector3 end, Vector3 point)
	{
		Vector3 startToEnd = end - start;
		Vector3 startToPoint = point - start;
		Vector3 endToPoint = point - end;
		Vector3 endToStart = start - end;
		
		if (Vector3.Dot(startToPoint, startToEnd) <= 0)
		{
			return -startToPoint;
		}
		
		if (Vector3.Dot(endToPoint, endToStart) <= 0)
		{
			return -endToPoint;
		}
		
		return (Vector3.Project(startToPoint, startToEnd) - startToPoint);
	}

	/// <summary>
	/// Path length from path[0] to the projection of point. In the example path, a point beside
	/// (3,0,1) gives 3 + 1 = 4.
	/// </summary>
	protected float GetDistanceOnPath(Vector3 point) {
		float dist = 0;
		if (path != null && path.Length > 0)
		{
			int index = ClosestPathSegment(point);
			if (index > 0)
			{
				Vector3 startPoint = PointToLine(path[index-1], path[index], point) + point;
				for (int i = index-1; i >= 0; i--)
				{
					Vector3 next = path[i];
					dist += (startPoint - next).magnitude;
					startPoint = next;
				}
			}
		}
		return dist;
	}
	
	public Vector3 GetVelocity() {
		return velocity;
	}
	
	protected bool FollowPath(float speed) {
		Profiler.BeginSample("FollowPath()");
		if (HasPath())
		{
			Vector3 pathVector = Vector3.zero;
			// Path pull looks 2 units ahead, walls are checked within 3 and neighbours within 8.
			// Only the direction of the weighted sum is used, and speed sets the step.
			pathVector += pathForceWeight * GetPathForce(2f);
			pathVector += containForceWeight * GetContainForce(3f);
			pathVector += spreadForceWeight * GetSpreadForce(8f);
	
			Vector3 target = transform.position + pathVector.normalized * speed;
			MoveTowards(target, speed);
			Profiler.EndSample();
			return true;			
		}
		else
		{
			Profiler.EndSample();
			return false;
		}
	}
	
	protected bool FollowTarget(Transform target, float speed) {
		bool arrived = false;
		float arrivalDistSqr = arrivalRadius * arrivalRadius;
		// Distances are compared squared to avoid square roots.
		Vector3 targetToSelf = transform.position - target.position;
		
		if (targetToSelf.sqrMagnitude > arrivalDistSqr)
		{
			if (!HasPath() && !bIsSeeking)
			{
				StartPathCreation(target.position);
			}
			else
			{
				FollowPath(speed);
				if (!bIsSeeking)
				{
					// it the target has moved more than the allowance recalculate
					Vector3 endToTarget = path[path.Length-1] - target.position;
					if (endToTarget.sqrMagnitude > arrivalDistSqr)
					{
						// not properly optimal, as if the path is stale, but it is 
						// progressing towards the target then it just wastes extra resources
						// on recreating the path
						StartPathCreation(target.position);
					}
				}
			}
		}
		else
		{
			// Clearing the path on arrival makes the next approach start a fresh search.
			path = null;
			arrived = true;
		}
		
		return arrived;
	}

	/// <summary>
	/// Moves the towards a target position using the character controller.
	/// </summary>
	/// <returns><c>true</c>, if move with a look vector wasn't supplied to control orientation</returns>
	protected bool MoveTowards(Vector3 pos, float speed) {
		return MoveTowards (pos, speed, Vector3.zero);
	}

	/// <summary>
	/// Moves the towards a target position using the character controller.
	/// </summary>
	/// <returns><c>true</c>, if move with a supplied look vector</returns>
	protected bool MoveTowards(Vector3 pos, float speed, Vector3 lookVector) {
		Profiler.BeginSample("MoveTowards()");
		Vector3 diff = pos - transform.position;
		//	dont become faster than the speed
		if (diff.sqrMagnitude > speed * speed)
		{
			diff = diff.normalized * speed;
		}

		//	an approximation to acceleration / decceleration
		velocity = Vector3.Lerp(velocity, diff, Time.deltaTime * adjustmentSpeed);
		Vector3 look = lookVector;
		// With no look vector given, the bot faces where it is moving.
		if (look == Vector3.zero)
		{
			look = velocity;
		}
		
		if (look != Vector3.zero)
		{
			Profiler.BeginSample("Rotate()");
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look), Time.deltaTime * 10);
			// Pitch and roll are removed so the bot only turns around the vertical axis.
			transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
			Profiler.EndSample();
		}
		
		
		Profiler.BeginSample("SimpleMove()");
		// Gravity is added after the easing, so it is carried into next frame's velocity and then
		// eased away again.
		velocity += Physics.gravity * Time.deltaTime;
		controller.Move(velocity * Time.deltaTime);
		Profiler.EndSample();
		Profiler.EndSample();
		return true;
	}
	
	protected Vector3 GetPathForce(float f) {
		Vector3 pathVector = Vector3.zero;
					
		// calculate the distance the target would be along the path and force that 
		// all targets should go towards to if not close to path
		float dist = GetDistanceOnPath(transform.position);
		Vector3 forward = PointToPath(transform.position);
		if (forward.sqrMagnitude < arrivalRadius * arrivalRadius)
		{
			dist += f;
			pathVector = GetPointOnPath(dist) - transform.position - forward;
		}
		else
		{
			dist += Mathf.Max(0, f - forward.magnitude);
			pathVector = GetPointOnPath(dist) - transform.position;
		}
		
		return pathVector;
	}
	
	protected Vector3 GetContainForce(float radius) {
		Vector3 containment = Vector3.zero;
		
		Collider[] containers = Physics.OverlapSphere(transform.position, radius, 1 << LayerMask.NameToLayer("Unwalkable"));
		foreach(Collider container in containers) 
		{
			Vector3 shortest = transform.position - container.ClosestPointOnBounds(transform.position);
			// Only walls the bot is moving toward push back. Their push falls off with the squared
			// distance to the wall's bounds.
			if (Vector3.Dot(velocity.normalized, shortest.normalized) < 0)
			{
				containment += Vector3.Reflect((velocity) / shortest.sqrMagnitude, shortest) * -Vector3.Dot(velocity.normalized, shortest.normalized);
			}
		}
		
		return containment;
	}
	
	protected Vector3 GetSpreadForce(float radius) {
		Vector3 spread = Vector3.zero;
		
		Collider[] neighbours = Physics.OverlapSphere(transform.position, radius, 1 << LayerMask.NameToLayer("Enemy"));
		foreach(Collider neighbour in neighbours) 
		{
			// The bot's own collider is in the Enemy layer too and is left out here.
			if (neighbour != collider)
			{
	            Vector3 diff = transform.position - neighbour.transform.position;
	            // normalized / sqrMagnitude gives a push of 1/d² away from each neighbour. A
	            // neighbour 2 units away adds 0.25.
	            spread += diff.normalized * 1 / diff.sqrMagnitude;            
			}
		}
		
		return spread;
	}

	protected bool HaltMovement() {
		return HaltMovement(Vector3.zero);
	}

	protected bool HaltMovement(Vector3 lookVector) {
		// Aiming at its own position with speed 0 eases velocity to zero while still turning and
		// applying gravity.
		MoveTowards(transform.position, 0, lookVector);
		return true;
	}

	/// <summary>
	/// Grabs all the ragdoll physics limbs and turns them off from colliding with base or with each other
	/// </summary>
	protected void RagdollInit() {
		foreach (GameObject ragdollpart in ragdollparts)
		{
			// Limbs stay kinematic triggers while alive so the animation drives them and they
			// don't push against the bot's own collider.
			Physics.IgnoreCollision(collider, ragdollpart.collider);
			ragdollpart.rigidbody.isKinematic = true;
			ragdollpart.collider.isTrigger = true;
		}

		leganim = transform.GetComponent<LegAnimator> ();
	}

	protected void RagdollBegin() {
		// Animation and leg animation are turned off first so they stop overriding the physics
		// limbs.
		animation.enabled = false;
		leganim.enabled = false;
		animation.animatePhysics = false;
		foreach (GameObject ragdollpart in ragdollparts)
		{
			if (ragdollpart)
			{
				ragdollpart.rigidbody.isKinematic = false;
				ragdollpart.collider.isTrigger = false;
				// Each limb inherits the bot's last movement, scaled up by 500, as a push.
				ragdollpart.rigidbody.AddForce(velocity * 500);
			}
		}
	}
	
	protected virtual void OnDrawGizmosSelected() {
		if (path != null && path.Length > 0)
		{
			Gizmos.color = Color.magenta;
			for (int i = 0; i < path.Length; i++)
			{
				// The green sphere marks currentPathIndex, and every other point is magenta.
				Gizmos.color = (i != currentPathIndex) ? Color.magenta : Color.green;
				Gizmos.DrawWireSphere(path[i], 0.1f);
			}
			
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(transform.position, transform.position + GetSpreadForce(8) * spreadForceWeight);

			Gizmos.color = Color.cyan;
			Gizmos.DrawLine(transform.position, transform.position + GetContainForce(3) * containForceWeight);

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.position, transform.position + GetPathForce(2) * pathForceWeight);

			Gizmos.color = Color.magenta;
			Vector3 pathVector = Vector3.zero;
			pathVector += pathForceWeight * GetPathForce(2f);
			pathVector += containForceWeight * GetContainForce(3f);
			pathVector += spreadForceWeight * GetSpreadForce(8f);
			
			Gizmos.DrawLine(transform.position, transform.position + pathVector.normalized * 2);

			Gizmos.color = Color.red;
			Vector3 toPath = PointToPath(transform.position);
			Gizmos.DrawLine(transform.position, toPath + transform.position);
			
			Gizmos.color = Color.green;
			Vector3 p = transform.position;
			float dist = 0;
			int index = ClosestPathSegment(p);
			if (index > 0)
			{
				Vector3 p2 = PointToLine(path[index-1], path[index], p) + p;
				for (int i = index-1; i >= 0; i--)
				{
					Vector3 np = path[i];
					Gizmos.DrawLine(np, p2);
					dist += (p2 - np).magnitude;
					p2 = np;
				}
			}
		}
	}
}
