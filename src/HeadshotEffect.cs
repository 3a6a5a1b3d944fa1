using UnityEngine;

[AddComponentMenu("Scripts/Locational Damage Effect/HeadshotEffect")]
public class HeadshotEffect : LocationalDamageEffect {
	#region Public Members
	public Vector3 offset;
	public float	explosionForce = 300f;
	public float	explosionRadius = 1f;
	#endregion
	#region LocationalDamageEffect Implementation
	protected override void SpawnDestructionEffect(HitInfo hitinfo) {
		#if UNITY_DEBUG_INFO
		Debug.Log("headshotted");
		#endif
		gameObject.active = false;
		transform.parent.gameObject.active = false;
	}
	
	#endregion
}
