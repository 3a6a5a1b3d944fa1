/*
 * Adds no effect of its own; the base class still hides the node.
 */
using UnityEngine;

public class LocDmgDestroyEffect : LocationalDamageEffect {
	protected override void SpawnDestructionEffect (HitInfo hitinfo)
	{
		
	}
}
