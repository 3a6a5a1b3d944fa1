using UnityEngine;


public abstract class LocationalDamageEffect : MonoBehaviour {
	public float hitpoints = 1.0f;
	
	private void TakeLocationalDamage(HitInfo hitinfo) {
		
		#if UNITY_DEBUG_INFO
		Debug.Log("target hitpoints " + hitpoints);
		#endif

		hitpoints -= hitinfo.damage;

		if (hitpoints <= 0)
		{
			SpawnDestructionEffect(hitinfo);
			//hide the node
			HideChildrens(transform);
			gameObject.active = false;
		}
	}
	
	void HideChildrens(Transform trans)
	{
		foreach(Transform child in trans)
		{
			HideChildrens(child);
			child.gameObject.active = false;
		}
	}
	
	protected abstract void SpawnDestructionEffect(HitInfo hitinfo);
}
