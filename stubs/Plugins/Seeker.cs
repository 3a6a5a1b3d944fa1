// Stand-in for the path-finding package's Seeker component (class Seeker), written from its callers
// (BaseBot, BaseBot_old, SwarmBot_old2): StartPath(start, end) searches a path over what the plain
// physics knows and answers in the next frame by message on the same object, PathComplete(Vector3[])
// (start first, end last) or PathError(). The points lie on the ground below them (the top of the
// highest solid under the point within the agent's height), as a path-finding graph's nodes do. The
// path is straight where no solid collider stands in the way of the agent's body, else it goes around
// the solid bounds (the shortest way over their corners). Characters (objects with a
// CharacterController, and their parts below them), rigidbodies and triggers are not solid.
using System.Collections.Generic;
using UnityEngine;

public class Seeker : MonoBehaviour
{
    const float Margin = 0.05f;
    bool m_Pending;
    Vector3 m_Start, m_End;

    public void StartPath(Vector3 start, Vector3 end)
    {
        m_Start = start;
        m_End = end;
        m_Pending = true;
    }

    void Update()
    {
        if (!m_Pending) return;
        m_Pending = false;
        Vector3[] path = FindPath(m_Start, m_End);
        if (path != null) SendMessage("PathComplete", path, SendMessageOptions.DontRequireReceiver);
        else SendMessage("PathError", SendMessageOptions.DontRequireReceiver);
    }

    List<Bounds> m_Statics, m_Solids;
    float m_Reach, m_Feet;

    /// <summary>The static solid bounds; those in the way of the agent's body (above its step height) widened by its radius.</summary>
    void Gather(Vector3 start)
    {
        CharacterController cc = GetComponent<CharacterController>();
        float r = cc ? cc.radius : 0.5f, h = cc ? cc.height : 2f, step = cc ? cc.stepOffset : 0.3f;
        m_Reach = h;
        m_Feet = cc ? cc.center.y - h * 0.5f : 0f;
        float feet = start.y + m_Feet;
        m_Statics = new List<Bounds>();
        m_Solids = new List<Bounds>();
        foreach (Collider c in FindObjectsOfType(typeof(Collider)))
        {
            if (!c.enabled || c.isTrigger || c.attachedRigidbody || InCharacter(c.transform)) continue;
            Bounds b = c.bounds;
            m_Statics.Add(b);
            if (b.max.y > feet + step && b.min.y < feet + h) m_Solids.Add(new Bounds(b.center, b.size + new Vector3(2f * r, 0f, 2f * r)));
        }
    }

    /// <summary>True if the transform or one of its parents is a character (has a CharacterController).</summary>
    static bool InCharacter(Transform t)
    {
        for (; t; t = t.parent)
            if (t.GetComponent<CharacterController>()) return true;
        return false;
    }

    /// <summary>The point moved onto the ground below it, for the agent's pivot.</summary>
    Vector3 Grounded(Vector3 p)
    {
        float best = float.NegativeInfinity;
        foreach (Bounds b in m_Statics)
            if (p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z && b.max.y <= p.y + m_Reach && b.max.y > best) best = b.max.y;
        if (!float.IsNegativeInfinity(best)) p.y = best - m_Feet;
        return p;
    }

    Vector3[] FindPath(Vector3 start, Vector3 end)
    {
        Gather(start);
        List<Bounds> solids = m_Solids;
        start = Grounded(PushOut(start, solids));
        end = Grounded(PushOut(end, solids));
        if (!Blocked(start, end, solids)) return new[] { start, end };

        // A* over the start, the end and the free corners of the widened bounds.
        var nodes = new List<Vector3> { start, end };
        foreach (Bounds b in solids)
            for (int i = 0; i < 4; i++)
            {
                var p = new Vector3(i < 2 ? b.min.x - Margin : b.max.x + Margin, start.y, i % 2 == 0 ? b.min.z - Margin : b.max.z + Margin);
                if (!Inside(p, solids)) nodes.Add(Grounded(p));
            }
        int n = nodes.Count;
        var g = new float[n];
        var from = new int[n];
        var closed = new bool[n];
        for (int i = 0; i < n; i++) { g[i] = float.PositiveInfinity; from[i] = -1; }
        g[0] = 0f;
        while (true)
        {
            int u = -1;
            float best = float.PositiveInfinity;
            for (int i = 0; i < n; i++)
            {
                float f = g[i] + Flat(nodes[i], end);
                if (!closed[i] && f < best) { best = f; u = i; }
            }
            if (u < 0) return null;
            if (u == 1) break;
            closed[u] = true;
            for (int v = 0; v < n; v++)
            {
                if (closed[v]) continue;
                float d = g[u] + Flat(nodes[u], nodes[v]);
                if (d < g[v] && !Blocked(nodes[u], nodes[v], solids)) { g[v] = d; from[v] = u; }
            }
        }
        var path = new List<Vector3>();
        for (int i = 1; i >= 0; i = from[i]) path.Insert(0, nodes[i]);
        return path.ToArray();
    }

    static float Flat(Vector3 a, Vector3 b) { return new Vector2(b.x - a.x, b.z - a.z).magnitude; }

    static bool Inside(Vector3 p, List<Bounds> solids)
    {
        foreach (Bounds b in solids)
            if (p.x > b.min.x && p.x < b.max.x && p.z > b.min.z && p.z < b.max.z) return true;
        return false;
    }

    /// <summary>A point within widened bounds (an agent brushing a wall, a target beside one) is moved out over the nearest side.</summary>
    static Vector3 PushOut(Vector3 p, List<Bounds> solids)
    {
        foreach (Bounds b in solids)
        {
            if (!(p.x > b.min.x && p.x < b.max.x && p.z > b.min.z && p.z < b.max.z)) continue;
            float[] d = { p.x - b.min.x, b.max.x - p.x, p.z - b.min.z, b.max.z - p.z };
            int k = 0;
            for (int i = 1; i < 4; i++) if (d[i] < d[k]) k = i;
            if (k == 0) p.x = b.min.x - Margin; else if (k == 1) p.x = b.max.x + Margin;
            else if (k == 2) p.z = b.min.z - Margin; else p.z = b.max.z + Margin;
        }
        return p;
    }

    /// <summary>True if the segment a-b passes through the inside of any of the bounds (on x and z).</summary>
    static bool Blocked(Vector3 a, Vector3 b, List<Bounds> solids)
    {
        foreach (Bounds s in solids)
        {
            float t0 = 0f, t1 = 1f;
            if (Clip(a.x, b.x - a.x, s.min.x, s.max.x, ref t0, ref t1) && Clip(a.z, b.z - a.z, s.min.z, s.max.z, ref t0, ref t1)) return true;
        }
        return false;
    }

    static bool Clip(float o, float d, float lo, float hi, ref float t0, ref float t1)
    {
        lo += 1e-3f; hi -= 1e-3f;
        if (Mathf.Abs(d) < 1e-6f) return o > lo && o < hi;
        float u = (lo - o) / d, v = (hi - o) / d;
        if (u > v) { float w = u; u = v; v = w; }
        t0 = Mathf.Max(t0, u);
        t1 = Mathf.Min(t1, v);
        return t0 < t1;
    }
}
