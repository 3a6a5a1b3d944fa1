/*
 * Bundles what one raycast hit carries to a damage receiver: the hit itself, the shot direction,
 * force, damage and the object that dealt it.
 */
using UnityEngine;

public class HitInfo {
    public RaycastHit hit;
    public Vector3 dir;
    public float force;
    public float damage;
    public GameObject damagedBy;

    public HitInfo(RaycastHit _hit, Vector3 _dir, float _force, float _damage, GameObject _damagedBy)
    {
        hit = _hit;
        dir = _dir;
        force = _force;
        damage = _damage;
        damagedBy = _damagedBy;
    }
}
