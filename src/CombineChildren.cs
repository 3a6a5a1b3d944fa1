/*
 * At startup, merges the meshes of every enabled renderer under this object into one combined mesh
 * per material and hides the original renderers. Each mesh is first grouped by shared material,
 * along with a matrix that maps it into this object's local space. Then one combined mesh is built
 * per group. With a single material the result goes on this object itself, adding a MeshFilter and
 * MeshRenderer if needed. With several materials, each group gets its own child object.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour
{
    /// This option has a far longer preprocessing time at startup but leads
    /// to better runtime performance.
    public bool generateTriangleStrips = true;

    void Start()
    {
        // This also returns this object's own MeshFilter, if it has one, so an existing mesh here
        // is merged as well.
        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
        Matrix4x4 myTransform = transform.worldToLocalMatrix;
        Hashtable materialToMesh = new Hashtable();

        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter filter = filters[i];
            Renderer curRenderer = filters[i].renderer;
            MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
            instance.mesh = filter.sharedMesh;

            if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
            {
                // World matrix followed by worldToLocal gives child-to-this-object space. A
                // combined mesh drawn under this object's transform therefore lands where the
                // originals were.
                instance.transform = myTransform * filter.transform.localToWorldMatrix;

                Material[] materials = curRenderer.sharedMaterials;
                for (int m = 0; m < materials.Length; m++)
                {
                    // Extra materials beyond the submesh count reuse the last submesh. For
                    // example, with 3 materials on a 2-submesh mesh, material index 2 takes
                    // submesh 1.
                    instance.subMeshIndex = System.Math.Min(m, instance.mesh.subMeshCount - 1);

                    ArrayList objects = (ArrayList)materialToMesh[materials[m]];
                    if (objects != null)
                    {
                        objects.Add(instance);
                    }
                    else
                    {
                        objects = new ArrayList ();
                        objects.Add(instance);
                        materialToMesh.Add(materials[m], objects);
                    }
                }

                // The originals are hidden so the geometry isn't drawn twice. A disabled renderer
                // is skipped by the check above.
                curRenderer.enabled = false;
            }
        }

        foreach (DictionaryEntry de in materialToMesh)
        {
            ArrayList elements = (ArrayList)de.Value;
            MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])elements.ToArray(typeof(MeshCombineUtility.MeshInstance));

            // We have a maximum of one material, so just attach the mesh to our own game object
            if (materialToMesh.Count == 1)
            {
                // Make sure we have a mesh filter & renderer
                if (GetComponent(typeof(MeshFilter)) == null)
                    gameObject.AddComponent(typeof(MeshFilter));

                if (!GetComponent("MeshRenderer"))
                    gameObject.AddComponent("MeshRenderer");

                MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
                filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
                renderer.material = (Material)de.Key;
                // This re-enables the renderer even if it was this object's own renderer that was
                // disabled while grouping.
                renderer.enabled = true;
            }
                // We have multiple materials to take care of, build one mesh / gameobject for each material
                // and parent it to this object
            else
            {
                GameObject go = new GameObject("Combined mesh");
				
                // An identity local transform is required: the instance matrices were computed
                // relative to this object, so any offset here would shift the combined mesh.
                go.transform.parent = transform;
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localPosition = Vector3.zero;
                go.AddComponent(typeof(MeshFilter));
                go.AddComponent("MeshRenderer");
                go.renderer.material = (Material)de.Key;
                MeshFilter filter = (MeshFilter)go.GetComponent(typeof(MeshFilter));
                filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
            }
        }
    }
}
