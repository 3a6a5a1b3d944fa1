/*
 * Creates the optional tracer, shot sound and muzzle flash once, as children of this object, then
 * replays them whenever OnFire is invoked, so nothing is instantiated per shot.
 */
using UnityEngine;

public class GunBotShotFX : MonoBehaviour
{
	public GameObject bulletTracerPrefab = null;
	private GameObject bulletTracer = null;
	private ParticleEmitter bulletTraceEmitter = null;
	
	public GameObject muzzleFlashPrefab = null;
	private GameObject muzzleFlash = null;
	
	public AudioEvent sndPrefab = null;
	private AudioEvent sndShot = null;
	
	public float tracerRatio = 0.5f;
	
	void Start ()
	{
		if(bulletTracerPrefab)
		{
			bulletTracer = Instantiate(bulletTracerPrefab, transform.position, transform.rotation) as GameObject;
			bulletTracer.transform.parent = transform;
			bulletTraceEmitter = bulletTracer.GetComponent<ParticleEmitter>();
		}
		
		if(sndPrefab)
		{
			sndShot = Instantiate(sndPrefab) as AudioEvent;
			sndShot.transform.parent = transform;
		}
		
		if(muzzleFlashPrefab)
		{
			muzzleFlash = Instantiate(muzzleFlashPrefab, transform.position, transform.rotation) as GameObject;
			muzzleFlash.transform.parent = transform;
		}
	}
	
	void OnFire()
	{
		// A tracer appears only when the draw exceeds tracerRatio, so 0.5 gives roughly half the
		// shots and 1 gives none.
		if(bulletTraceEmitter && Random.Range (0.0f, 1.0f)>tracerRatio)
		{
			bulletTraceEmitter.Emit();	
		}
		
		if(sndShot)
		{
			sndShot.Play ();
		}
		
		if(muzzleFlash)
		{
			// A flash object without an Emit method is ignored.
			muzzleFlash.SendMessage("Emit", SendMessageOptions.DontRequireReceiver);
		}
	}
}
