/*
 * Maps physic materials to impact effects, each made of a particle emitter and an audio event. On
 * Awake, every configured entry and the default effect create their prefab instances as children
 * of the manager. Lookups by material return the instance from the first matching entry. They fall
 * back to the default effect when no entry matches or that entry's instance is missing.
 */
using UnityEngine;

public class ImpactEffectManager : MonoBehaviour
{
	[System.Serializable]
	public class ImpactEffectContainer
	{
		public PhysicMaterial physicMaterial;
		public ImpactEffect impactEffect;
	}
	
	[System.Serializable]
	public class ImpactEffect
	{
		public CombinedParticleEmitters combinedParticleEmittersPrefab;
		public AudioEvent audioEventPrefab;
	
		public AudioEvent Audio
		{
			get { return audioEvent; }
		}
		
		public CombinedParticleEmitters Emitter
		{
			get { return combinedParticleEmitters; }
		}
		
		/// <summary>
		/// Creates both prefabs under parent and keeps their components; if an instance lacks the
		/// component, the field stays null and the getters below fall back to the default effect.
		/// </summary>
		public void Init(Transform parent)
		{
			GameObject go = InstantiateAndParent(audioEventPrefab.gameObject, parent);
			if(go)
			{
				AudioEvent tmp = go.GetComponent<AudioEvent>();
				if(tmp)
					audioEvent = tmp;
			}
			
			go = InstantiateAndParent(combinedParticleEmittersPrefab.gameObject, parent);
			if(go)
			{
				CombinedParticleEmitters tmp = go.GetComponent<CombinedParticleEmitters>();
				if(tmp)
					combinedParticleEmitters = tmp;
			}
		}
		
		GameObject InstantiateAndParent(Object prefab, Transform parent)
		{
			GameObject go = Instantiate(prefab) as GameObject;
			if(go)
				go.transform.parent = parent;
			return go;
		}

		CombinedParticleEmitters combinedParticleEmitters;
		AudioEvent audioEvent;
	}
	
	public ImpactEffectContainer[] impactEffects;
	public ImpactEffect defaultImpactEffect;
	

	/// <summary>
	/// Filled on first access by searching the scene; while no manager exists it stays null and
	/// each access searches again.
	/// </summary>
	static ImpactEffectManager s_Instance;
	static public ImpactEffectManager instance
	{
		get { 
	        if(s_Instance == null) {
	            s_Instance = FindObjectOfType(typeof(ImpactEffectManager)) as ImpactEffectManager;
	        }

			return s_Instance; 
		} 
	} 

	void Awake()
	{
		foreach(ImpactEffectContainer ie in impactEffects)
		{
			ie.impactEffect.Init(transform);
		}
		
		defaultImpactEffect.Init(transform);
	}
	
	/// <summary>
	/// Linear scan that returns the first entry whose material equals the argument, so duplicate
	/// materials resolve to the earliest entry; a null material or no match gives -1.
	/// </summary>
	int GetPhysicMaterialIndex(PhysicMaterial physicMaterial)
	{
		if(physicMaterial)
		{
			for(int i=0; i<impactEffects.Length; i++)
			{
				if(impactEffects[i].physicMaterial == physicMaterial)
				{
					return i;
				}
			}
		}
		return -1;
	}
	
	public CombinedParticleEmitters GetParticleEmitter(PhysicMaterial physicMaterial)
	{
		int index = GetPhysicMaterialIndex(physicMaterial);
		// Index -1, or a matched entry without an emitter instance, returns the default emitter
		// instead.
		if(index >= 0 && impactEffects[index].impactEffect.Emitter)
		{
			return impactEffects[index].impactEffect.Emitter;
		}
		
		return defaultImpactEffect.Emitter;
	}
	
	public AudioEvent GetAudioEvent(PhysicMaterial physicMaterial)
	{
		int index = GetPhysicMaterialIndex(physicMaterial);
		if(index >= 0 && impactEffects[index].impactEffect.Audio)
		{
			return impactEffects[index].impactEffect.Audio;
		}
		
		return defaultImpactEffect.Audio;
	}
}
