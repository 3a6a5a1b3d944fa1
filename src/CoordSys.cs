/*
 * Holds a public length, defaulting to 0.4, and three vector fields. Start has no body.
 */
using UnityEngine;

public class CoordSys : MonoBehaviour
{
    public float len = 0.4f;

    Vector3 loxalX;
    Vector3 loxalY;
    Vector3 loxalZ;

    void Start()
    {
    }
}
