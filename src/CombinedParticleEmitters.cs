/*
 * Caches every ParticleEmitter under this object at Awake so a single Emit call fires them all
 * together.
 */
using UnityEngine;

public class CombinedParticleEmitters : MonoBehaviour
{
	ParticleEmitter[] particleEmitters;
	
	void Awake()
	{
		particleEmitters = GetComponentsInChildren<ParticleEmitter>();
	}
	
	public void Emit()
	{
		foreach(ParticleEmitter emitter in particleEmitters)
			emitter.Emit();	
	}
}
