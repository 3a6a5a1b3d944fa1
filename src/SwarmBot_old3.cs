/*
 * Drives a swarm enemy bot each frame: perception picks the player as target by line of sight
 * within hearing range or a view cone, then a fixed priority chain chooses one behaviour. Under an
 * EMP debuff it stands still. With a valid target it self-destructs with an EMP when charged and
 * in melee range, otherwise it melees, rage-charges or follows. Without one it keeps following a
 * path, runs timed listen windows or wanders to random patrol waypoints. Movement, pathing, death
 * and hit handling come from the base bot, and damage, sounds and effects travel by Unity
 * messages.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Bot/SwarmBot")]
public class SwarmBot_old3 : BaseBot_old
{
    public GameObject deathFXPrefab;
    public GameObject deathColliderFXPrefab;
    /// <summary>
    /// Set by a close approach or by any hit; this class never sets it back to false, so once raged
    /// the bot keeps charging a valid target at any distance.
    /// </summary>
    protected bool bRaged;

    public Transform player;
    /// <summary>
    /// Only ever set to the player, and this class never clears it; IsTargetValid decides whether
    /// it still counts.
    /// </summary>
    protected Transform target;
    protected IMController playerController;
    protected float nextListenTime;
    protected float listenTime;
    protected float RotationSpeed = 10.0f;

    public float normalSpeed = 1.0f;
    public float rageSpeed = 4.0f;
    public bool bFollowOnAwake = true;
    public float chargeDistance = 6.0f;
    public float listenDuration = 2.0f;
    public float listenDelay = 2.0f;
    public float listenDistance = 4.0f;
    public float seeDistance = 16.0f;
    public float seeAngle = 60f;
    public float scanDistance = 12.0f;
    public float meleeDistance = 2.0f;
    /// <summary>
    /// Width of the outer melee band: between meleeDistance - meleeThresshold and meleeDistance the
    /// bot closes in, and nearer than that it stops. With 2 and 1 that band is 1 to 2 units.
    /// </summary>
    public float meleeThresshold = 1.0f;
    public float meleeDamage = 40.0f;
    public Collider empCollider;
    public GameObject empFXPrefab;
    public float empRadius = 10.0f;
    public float empDebuffDuration = 2.0f;
    //EMP
    private float EMPChargedTimer = 0.0f;
    /// <summary>
    /// Nothing in this class sets this to true; while it is true, melee range starts the EMP
    /// self-destruct, hits detonate the EMP and death scatters the ragdoll parts.
    /// </summary>
    public bool bEMPCharged = false;
    private float empDBTime = 0.0f;
    public float EMPTimeCharge = 4.0f;
    public float EMPDamage = 90.0f;
    protected AnimationState attackA;
    protected AnimationState attackB;
    protected AnimationState attackC;
    protected AnimationState attackD;
    public AudioEvent sndSpawnPrefab;
    //Movement and FX
    public List<Transform> patrolObjects;
    /// <summary>
    /// With timeBetweenFs this throttles footstep messages from Listen, AttackMove and RageCharge
    /// together, to at most one every half second.
    /// </summary>
    private float lastPlayedFs;
    public GameObject botCenter;
    private float timeBetweenFs = 0.5f;

    protected override void Awake()
    {
        base.Awake();

        initAdditiveAnim(ref attackA, "attack_a_copy", false, 1.0f);
        initAdditiveAnim(ref attackB, "attack_b_copy", false, 1.0f);
        initAdditiveAnim(ref attackC, "attack_c_copy", false, 1.0f);
        initAdditiveAnim(ref attackD, "attack_d_copy", false, 1.0f);
    }

    protected override void Start()
    {
        base.Start();
        lastPlayedFs = Time.time;
        if (!player)
        {
            player = GameObject.FindGameObjectWithTag("Player").transform;
        }
        if (player)
        {
            // Set for a found or an assigned player, so IsTargetValid rejects a dead player.
            playerController = player.GetComponent<IMController>();
        }

        // The player becomes both the first target and an extra patrol waypoint, so idle wandering
        // can also head toward it.
        if (bFollowOnAwake)
        {
            //Target player from the start
            target = player;
            patrolObjects.Add(player);
        }
    }

    AudioEvent InstantiateAudioEvent(AudioEvent prefab)
    {
        if (prefab)
        {
            AudioEvent ae = Instantiate(prefab) as AudioEvent;
            ae.transform.parent = transform;
            return ae;
        }
        else
        {
            return null;
        }
    }    

    protected override void Update()
    {
        base.Update();
        UpdatePerception();
        Profiler.BeginSample("UpdateBehavior()");
        UpdateBehavior();
        Profiler.EndSample();
    }

    /// <summary>
    /// Line-of-sight test: casts from this collider's centre toward the player's collider centre up
    /// to range, and succeeds only when the first collider hit sits on the player transform itself,
    /// so a wall or a child collider of the player gives false.
    /// </summary>
    protected bool IsPlayerWithinRange(float range)
    {
        RaycastHit hit;
        Vector3 dir = player.collider.bounds.center - collider.bounds.center;
        if (Physics.Raycast(collider.bounds.center, dir, out hit, range))
        {
            if (hit.collider.transform == player)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The angle is a half-angle from the bot's forward: with seeAngle 60 its cosine is 0.5, so the
    /// player must be within 60 degrees to either side and also pass the line-of-sight test.
    /// </summary>
    protected bool IsPlayerWithinRange(float range, float angle)
    {
        //Cone perception
        Vector3 toTarget = (player.position) - transform.position;
        Vector3 forward = transform.forward;
        return (
            Mathf.Cos(angle * Mathf.Deg2Rad) <= Vector3.Dot(toTarget.normalized, forward) &&
            IsPlayerWithinRange(range)
        );
    }

    /// <summary>
    /// A player without a controller stays valid; a destroyed target does not.
    /// </summary>
    protected bool IsTargetValid()
    {
        if (target)
        {
            if (target == player && playerController && !playerController.IsAlive)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Never drops a target and always returns true.
    /// </summary>
    protected bool UpdatePerception()
    {
        if (bAlive)
        {
            if (IsPlayerWithinRange(listenDistance) || IsPlayerWithinRange(seeDistance, seeAngle))
            {
                target = player;
            }
        }

        return true;
    }

    /// <summary>
    /// The first behaviour that returns true ends the frame. AttackMove always returns true, so the
    /// steps after AttackTarget run only while there is no valid target.
    /// </summary>
    protected bool UpdateBehavior()
    {
        if (bAlive)
        {
            if (EMPDebuffed() == true)
            {
                return true;
            }

            if (AttackTarget())
            {
                return true;
            }

            if (Investigate())
            {
                return true;
            }

            if (Listen())
            {
                return true;
            }

            if (IdleMove())
            {
                return true;
            }           
        }

        return false;
    }
   
    protected bool EMPDebuffed()
    {
        Profiler.BeginSample("AttackMove()");
        if (empDBTime > Time.time)
        {
            HaltMovement();

            Profiler.EndSample();
            return true;
        }
        else
        {
            Profiler.EndSample();
            return false;
        }
    }

    protected bool Investigate()
    {
        Profiler.BeginSample("Investigate()");
        if (FollowPath(normalSpeed))
        {
            Profiler.EndSample();
            return true;
        }
        else
        {
            Profiler.EndSample();
            return false;
        }
    }

    /// <summary>
    /// A window lasts listenDuration + listenDelay seconds and counts down by frame time. With 2
    /// and 2 it starts at 4; from 4 down to 2 the bot only waits, and below 2 it starts a path to
    /// the player on every frame the player is in line of sight within scanDistance. Once the
    /// window runs out a new one is armed, and returning false lets IdleMove run this frame.
    /// </summary>
    protected bool Listen()
    {
        Profiler.BeginSample("Investigate()");
        if (listenTime > 0)
        {
            if (listenTime < listenDuration)
            {
                if (IsPlayerWithinRange(scanDistance))
                {
                    StartPathCreation(player.position);
                }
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
        {
            if (Time.time >= nextListenTime)
            {
                nextListenTime = Time.time;
                listenTime = listenDuration + listenDelay;
            }
        }
        Profiler.EndSample();
        return false;
    }

    bool IdleMove()
    {
        Profiler.BeginSample("IdleMove()");
        if (patrolObjects != null && patrolObjects.Count > 0 && !IsSeeking())
        {
            int index = Random.Range(0, patrolObjects.Count);
            //Get a random offset from the waypoint
            Vector3 randomOffset = new Vector3(Random.insideUnitCircle.x, 0, Random.insideUnitCircle.y) * arrivalRadius;
            // Each horizontal component of the offset comes from its own unit-circle sample, so it
            // lies within plus or minus arrivalRadius of the waypoint.
            Vector3 destination = patrolObjects[index].position + randomOffset;
            StartPathCreation(destination);
            Profiler.EndSample();
            return true;
        }
        Profiler.EndSample();
        return false;
    }

    /// <summary>
    /// With the default distances, inside 2 units the bot melees, or detonates when charged, inside
    /// 6 it rage-charges, and otherwise it follows at normal speed.
    /// </summary>
    protected bool AttackTarget()
    {
        if (IsTargetValid())
        {
            if (EMPAttack())
            {
                return true;
            }

            if (CloseAttack())
            {
                return true;
            }

            if(RageCharge())
            {
                return true;
            }

            if (AttackMove())
            {
                return true;
            }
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

    /// <summary>
    /// Distances are compared squared, so a chargeDistance of 6 becomes 36. When FollowTarget
    /// returns true, the bot also steps straight at a point rageSpeed units toward the target.
    /// </summary>
    protected bool RageCharge()
    {
        Profiler.BeginSample("RageCharge()");        
        Vector3 offset = target.position - transform.position;
        if ((bRaged == true) || (offset.sqrMagnitude < (chargeDistance * chargeDistance)))
        {
            bRaged = true;
            if (FollowTarget(target, rageSpeed))
            {
                Vector3 destination = transform.position + (target.position - transform.position).normalized * rageSpeed;
                MoveTowards(destination, rageSpeed);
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

    /// <summary>
    /// On the first frame in melee range the timer stores Time.time + EMPTimeCharge, for example 10
    /// + 4 = 14. From the first frame after 14 spent in melee range, the target takes EMPDamage,
    /// nearby enemies are struck and the bot dies exploded. The timer is never reset, so returning
    /// to range after the deadline detonates at once.
    /// </summary>
    protected bool EMPAttack()
    {
        Profiler.BeginSample("EMPAttack()");
        Vector3 offset = target.position - transform.position;
        if ((bEMPCharged == true)&&(offset.sqrMagnitude < (meleeDistance * meleeDistance)))
        {
            if ((offset.sqrMagnitude > ((meleeDistance-meleeThresshold) * (meleeDistance-meleeThresshold))))
            {
                Vector3 destination = transform.position + (target.position - transform.position).normalized * rageSpeed;
                MoveTowards(destination, rageSpeed);
            }
            else
            {
                HaltMovement(offset);
            }

            if (EMPChargedTimer > 0.0f)
            {
                if (Time.time > EMPChargedTimer)
                {
                    // damage player
                    target.SendMessage("TakePain", EMPDamage);
                    EMPExplosion();
                    Death(null, DeathType.Exploded);
                }
            }
            else if (EMPChargedTimer == 0.0f)
            {
                //Charging our EMP
                EMPChargedTimer += Time.time + EMPTimeCharge;
            }

            Profiler.EndSample();
            return true;
        }
        Profiler.EndSample();
        return false;
    }

    /// <summary>
    /// A new swing starts only after all four attack animations have passed their end
    /// (normalizedTime above 1); the integer Random.Range excludes 4, giving each attack an equal
    /// chance.
    /// </summary>
    protected bool CloseAttack()
    {
        Profiler.BeginSample("CloseAttack()");
        Vector3 offset = target.position - transform.position;
        if (offset.sqrMagnitude < (meleeDistance * meleeDistance))
        {
            if ((offset.sqrMagnitude > ((meleeDistance-meleeThresshold) * (meleeDistance-meleeThresshold))))
            {
                Vector3 destination = transform.position + (target.position - transform.position).normalized * rageSpeed;
                MoveTowards(destination, rageSpeed);
            }
            else
            {
                HaltMovement(target.position - transform.position);
            }

            if (attackA.normalizedTime > 1 && attackB.normalizedTime > 1 && attackC.normalizedTime > 1 && attackD.normalizedTime > 1)
            {
                int rand = Random.Range(0, 4);
                if (rand == 0)
                {
                    attackA.normalizedTime = 0f;
                    BroadcastMessage("PlayBotAttackA", SendMessageOptions.DontRequireReceiver);
                }
                else if (rand == 1)
                {
                    attackB.normalizedTime = 0f;;
                    BroadcastMessage("PlayBotAttackB", SendMessageOptions.DontRequireReceiver);
                }
                else if (rand == 2)
                {
                    attackC.normalizedTime = 0f;;
                    BroadcastMessage("PlayBotAttackC", SendMessageOptions.DontRequireReceiver);
                }
                else if (rand == 3)
                {
                    attackD.normalizedTime = 0f;;
                    BroadcastMessage("PlayBotAttackD", SendMessageOptions.DontRequireReceiver);
                }
            }

            Profiler.EndSample();
            return true;
        }
        Profiler.EndSample();
        return false;
    }

    /// <summary>
    /// Every attack callback below routes here, so all four attacks deal the same meleeDamage.
    /// </summary>
    protected void MeleeTarget()
    {
        if (target)
        {
            target.SendMessage("TakePain", meleeDamage);
        }
    }

    /// <summary>
    /// Any hit, whatever its source, switches the target to the player and enrages the bot. When
    /// the base call returns true, a charged bot fires its EMP; otherwise the collider death effect
    /// spawns at the hit point, facing along the surface normal.
    /// </summary>
    protected override bool TakeHitInfo(HitInfo hi)
    {
        bool b = base.TakeHitInfo(hi);
        target = player;
        bRaged = true;
        if (b)
        {
            if(bEMPCharged)
                EMPExplosion();
            else if (deathColliderFXPrefab)
            {
                GameObject fxGo = Instantiate(deathColliderFXPrefab, hi.hit.point, Quaternion.LookRotation(hi.hit.normal)) as GameObject;
                fxGo.SendMessage("Emit", SendMessageOptions.DontRequireReceiver);
            }
        }
        return b;
    }

    /// <summary>
    /// Reaches every collider on the Enemy layer within empRadius: each one is told through
    /// EMPStruck to freeze for empDebuffDuration and is sent a HitInfo carrying EMPDamage.
    /// </summary>
    protected void EMPExplosion()
    {
        LayerMask layer = (1 << LayerMask.NameToLayer("Enemy"));
        Collider[] colliderList = Physics.OverlapSphere(transform.position, empRadius, layer);
        foreach (Collider c in colliderList)
        {
            c.gameObject.SendMessage("EMPStruck", empDebuffDuration, SendMessageOptions.DontRequireReceiver);
            // The RaycastHit carries no collider; its point and normal are where the pulse meets
            // the struck collider, facing back to the bot, for the receivers' hit effects.
            RaycastHit hit = new RaycastHit();
            // Without a botCenter the pulse spreads from the bot's own position, as the death FX do.
            Vector3 direction = (c.transform.position - (botCenter ? botCenter.transform : transform).position).normalized;
            hit.point = c.ClosestPointOnBounds(transform.position);
            hit.normal = -direction;
            HitInfo hItem = new HitInfo(hit, direction, EMPDamage, EMPDamage, this.gameObject);
            c.gameObject.SendMessage("TakeHitInfo", hItem, SendMessageOptions.DontRequireReceiver);
        }
    }
    
    /// <summary>
    /// Each strike replaces the end time, so a later, shorter debuff can cut an earlier one short;
    /// struck at time 5 with a duration of 2, the bot halts until 7.
    /// </summary>
    public void EMPStruck(float duration)
    {
        empDBTime = Time.time + duration;
    }

    /// <summary>
    /// The effect spawns one unit along the centre's up axis. A charged bot also throws its ragdoll
    /// parts apart with force 2000, radius 4 and an upward bias of 0.7.
    /// </summary>
    protected override void SpawnDeathEffect()
    {
        BroadcastMessage("PlayDeathSound");
        if (deathFXPrefab)
        {
            Transform t = transform;
            if (botCenter)
            {
                t = botCenter.transform;
            }
            GameObject fxGo = Instantiate(deathFXPrefab, t.position + t.up, Quaternion.identity) as GameObject;
            fxGo.SendMessage("Emit", SendMessageOptions.DontRequireReceiver);
        }

        if (bEMPCharged)
        {
            foreach (GameObject part in ragdollparts)
            {
                if (part.rigidbody)
                {
                    part.rigidbody.AddExplosionForce(2000, (botCenter ? botCenter.transform : transform).position, 4.0f, 0.7f);
                }
            }
        }
    }

    void AttackCB_A()
    {
        MeleeTarget();
    }

    void AttackCB_B()
    {
        MeleeTarget();
    }

    void AttackCB_C()
    {
        MeleeTarget();
    }

    void AttackCB_D()
    {
        MeleeTarget();
    }

    protected void ExplodeEffect()
    {
    }
}
