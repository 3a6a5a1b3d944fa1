// Stand-in for the IK solver script package the game used (IKSolver and its analytic one-joint
// solver IK1JointAnalytic), written from its callers: IKChain, LeftHandIK and IMController's arm IK
// build the chain from the upper bone down to the end effector (typically upper arm, lower arm,
// hand) and call Solve(chain, target) after animation, then set the hand's rotation themselves.
using System;
using UnityEngine;

/// <summary>Moves a chain of bones so that its last bone reaches a world position.</summary>
public abstract class IKSolver
{
    /// <summary>bones: the chain from the upper bone down to the end effector; target: world position.</summary>
    public abstract void Solve(Transform[] bones, Vector3 target);
}

/// <summary>
/// Analytic solve of a chain with one bending joint: bones[0] is the root (shoulder), bones[1] the
/// joint (elbow) and the last bone the end effector (hand); any bones between the joint and the end
/// follow the joint rigidly. The joint is bent in its current bend plane to the angle the law of
/// cosines gives for the target's distance, then the root swings the chain onto the target by the
/// smallest rotation. Out of reach the chain is stretched straight and points at the target; closer
/// than the two lengths allow it folds as far as it can and points at it.
/// </summary>
public class IK1JointAnalytic : IKSolver
{
    const float Epsilon = 1e-5f;

    public override void Solve(Transform[] bones, Vector3 target)
    {
        if (bones == null || bones.Length < 2) return;
        for (int i = 0; i < bones.Length; i++) if (bones[i] == null) return;

        Transform root = bones[0];
        Vector3 rootPos = root.position;

        if (bones.Length == 2)
        {
            // No joint to bend: only aim the single bone at the target.
            Aim(root, bones[1].position - rootPos, target - rootPos);
            return;
        }

        Transform joint = bones[1];
        Transform end = bones[bones.Length - 1];
        Vector3 jointPos = joint.position;
        Vector3 upper = jointPos - rootPos;            // root -> joint
        Vector3 lower = end.position - jointPos;       // joint -> end
        float a = upper.magnitude, b = lower.magnitude;
        Vector3 toTarget = target - rootPos;
        float dist = toTarget.magnitude;

        if (b < Epsilon)
        {
            // End effector sits on the joint: the chain is one bone long.
            Aim(root, upper, toTarget);
            return;
        }
        if (a < Epsilon)
        {
            // Joint sits on the root: only the joint can aim the end.
            Aim(joint, lower, target - jointPos);
            return;
        }
        if (dist < Epsilon) return; // target on the root: no direction to reach in

        // Reachable distances run from |a - b| (folded) to a + b (straight).
        float reach = Mathf.Clamp(dist, Math.Abs(a - b), a + b);

        // Bend angle at the joint (angle between the upper and the lower bone's directions, 0 when
        // straight), from the law of cosines: reach^2 = a^2 + b^2 - 2ab cos(interior), bend = 180 - interior.
        float cosInterior = Mathf.Clamp((a * a + b * b - reach * reach) / (2f * a * b), -1f, 1f);
        float bend = 180f - (float)Math.Acos(cosInterior) * Mathf.Rad2Deg;

        // Keep the current bend plane; a straight or folded chain has none, so take one from the target.
        Vector3 axis = BendAxis(upper, lower, toTarget, root);
        Vector3 newLower = Quaternion.AngleAxis(bend, axis) * (upper / a);
        joint.rotation = Quaternion.FromToRotation(lower, newLower) * joint.rotation;

        // Swing the whole chain about the root so the end lies on the line to the target.
        Vector3 rootToEnd = upper + newLower * b;
        Aim(root, rootToEnd, toTarget);
    }

    // Turns bone by the smallest rotation taking the world direction from onto to.
    static void Aim(Transform bone, Vector3 from, Vector3 to)
    {
        if (from.sqrMagnitude < Epsilon * Epsilon || to.sqrMagnitude < Epsilon * Epsilon) return;
        bone.rotation = Quaternion.FromToRotation(from, to) * bone.rotation;
    }

    // Normal of the plane the joint bends in: rotating the upper direction about it by the bend angle
    // gives the lower direction.
    static Vector3 BendAxis(Vector3 upper, Vector3 lower, Vector3 toTarget, Transform root)
    {
        Vector3 un = upper.normalized;
        Vector3 n = Vector3.Cross(un, lower.normalized);
        if (n.sqrMagnitude > 1e-6f) return n.normalized;
        n = Vector3.Cross(un, toTarget.normalized);
        if (n.sqrMagnitude > 1e-6f) return n.normalized;
        // Chain and target on one line: use whichever of the root's axes is most across the bone.
        Quaternion r = root.rotation;
        Vector3[] axes = { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
        Vector3 best = axes[0];
        float bestDot = float.MaxValue;
        foreach (Vector3 ax in axes)
        {
            float d = Math.Abs(Vector3.Dot(ax, un));
            if (d < bestDot) { bestDot = d; best = ax; }
        }
        return Vector3.Cross(un, best).normalized;
    }
}
