// Part of the plain stand-in of the Unity engine (stubs/UnityEngine): plain physics. Colliders with
// world bounds and simple shapes (boxes as world AABBs, spheres, vertical capsules), rigidbodies that
// integrate forces and gravity and are pushed out of solids, character joints that break under the
// weight of their body when their break force is below it (OnJointBreak), the character controller,
// raycasts and overlap queries, trigger and collision messages (DESIGN.md, "Physics, plain").
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A plain physics layer: each collider is reduced to a world axis-aligned box, a sphere or a
    /// vertical capsule. Physics.Simulate runs Rigidbody.Step for each active body, then sends
    /// collision and trigger messages by comparing this step's contact and overlap pairs with the
    /// previous step's, which it keeps in static lists. CharacterController.Move sweeps its capsule
    /// in sub-steps against the solids near its path. Raycasts, linecasts and overlap queries test
    /// the same reduced shapes, so results can differ from Unity's wherever those shapes do.
    /// </summary>
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    /// <summary>
    /// Holds only a name, and nothing in this stub reads a collider's material. In Unity, the
    /// material's friction and bounciness shape every contact.
    /// </summary>
    public sealed class PhysicMaterial : Object
    {
        public PhysicMaterial() { name = "New PhysicMaterial"; }
        public PhysicMaterial(string name) { this.name = name; }
    }

    /// <summary>A collider's world shape: a box (its AABB), a sphere (center a) or a vertical capsule (segment a-b).</summary>
    internal struct Shape
    {
        public const int Box = 0, Sphere = 1, Capsule = 2;
        public int kind;
        public Bounds box;
        public Vector3 a, b;
        public float r;
    }

    public class Collider : Component
    {
        internal bool m_Enabled = true, m_IsTrigger, m_OwnMaterial;
        internal PhysicMaterial m_Material;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public PhysicMaterial sharedMaterial { get { return m_Material; } set { m_Material = value; m_OwnMaterial = false; } }
        public PhysicMaterial material
        {
            get
            {
                if (!m_OwnMaterial) { m_Material = new PhysicMaterial((m_Material != null ? m_Material.name : "Default") + " (Instance)"); m_OwnMaterial = true; }
                return m_Material;
            }
            set { m_Material = value; m_OwnMaterial = true; }
        }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        public Bounds bounds { get { return WorldShape().box; } }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = default(RaycastHit);
            return m_Enabled && m_GameObject != null && m_GameObject.m_Active && Physics.RayShape(this, WorldShape(), ray.origin, ray.direction, distance, out hitInfo);
        }

        internal virtual Shape WorldShape() { return new Shape { kind = Shape.Box, box = new Bounds(transform.position, Vector3.zero) }; }
        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            if (m_OwnMaterial && m_Material != null) m_Material = new PhysicMaterial(m_Material.name);
        }
    }

    public sealed class BoxCollider : Collider
    {
        internal Vector3 m_Center = Vector3.zero, m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        /// <summary>
        /// The shape is the world axis-aligned box around the rotated box. A rotated box therefore
        /// collides, takes rays and answers overlaps as that larger box, unlike Unity, which uses
        /// the oriented box itself.
        /// </summary>
        internal override Shape WorldShape() { return new Shape { kind = Shape.Box, box = Physics.BoxBounds(transform, m_Center, m_Size) }; }
    }

    public sealed class SphereCollider : Collider
    {
        internal Vector3 m_Center = Vector3.zero;
        internal float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        internal override Shape WorldShape()
        {
            Vector3 c = transform.TransformPoint(m_Center), s = Physics.Abs(transform.lossyScale);
            float r = Mathf.Abs(m_Radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
            return new Shape { kind = Shape.Sphere, a = c, b = c, r = r, box = new Bounds(c, Vector3.one * (2f * r)) };
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        internal Vector3 m_Center = Vector3.zero;
        internal float m_Radius = 0.5f, m_Height = 2f;
        internal int m_Direction = 1;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }
        internal override Shape WorldShape()
        {
            int axis = Mathf.Clamp(m_Direction, 0, 2);
            Vector3 s = Physics.Abs(transform.lossyScale);
            float r = Mathf.Abs(m_Radius) * Mathf.Max(s[(axis + 1) % 3], s[(axis + 2) % 3]);
            float half = Mathf.Max(0f, Mathf.Abs(m_Height) * s[axis] * 0.5f - r);
            Vector3 local = Vector3.one * (2f * Mathf.Abs(m_Radius));
            local[axis] = Mathf.Max(Mathf.Abs(m_Height), 2f * Mathf.Abs(m_Radius));
            Vector3 c = transform.TransformPoint(m_Center);
            // The segment always runs along world up, whatever direction and rotation are set;
            // only the bounds box follows them. In Unity, the capsule lies along the chosen local
            // axis of the rotated transform.
            return new Shape { kind = Shape.Capsule, a = c - Vector3.up * half, b = c + Vector3.up * half, r = r, box = Physics.BoxBounds(transform, m_Center, local) };
        }
    }

    public sealed class CharacterController : Collider
    {
        internal Vector3 m_Center = Vector3.zero;
        internal float m_Height = 2f, m_Radius = 0.5f, m_SlopeLimit = 45f, m_StepOffset = 0.3f;
        internal bool m_DetectCollisions = true;
        // per-run state (reset in clones)
        internal bool m_IsGrounded;
        internal Vector3 m_Velocity;
        internal float m_VerticalSpeed;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        /// <summary>
        /// slopeLimit is only stored and Move never reads it. In Unity, the controller is kept from
        /// walking up slopes steeper than this angle.
        /// </summary>
        public float slopeLimit { get { return m_SlopeLimit; } set { m_SlopeLimit = value; } }
        public float stepOffset { get { return m_StepOffset; } set { m_StepOffset = value; } }
        public bool detectCollisions { get { return m_DetectCollisions; } set { m_DetectCollisions = value; } }
        public bool isGrounded { get { return m_IsGrounded; } }
        public Vector3 velocity { get { return m_Velocity; } }

        /// <summary>World center, radius and half of the total height (at least the radius).</summary>
        void Dims(out Vector3 c, out float r, out float hh)
        {
            Vector3 s = Physics.Abs(transform.lossyScale);
            c = transform.TransformPoint(m_Center);
            r = Mathf.Abs(m_Radius) * Mathf.Max(s.x, s.z);
            hh = Mathf.Max(Mathf.Abs(m_Height) * s.y * 0.5f, r);
        }
        internal override Shape WorldShape()
        {
            Dims(out Vector3 c, out float r, out float hh);
            return new Shape { kind = Shape.Capsule, a = c - Vector3.up * (hh - r), b = c + Vector3.up * (hh - r), r = r, box = new Bounds(c, new Vector3(2f * r, 2f * hh, 2f * r)) };
        }
        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            m_IsGrounded = false; m_Velocity = Vector3.zero; m_VerticalSpeed = 0f;
        }

        bool Blocks(Collider o)
        {
            if (o == this || o.m_IsTrigger || Physics.SameBranch(transform, o.transform) || Physics.Ignored(this, o)) return false;
            if (o is CharacterController cc && !cc.m_DetectCollisions) return false;
            Rigidbody rb = o.attachedRigidbody;
            return rb == null || rb.m_DetectCollisions;
        }

        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            if (m_IsGrounded) m_VerticalSpeed = 0f;
            m_VerticalSpeed += Physics.gravity.y * dt;
            Move(new Vector3(speed.x, 0f, speed.z) * dt + new Vector3(0f, m_VerticalSpeed * dt, 0f));
            if (m_IsGrounded) m_VerticalSpeed = 0f;
            return m_IsGrounded;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!m_Enabled || m_GameObject == null || !m_GameObject.m_Active)
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            const float eps = 1e-3f;
            Dims(out Vector3 c, out float r, out float hh);
            Vector3 start = c;
            float len = motion.magnitude;
            Vector3 dir = len > 0f ? motion / len : Vector3.zero;

            Vector3 ext = new Vector3(r, hh, r) + Vector3.one * (m_StepOffset + 0.1f);
            Bounds sweep = new Bounds(c, ext * 2f);
            sweep.Encapsulate(new Bounds(c + motion, ext * 2f));
            var solids = new List<(Collider col, Shape s)>();
            foreach (Collider o in Physics.Colliders())
            {
                if (o.m_IsTrigger) continue;
                Shape s = o.WorldShape();
                if (s.box.Intersects(sweep) && Blocks(o)) solids.Add((o, s));
            }

            var hits = new List<ControllerColliderHit>();
            void Hit(Collider o, Vector3 point, Vector3 normal)
            {
                if (hits.Any(h => h.m_Collider == (object)o)) return;
                hits.Add(new ControllerColliderHit
                {
                    m_Controller = this, m_Collider = o, m_Point = point, m_Normal = normal,
                    m_MoveDirection = dir
                });
            }

            CollisionFlags flags = CollisionFlags.None;
            int n = len <= 0f ? 1 : Mathf.Clamp(Mathf.CeilToInt(len / Mathf.Max(r * 0.5f, 0.01f)), 1, 4096);
            Vector3 step = motion / n;
            Vector3 fallback = new Vector3(-dir.x, 0f, -dir.z);
            fallback = fallback.sqrMagnitude > 1e-8f ? fallback.normalized : Vector3.right;
            for (int i = 0; i < n; i++)
            {
                // sideways: walls push the capsule out; low obstacles, and any whose top is nearer than the push, are stepped onto
                c.x += step.x; c.z += step.z;
                for (int pass = 0; pass < 2; pass++)
                    foreach (var (o, s) in solids)
                    {
                        float feet = c.y - hh;
                        if (!Physics.HorizontalPush(s, c, feet + r, c.y + hh - r, r, fallback, out Vector3 push, out Vector3 point)) continue;
                        float top = s.box.max.y;
                        // The second test lifts the controller onto any top nearer than the
                        // sideways push. That can raise it by more than stepOffset, for example
                        // onto a 1 m box when the push is 1.2 m, unlike Unity, which climbs no
                        // step higher than stepOffset.
                        if (top > feet && (top <= feet + m_StepOffset + eps || top - feet < push.magnitude))
                        {
                            c.y = top + hh;
                            flags |= CollisionFlags.Below;
                            Hit(o, new Vector3(Mathf.Clamp(c.x, s.box.min.x, s.box.max.x), top, Mathf.Clamp(c.z, s.box.min.z, s.box.max.z)), Vector3.up);
                        }
                        else
                        {
                            c += push;
                            flags |= CollisionFlags.Sides;
                            Hit(o, point, push.normalized);
                        }
                    }
                // vertically: stop on tops below, under bottoms above
                if (step.y < 0f)
                {
                    float feet = c.y - hh, to = feet + step.y, best = float.NegativeInfinity;
                    Collider hit = null; Bounds hb = default(Bounds);
                    foreach (var (o, s) in solids)
                    {
                        float top = s.box.max.y;
                        if (top <= feet + eps && top > to && top > best && Physics.Footprint(s.box, c, r)) { best = top; hit = o; hb = s.box; }
                    }
                    if (hit == null) c.y += step.y;
                    else
                    {
                        c.y = best + hh;
                        flags |= CollisionFlags.Below;
                        Hit(hit, new Vector3(Mathf.Clamp(c.x, hb.min.x, hb.max.x), best, Mathf.Clamp(c.z, hb.min.z, hb.max.z)), Vector3.up);
                    }
                }
                else if (step.y > 0f)
                {
                    float head = c.y + hh, to = head + step.y, best = float.PositiveInfinity;
                    Collider hit = null; Bounds hb = default(Bounds);
                    foreach (var (o, s) in solids)
                    {
                        float bottom = s.box.min.y;
                        if (bottom >= head - eps && bottom < to && bottom < best && Physics.Footprint(s.box, c, r)) { best = bottom; hit = o; hb = s.box; }
                    }
                    if (hit == null) c.y += step.y;
                    else
                    {
                        c.y = best - hh;
                        flags |= CollisionFlags.Above;
                        Hit(hit, new Vector3(Mathf.Clamp(c.x, hb.min.x, hb.max.x), best, Mathf.Clamp(c.z, hb.min.z, hb.max.z)), Vector3.down);
                    }
                }
            }

            Vector3 moved = c - start;
            transform.position = transform.position + moved;
            m_IsGrounded = (flags & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            m_Velocity = dt > 0f ? moved / dt : Vector3.zero;
            foreach (ControllerColliderHit h in hits)
                if (m_GameObject != null && !m_Destroyed) Host.SendPhysics(m_GameObject, "OnControllerColliderHit", h);
            return flags;
        }
    }

    public sealed class Rigidbody : Component
    {
        internal Vector3 m_Velocity, m_CenterOfMass;
        internal float m_Mass = 1f, m_Drag;
        internal bool m_DetectCollisions = true, m_FreezeRotation, m_IsKinematic, m_UseGravity = true;
        // per-run state (reset in clones): acceleration gathered for the next step
        internal Vector3 m_Accel;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public Vector3 centerOfMass { get { return m_CenterOfMass; } set { m_CenterOfMass = value; } }
        public bool detectCollisions { get { return m_DetectCollisions; } set { m_DetectCollisions = value; } }
        public bool freezeRotation { get { return m_FreezeRotation; } set { m_FreezeRotation = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }

        float InvMass { get { return 1f / Mathf.Max(m_Mass, 1e-7f); } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_IsKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_Accel += force * InvMass; break;
                case ForceMode.Acceleration: m_Accel += force; break;
                case ForceMode.Impulse: m_Velocity += force * InvMass; break;
                case ForceMode.VelocityChange: m_Velocity += force; break;
            }
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f); }
        /// <summary>A one-step push away from the explosion, falling off linearly to the radius (0: no fall-off);
        /// the direction is taken from a point upwardsModifier below the explosion.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            Collider col = OwnCollider(false);
            Vector3 center = col != null ? col.bounds.center : transform.TransformPoint(m_CenterOfMass);
            Vector3 nearest = col != null ? col.ClosestPointOnBounds(explosionPosition) : center;
            float dist = Vector3.Distance(nearest, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 d = center - (explosionPosition - Vector3.up * upwardsModifier);
            d = d.sqrMagnitude > 1e-12f ? d / d.magnitude : Vector3.up;
            // The push goes only into linear acceleration. The body never turns, because this stub
            // has no angular motion, unlike Unity, which applies the force at the body's point
            // nearest the explosion and so can also spin it.
            AddForce(d * (explosionForce * scale), ForceMode.Force);
        }

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            m_Accel = Vector3.zero;
        }

        /// <summary>The body's own collider: an enabled collider on the same object (solid only if asked), else
        /// one on a child object that belongs to this body (a compound collider, as ragdoll parts have).</summary>
        internal Collider OwnCollider(bool solid)
        {
            foreach (Collider c in GetComponents<Collider>())
                if (c.m_Enabled && !(solid && c.m_IsTrigger)) return c;
            foreach (Collider c in GetComponentsInChildren<Collider>())
                if (c.m_Enabled && !(solid && c.m_IsTrigger) && c.attachedRigidbody == this) return c;
            return null;
        }

        bool Touches(Collider own, Collider o)
        {
            if (o == own || !o.m_Enabled || o.m_IsTrigger || Physics.Ignored(own, o)) return false;
            Transform t = transform, ot = o.transform;
            if (Physics.SameBranch(t, ot)) return false;
            Rigidbody orb = o.attachedRigidbody;
            if (orb != null && (!orb.m_DetectCollisions || ot.root == t.root)) return false;   // parts of one body (e.g. a ragdoll)
            return !(o is CharacterController cc && !cc.m_DetectCollisions);
        }

        /// <summary>One fixed step: integrate, move in sub-steps and push out of solids; contacts are gathered.</summary>
        internal void Step(float dt, Vector3 start, List<Collider> all, List<Physics.Pair> contacts, HashSet<(int, int)> keys)
        {
            if (m_IsKinematic) { m_Accel = Vector3.zero; return; }
            // A joint breaks when its break force is below the weight its body bears: OnJointBreak, then it is removed.
            foreach (CharacterJoint j in GetComponents<CharacterJoint>())
                if (j.m_BreakForce < m_Mass * Physics.gravity.magnitude)
                {
                    Host.SendPhysics(m_GameObject, "OnJointBreak", j.m_BreakForce);
                    Destroy(j);
                }
            transform.position = start;   // a moving body is not carried along by a parent body's move
            Vector3 acc = m_Accel + (m_UseGravity ? Physics.gravity : Vector3.zero);
            m_Velocity = (m_Velocity + acc * dt) * Mathf.Clamp01(1f - m_Drag * dt);
            m_Accel = Vector3.zero;
            Vector3 move = m_Velocity * dt;
            Collider own = m_DetectCollisions ? OwnCollider(true) : null;
            if (own == null) { transform.position = transform.position + move; return; }

            Bounds me = own.bounds, sweep = me;
            sweep.Encapsulate(new Bounds(me.center + move, me.size));
            sweep.Expand(0.1f);
            var others = new List<(Collider col, Bounds b)>();
            foreach (Collider o in all)
            {
                if (o.m_IsTrigger || !o.m_Enabled) continue;
                Bounds ob = o.bounds;
                if (ob.Intersects(sweep) && Touches(own, o)) others.Add((o, ob));
            }
            Vector3 e = me.extents;
            float minExt = Mathf.Max(0.02f, Mathf.Min(e.x, Mathf.Min(e.y, e.z)));
            int n = Mathf.Clamp(Mathf.CeilToInt(move.magnitude / minExt), 1, 64);
            for (int i = 0; i < n; i++)
            {
                transform.position = transform.position + move / n;
                me = own.bounds;
                foreach (var (o, ob) in others)
                {
                    Vector3 lo = Physics.Max3(me.min, ob.min), hi = Physics.Min3(me.max, ob.max), ov = hi - lo;
                    if (ov.x < -1e-4f || ov.y < -1e-4f || ov.z < -1e-4f) continue;
                    int axis = ov.x <= ov.y && ov.x <= ov.z ? 0 : ov.y <= ov.z ? 1 : 2;
                    float side = me.center[axis] - ob.center[axis];
                    float sign = side > 0f ? 1f : side < 0f ? -1f : (m_Velocity[axis] <= 0f ? 1f : -1f);
                    Vector3 normal = Vector3.zero; normal[axis] = sign;
                    (int, int) key = Physics.Key(own, o);
                    if (keys.Add(key))
                    {
                        contacts.Add(new Physics.Pair { a = own, b = o, key = key, point = (lo + hi) * 0.5f, normal = normal });
                    }
                    // The response only moves the body out along the axis of least overlap and
                    // zeroes the velocity toward the other collider. There is no bounce, friction
                    // or rotation, unlike Unity, where materials and mass give contacts bounce,
                    // friction and torque.
                    if (ov[axis] <= 0f) continue;
                    transform.position = transform.position + normal * ov[axis];
                    me.center += normal * ov[axis];
                    if (m_Velocity[axis] * sign < 0f) { Vector3 v = m_Velocity; v[axis] = 0f; m_Velocity = v; }
                }
            }
        }
    }

    /// <summary>
    /// Nothing constrains the body to connectedBody, and breakTorque is only stored. The joint's
    /// one effect is breaking in Rigidbody.Step when breakForce is below its body's weight, unlike
    /// Unity, whose joint holds the body to its connected body and breaks on the force or torque it
    /// actually carries.
    /// </summary>
    public sealed class CharacterJoint : Component
    {
        internal float m_BreakForce = float.PositiveInfinity, m_BreakTorque = float.PositiveInfinity;
        internal Rigidbody m_ConnectedBody;
        public float breakForce { get { return m_BreakForce; } set { m_BreakForce = value; } }
        public float breakTorque { get { return m_BreakTorque; } set { m_BreakTorque = value; } }
        public Rigidbody connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
    }

    /// <summary>A contact as one side sees it: the other side's collider, object and body.</summary>
    public class Collision
    {
        internal ContactPoint[] m_Contacts = new ContactPoint[0];
        internal Collider m_Collider;
        public ContactPoint[] contacts { get { return m_Contacts; } }
        public Collider collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
    }

    public sealed class ControllerColliderHit
    {
        internal CharacterController m_Controller;
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal, m_MoveDirection;
        public CharacterController controller { get { return m_Controller; } }
        public Collider collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Vector3 moveDirection { get { return m_MoveDirection; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly Vector3 s_DefaultGravity = new Vector3(0f, -9.81f, 0f);
        static Vector3 s_Gravity = s_DefaultGravity;
        static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();
        static List<Pair> s_Triggers = new List<Pair>(), s_Contacts = new List<Pair>();

        /// <summary>Two colliders in touch (a contact) or overlap (a trigger); normal points from b to a.</summary>
        internal sealed class Pair
        {
            public Collider a, b;
            public (int, int) key;
            public Vector3 point, normal;
        }

        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

        internal static void Reset()
        {
            s_Gravity = s_DefaultGravity;
            s_Ignored.Clear(); s_Triggers.Clear(); s_Contacts.Clear();
        }

        // ------------------------------------------------------------ helpers

        internal static (int, int) Key(Collider a, Collider b)
        {
            int x = a.m_InstanceID, y = b.m_InstanceID;
            return x < y ? (x, y) : (y, x);
        }
        internal static bool Ignored(Collider a, Collider b) { return s_Ignored.Count > 0 && s_Ignored.Contains(Key(a, b)); }
        internal static bool SameBranch(Transform a, Transform b) { return a.IsChildOf(b) || b.IsChildOf(a); }
        /// <summary>Enabled colliders on active objects of the scene.</summary>
        internal static IEnumerable<Collider> Colliders() { return Host.Behaviours<Collider>().Where(c => c.m_Enabled); }
        static bool InMask(Collider c, int mask) { return (mask & (1 << c.m_GameObject.layer)) != 0; }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
        internal static Vector3 Min3(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        internal static Vector3 Max3(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

        /// <summary>World AABB of a local box (center, size) under the transform, rotation included.</summary>
        internal static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 h = Abs(Vector3.Scale(size, t.lossyScale)) * 0.5f;
            Quaternion q = t.rotation;
            Vector3 ax = Abs(q * Vector3.right), ay = Abs(q * Vector3.up), az = Abs(q * Vector3.forward);
            return new Bounds(t.TransformPoint(center), (ax * h.x + ay * h.y + az * h.z) * 2f);
        }

        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        static float SegSegSqr(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            if (a <= 1e-12f && e <= 1e-12f) return r.sqrMagnitude;
            if (a <= 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            return (p1 + d1 * s - (p2 + d2 * t)).sqrMagnitude;
        }

        static float SegBoxSqr(Vector3 p, Vector3 q, Bounds box)
        {
            if ((q - p).sqrMagnitude < 1e-12f) return box.SqrDistance(p);
            float lo = 0f, hi = 1f;   // the squared distance to a box is convex along the segment
            for (int i = 0; i < 50; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (box.SqrDistance(Vector3.Lerp(p, q, m1)) <= box.SqrDistance(Vector3.Lerp(p, q, m2))) hi = m2; else lo = m1;
            }
            return Math.Min(box.SqrDistance(Vector3.Lerp(p, q, (lo + hi) * 0.5f)), Math.Min(box.SqrDistance(p), box.SqrDistance(q)));
        }

        /// <summary>Distance from the segment p-q to the shape's solid (0 when they meet).</summary>
        static float SegmentDistance(Shape s, Vector3 p, Vector3 q)
        {
            switch (s.kind)
            {
                case Shape.Box: return Mathf.Sqrt(SegBoxSqr(p, q, s.box));
                case Shape.Sphere: return Mathf.Max(0f, Vector3.Distance(ClosestOnSegment(s.a, p, q), s.a) - s.r);
                default: return Mathf.Max(0f, Mathf.Sqrt(SegSegSqr(p, q, s.a, s.b)) - s.r);
            }
        }

        static float Gap(float lo1, float hi1, float lo2, float hi2) { return Mathf.Max(0f, Mathf.Max(lo2 - hi1, lo1 - hi2)); }

        /// <summary>The controller's circle (center c, radius r) over the box's horizontal rectangle.</summary>
        internal static bool Footprint(Bounds b, Vector3 c, float r)
        {
            float dx = Mathf.Max(0f, Mathf.Max(b.min.x - c.x, c.x - b.max.x)), dz = Mathf.Max(0f, Mathf.Max(b.min.z - c.z, c.z - b.max.z));
            float rr = r - 1e-4f;
            return rr > 0f && dx * dx + dz * dz < rr * rr;
        }

        /// <summary>If the vertical capsule (axis through c from y0 to y1, radius r) overlaps the shape,
        /// the horizontal move that separates them and the shape's point nearest the capsule.</summary>
        internal static bool HorizontalPush(Shape s, Vector3 c, float y0, float y1, float r, Vector3 fallback, out Vector3 push, out Vector3 point)
        {
            const float eps = 1e-4f;
            push = Vector3.zero;
            float R = r, dy, dx, dz;
            bool inRect = false;
            Bounds b = s.box;
            if (s.kind == Shape.Box)
            {
                dy = Gap(y0, y1, b.min.y, b.max.y);
                float qx = Mathf.Clamp(c.x, b.min.x, b.max.x), qz = Mathf.Clamp(c.z, b.min.z, b.max.z);
                dx = c.x - qx; dz = c.z - qz;
                inRect = dx == 0f && dz == 0f;
                point = new Vector3(qx, Mathf.Clamp(c.y, b.min.y, b.max.y), qz);
            }
            else
            {
                dy = Gap(y0, y1, s.a.y, s.b.y);
                R += s.r;
                dx = c.x - s.a.x; dz = c.z - s.a.z;
                float l = Mathf.Sqrt(dx * dx + dz * dz);
                Vector3 toward = l > 1e-6f ? new Vector3(dx / l, 0f, dz / l) : fallback;
                point = new Vector3(s.a.x, Mathf.Clamp(c.y, s.a.y, s.b.y), s.a.z) + toward * s.r;
            }
            if (dy >= R - eps) return false;
            float need = Mathf.Sqrt(R * R - dy * dy), dh = Mathf.Sqrt(dx * dx + dz * dz);
            if (dh >= need - eps) return false;
            if (!inRect && dh > 1e-6f) { push = new Vector3(dx / dh, 0f, dz / dh) * (need - dh); return true; }
            if (s.kind != Shape.Box) { push = fallback * need; return true; }
            float[] d = { c.x - b.min.x + need, b.max.x - c.x + need, c.z - b.min.z + need, b.max.z - c.z + need };
            int k = 0;
            for (int i = 1; i < 4; i++) if (d[i] < d[k]) k = i;
            push = k == 0 ? Vector3.left * d[0] : k == 1 ? Vector3.right * d[1] : k == 2 ? Vector3.back * d[2] : Vector3.forward * d[3];
            return true;
        }

        // ------------------------------------------------------------ rays

        static bool RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc < 0f) return false;   // starts inside
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            if (t < 0f) return false;
            n = r > 0f ? (o + d * t - c) / r : -d;
            return true;
        }

        static bool RayBox(Bounds box, Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            Vector3 lo = box.min, hi = box.max;
            if (o.x > lo.x && o.x < hi.x && o.y > lo.y && o.y < hi.y && o.z > lo.z && o.z < hi.z) return false;   // starts inside
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity, sign = 0f;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i], s = -1f;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1f; }
                if (t1 > tNear) { tNear = t1; axis = i; sign = s; }
                if (t2 < tFar) tFar = t2;
            }
            if (axis < 0 || tNear > tFar || tNear < 0f) return false;
            t = tNear;
            n[axis] = sign;
            return true;
        }

        static bool RayCapsule(Vector3 a, Vector3 b, float r, Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity; n = Vector3.zero;
            if ((ClosestOnSegment(o, a, b) - o).sqrMagnitude < r * r) return false;   // starts inside
            float A = d.x * d.x + d.z * d.z;
            if (A > 1e-12f)
            {
                float ox = o.x - a.x, oz = o.z - a.z, B = ox * d.x + oz * d.z, C = ox * ox + oz * oz - r * r, disc = B * B - A * C;
                if (disc >= 0f)
                {
                    float tc = (-B - Mathf.Sqrt(disc)) / A, y = o.y + d.y * tc;
                    if (tc >= 0f && y >= a.y && y <= b.y) { t = tc; n = new Vector3(ox + d.x * tc, 0f, oz + d.z * tc) / r; }
                }
            }
            if (RaySphere(a, r, o, d, out float ta, out Vector3 na) && ta < t) { t = ta; n = na; }
            if (RaySphere(b, r, o, d, out float tb, out Vector3 nb) && tb < t) { t = tb; n = nb; }
            return !float.IsPositiveInfinity(t);
        }

        internal static bool RayShape(Collider c, Shape s, Vector3 o, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            float len = direction.magnitude;
            if (!(len > 1e-8f) || !(maxDistance >= 0f)) return false;
            Vector3 d = direction / len;
            float t; Vector3 n;
            bool ok = s.kind == Shape.Box ? RayBox(s.box, o, d, out t, out n)
                    : s.kind == Shape.Sphere ? RaySphere(s.a, s.r, o, d, out t, out n)
                    : RayCapsule(s.a, s.b, s.r, o, d, out t, out n);
            if (!ok || t > maxDistance) return false;
            hit = new RaycastHit { m_Collider = c, m_Point = o + d * t, m_Normal = n, m_Distance = t };
            return true;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
                if (InMask(c, layerMask) && RayShape(c, c.WorldShape(), origin, direction, distance, out RaycastHit h)) hits.Add(h);
            return hits.OrderBy(h => h.m_Distance).ToList();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            List<RaycastHit> hits = Cast(origin, direction, distance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction) { return Raycast(origin, direction, out RaycastHit _, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { return Raycast(origin, direction, out RaycastHit _, distance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) { return Raycast(origin, direction, out RaycastHit _, distance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(origin, direction, out hitInfo, distance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray.origin, ray.direction, out hitInfo, distance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask); }
        public static bool Raycast(Ray ray, float distance) { return Raycast(ray.origin, ray.direction, out RaycastHit _, distance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float distance, int layerMask) { return Raycast(ray.origin, ray.direction, out RaycastHit _, distance, layerMask); }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) { return Cast(origin, direction, distance, layerMask).ToArray(); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return RaycastAll(ray.origin, ray.direction, distance, layerMask); }
        public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray.origin, ray.direction, distance, DefaultRaycastLayers); }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask);
        }
        public static bool Linecast(Vector3 start, Vector3 end) { return Linecast(start, end, out RaycastHit _, DefaultRaycastLayers); }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) { return Linecast(start, end, out RaycastHit _, layerMask); }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { return Linecast(start, end, out hitInfo, DefaultRaycastLayers); }

        // ------------------------------------------------------------ overlaps

        /// <summary>Colliders (triggers included) within radius of the position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders().Where(c => InMask(c, layerMask) && SegmentDistance(c.WorldShape(), position, position) <= radius).ToArray();
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, DefaultRaycastLayers); }

        /// <summary>True if a solid collider (no trigger) meets the capsule swept from start to end.</summary>
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layermask)
        {
            foreach (Collider c in Colliders())
            {
                if (c.m_IsTrigger || !InMask(c, layermask)) continue;
                float d = SegmentDistance(c.WorldShape(), start, end);
                // Triggers are always skipped here. In Unity, with the default query setting,
                // CheckCapsule and CheckSphere also report trigger colliders.
                if (d < radius || d <= 0f) return true;
            }
            return false;
        }
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius) { return CheckCapsule(start, end, radius, DefaultRaycastLayers); }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return CheckCapsule(position, position, radius, layerMask); }
        public static bool CheckSphere(Vector3 position, float radius) { return CheckCapsule(position, position, radius, DefaultRaycastLayers); }

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) { Debug.LogError("Physics.IgnoreCollision: a collider is null"); return; }
            if (ignore) s_Ignored.Add(Key(collider1, collider2)); else s_Ignored.Remove(Key(collider1, collider2));
        }

        // ------------------------------------------------------------ the fixed step

        /// <summary>Collision and trigger messages reach disabled scripts too, as the engine sends them.</summary>
        static void Send(Collider target, string message, object value)
        {
            GameObject go = target.m_GameObject;
            if (go != null && !go.m_Destroyed) Host.Send(new[] { go }, message, value, SendMessageOptions.DontRequireReceiver);
        }

        static Collision Seen(Collider other, Pair p, bool enter, bool fromA)
        {
            var col = new Collision { m_Collider = other };
            if (!enter) return col;
            col.m_Contacts = new[] { new ContactPoint { m_Point = p.point, m_Normal = fromA ? p.normal : Vector3.zero - p.normal } };
            return col;
        }

        /// <summary>One fixed step: rigidbodies move and collide, then trigger overlaps are reported.</summary>
        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;

            // (1) rigidbodies
            List<Collider> all = Colliders().ToList();
            var contacts = new List<Pair>();
            var contactKeys = new HashSet<(int, int)>();
            List<Rigidbody> bodies = Host.Behaviours<Rigidbody>().OrderBy(rb => rb.transform.SelfAndAncestors().Count()).ToList();
            List<Vector3> starts = bodies.Select(rb => rb.transform.position).ToList();
            for (int i = 0; i < bodies.Count; i++)
                if (!bodies[i].m_Destroyed && bodies[i].m_GameObject.m_Active) bodies[i].Step(dt, starts[i], all, contacts, contactKeys);
            List<Pair> before = s_Contacts;
            var beforeKeys = new HashSet<(int, int)>(before.Select(p => p.key));
            s_Contacts = contacts;
            foreach (Pair p in before.Where(p => !contactKeys.Contains(p.key)))
            {
                Send(p.a, "OnCollisionExit", Seen(p.b, p, false, true));
                Send(p.b, "OnCollisionExit", Seen(p.a, p, false, false));
            }
            // Only enter and exit are sent. A pair still in contact gets no OnCollisionStay,
            // unlike Unity, which sends OnCollisionStay each fixed step while the contact lasts.
            foreach (Pair p in contacts.Where(p => !beforeKeys.Contains(p.key)))
            {
                Send(p.a, "OnCollisionEnter", Seen(p.b, p, true, true));
                Send(p.b, "OnCollisionEnter", Seen(p.a, p, true, false));
            }

            // (2) triggers: a trigger's bounds meeting another collider's, one side moving (rigidbody or controller)
            all = Colliders().ToList();
            var bounds = all.Select(c => c.bounds).ToArray();
            var owners = all.Select(c => c.attachedRigidbody).ToArray();
            var moving = all.Select((c, i) => owners[i] != null || c.m_GameObject.GetComponent<CharacterController>() != null).ToArray();
            var overlaps = new List<Pair>();
            var keys = new HashSet<(int, int)>();
            for (int i = 0; i < all.Count; i++)
            {
                if (!all[i].m_IsTrigger) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (i == j || (b.m_IsTrigger && j < i) || a.m_GameObject == b.m_GameObject) continue;
                    if ((!moving[i] && !moving[j]) || (owners[i] != null && !owners[i].m_DetectCollisions) || (owners[j] != null && !owners[j].m_DetectCollisions)) continue;
                    // Overlap is decided by the two colliders' axis-aligned bounds, not their
                    // shapes. Two spheres can therefore "touch" across their bounding boxes'
                    // corners, unlike Unity, which tests the actual shapes.
                    if (!bounds[i].Intersects(bounds[j]) || Ignored(a, b)) continue;
                    (int, int) key = Key(a, b);
                    if (keys.Add(key)) overlaps.Add(new Pair { a = a, b = b, key = key });
                }
            }
            before = s_Triggers;
            beforeKeys = new HashSet<(int, int)>(before.Select(p => p.key));
            s_Triggers = overlaps;
            foreach (Pair p in before.Where(p => !keys.Contains(p.key)))
            {
                Send(p.a, "OnTriggerExit", p.b);
                Send(p.b, "OnTriggerExit", p.a);
            }
            foreach (Pair p in overlaps)
            {
                string message = beforeKeys.Contains(p.key) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(p.a, message, p.b);
                Send(p.b, message, p.a);
            }
        }
    }
}
