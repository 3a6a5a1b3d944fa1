// Stand-in for the mesh-combining script package the game used (MeshCombineUtility), written from
// its caller: CombineChildren gathers, per shared material, the child meshes with the matrix into
// its own space and the sub-mesh drawn with that material, and asks for one merged mesh.
using System;
using UnityEngine;

public class MeshCombineUtility
{
    /// <summary>One mesh to merge: which of its sub-meshes, placed by which matrix.</summary>
    public struct MeshInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    /// <summary>
    /// Merges the instances into one new mesh with a single sub-mesh: every instance's vertices
    /// (placed by its matrix), normals and tangents (turned by it), uv and uv2 (zeros where a mesh has
    /// none), colors (when any mesh has them; white where one has none) and the triangles of its
    /// sub-mesh, shifted to its vertices' place. Instances without a mesh are skipped.
    /// generateStrips is accepted and changes nothing: the result is a triangle list.
    /// </summary>
    public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
    {
        combines = combines ?? new MeshInstance[0];

        int vertexCount = 0, triangleCount = 0;
        bool anyNormals = false, anyTangents = false, anyColors = false;
        foreach (MeshInstance c in combines)
        {
            if (c.mesh == null) continue;
            int n = c.mesh.vertexCount;
            vertexCount += n;
            triangleCount += SubMeshTriangles(c).Length;
            anyNormals |= Has(c.mesh.normals, n);
            anyTangents |= Has(c.mesh.tangents, n);
            anyColors |= Has(c.mesh.colors, n);
        }

        Vector3[] vertices = new Vector3[vertexCount];
        Vector3[] normals = anyNormals ? new Vector3[vertexCount] : new Vector3[0];
        Vector4[] tangents = anyTangents ? new Vector4[vertexCount] : new Vector4[0];
        Vector2[] uv = new Vector2[vertexCount];
        Vector2[] uv2 = new Vector2[vertexCount];
        Color[] colors = anyColors ? new Color[vertexCount] : new Color[0];
        int[] triangles = new int[triangleCount];

        int vertexBase = 0, triangleBase = 0;
        foreach (MeshInstance c in combines)
        {
            Mesh m = c.mesh;
            if (m == null) continue;
            int n = m.vertexCount;
            Matrix4x4 t = c.transform;

            Vector3[] srcVertices = m.vertices;
            for (int i = 0; i < n; i++) vertices[vertexBase + i] = t.MultiplyPoint3x4(srcVertices[i]);

            if (anyNormals && Has(m.normals, n))
            {
                Vector3[] src = m.normals;
                for (int i = 0; i < n; i++) normals[vertexBase + i] = t.MultiplyVector(src[i]).normalized;
            }
            if (anyTangents && Has(m.tangents, n))
            {
                Vector4[] src = m.tangents;
                for (int i = 0; i < n; i++)
                {
                    Vector3 dir = t.MultiplyVector((Vector3)src[i]).normalized;
                    tangents[vertexBase + i] = new Vector4(dir.x, dir.y, dir.z, src[i].w);
                }
            }
            if (Has(m.uv, n)) Array.Copy(m.uv, 0, uv, vertexBase, n);
            if (Has(m.uv2, n)) Array.Copy(m.uv2, 0, uv2, vertexBase, n);
            if (anyColors)
            {
                if (Has(m.colors, n)) Array.Copy(m.colors, 0, colors, vertexBase, n);
                else for (int i = 0; i < n; i++) colors[vertexBase + i] = Color.white;
            }

            int[] tris = SubMeshTriangles(c);
            for (int i = 0; i < tris.Length; i++) triangles[triangleBase + i] = tris[i] + vertexBase;

            vertexBase += n;
            triangleBase += tris.Length;
        }

        Mesh combined = new Mesh();
        combined.name = "Combined Mesh";
        combined.vertices = vertices;
        combined.normals = normals;
        combined.tangents = tangents;
        combined.uv = uv;
        combined.uv2 = uv2;
        combined.colors = colors;
        combined.triangles = triangles;
        combined.RecalculateBounds();
        return combined;
    }

    // The instance's sub-mesh triangles; none when the index names no sub-mesh.
    static int[] SubMeshTriangles(MeshInstance c)
    {
        if (c.subMeshIndex < 0 || c.subMeshIndex >= c.mesh.subMeshCount) return new int[0];
        return c.mesh.GetTriangles(c.subMeshIndex) ?? new int[0];
    }

    // Whether a per-vertex array is there for every vertex.
    static bool Has<T>(T[] values, int vertexCount)
    {
        return values != null && vertexCount > 0 && values.Length == vertexCount;
    }
}
