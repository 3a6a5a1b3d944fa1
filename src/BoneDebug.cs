/*
 * Every frame, including in the editor, draws a debug skeleton of this object's whole hierarchy by
 * walking it depth-first. Each child gets a white parent-to-child line and short red, green and
 * blue lines along its local axes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BoneDebug : MonoBehaviour
{
    void drawbone(Transform t)
    {
        foreach (Transform child in t)
        {
            float t2 = 0.05f;
            Vector3 vx = new Vector3(t2, 0,0);
            Vector3 vy = new Vector3(0, t2, 0);
            Vector3 vz = new Vector3(0, 0,t2);

            vx = child.rotation*vx;
            vy = child.rotation*vy;
            vz = child.rotation*vz;

            // bone
            Debug.DrawLine(t.position*0.1f + child.position*0.9f, t.position*0.9f + child.position*0.1f, Color.white);

            // axis
            Debug.DrawLine(child.position, child.position + vx, Color.red);
            Debug.DrawLine(child.position, child.position + vy, Color.green);
            Debug.DrawLine(child.position, child.position + vz, Color.blue);
            drawbone(child);
        }
    }

	void Update () 
    {
        drawbone(transform);
	}
}
