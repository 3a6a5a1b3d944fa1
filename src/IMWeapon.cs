/*
 * Instantiates each assigned sound prefab once as a child of this object, then only replays those
 * instances from the broadcast receivers, so every sound plays at the player and follows it. Until
 * Start has run, or when a prefab is unassigned, the instance field is null and the matching
 * receiver plays nothing. The two fire receivers also cast one ray from the main camera, hand any
 * hit to the struck object and place impact effects from ImpactEffectManager at the hit point.
 */
using UnityEngine;

/// <summary>
/// The weapon's part of IMController's player: receives its broadcasts, plays the weapon and foley
/// sounds and casts each shot from the main camera within the broadcast spread, as SMG does for the
/// older player path. Sits on the player's root, where PlayBulletWhiz and OnHitConfirm are sent.
/// </summary>
public class IMWeapon : MonoBehaviour {
	/// <summary>
	/// range caps the shot ray in world units; force and damage go unchanged into the HitInfo sent
	/// to the struck object.
	/// </summary>
	public float range = 100.0f;
	public float force = 10.0f;
	public float damage = 5.0f;
	/// <summary>
	/// Only colliders on layers in mask can stop the shot ray.
	/// </summary>
	public LayerMask mask;
	
	public AudioEvent fireSoundPrefab;
	public AudioEvent fireSilencerSoundPrefab;
	public AudioEvent fireDrySoundPrefab;
	public AudioEvent magazineWarningSoundPrefab;
	public AudioEvent reloadEmptySoundPrefab;
	public AudioEvent reloadFullSoundPrefab;
	public AudioEvent reloadReuseSoundPrefab;
	public AudioEvent equipSoundPrefab;
	public AudioEvent flashlightSoundPrefab;
	public AudioEvent aimSoundPrefab;
	public AudioEvent hipSoundPrefab;
	public AudioEvent painSoundPrefab;
	public AudioEvent fallSoundPrefab;
	public AudioEvent bulletWhizSoundPrefab;
	
	private AudioEvent fireSound, fireSilencerSound, fireDrySound, magazineWarningSound;
	private AudioEvent reloadEmptySound, reloadFullSound, reloadReuseSound, equipSound, flashlightSound;
	private AudioEvent aimSound, hipSound, painSound, fallSound, bulletWhizSound;
	
	void Start () {
		fireSound = Spawn(fireSoundPrefab);
		fireSilencerSound = Spawn(fireSilencerSoundPrefab);
		fireDrySound = Spawn(fireDrySoundPrefab);
		magazineWarningSound = Spawn(magazineWarningSoundPrefab);
		reloadEmptySound = Spawn(reloadEmptySoundPrefab);
		reloadFullSound = Spawn(reloadFullSoundPrefab);
		reloadReuseSound = Spawn(reloadReuseSoundPrefab);
		equipSound = Spawn(equipSoundPrefab);
		flashlightSound = Spawn(flashlightSoundPrefab);
		aimSound = Spawn(aimSoundPrefab);
		hipSound = Spawn(hipSoundPrefab);
		painSound = Spawn(painSoundPrefab);
		fallSound = Spawn(fallSoundPrefab);
		bulletWhizSound = Spawn(bulletWhizSoundPrefab);
	}
	
	/// <summary>
	/// Returns null for an unassigned prefab, which Play and PlayBulletWhiz then skip; the copy
	/// sits at zero local offset so it moves with this object.
	/// </summary>
	private AudioEvent Spawn(AudioEvent prefab) {
		if (!prefab) return null;
		AudioEvent snd = Instantiate(prefab) as AudioEvent;
		snd.transform.parent = transform;
		snd.transform.localPosition = Vector3.zero;
		return snd;
	}
	
	/// <summary>
	/// Unity's bool conversion also treats a destroyed instance as absent, so such a sound is
	/// skipped.
	/// </summary>
	private void Play(AudioEvent snd) {
		if (snd) snd.Play();
	}
	
	// Broadcast event receivers
	public void FireBroadcastEvent(float accuracy) {
		Play(fireSound);
		// The sound plays first, then the shot; accuracy is the spread angle handed to SMG's
		// direction sampler.
		FireOneShot(accuracy);
	}
	
	public void FireSilencerBroadcastEvent(float accuracy) {
		Play(fireSilencerSound);
		FireOneShot(accuracy);
	}
	
	public void FireDryBroadcastEvent() { Play(fireDrySound); }
	public void MagazineWarningBroadcastEvent() { Play(magazineWarningSound); }
	public void ReloadEmptyBroadcastEvent() { Play(reloadEmptySound); }
	public void ReloadFullBroadcastEvent() { Play(reloadFullSound); }
	public void ReloadReuseBroadcastEvent() { Play(reloadReuseSound); }
	public void EquipBroadcastEvent() { Play(equipSound); }
	public void FlashlightSwithBroadcastEvent() { Play(flashlightSound); }
	public void GotoAimBroadcastEvent() { Play(aimSound); }
	public void GotoHipBroadcastEvent() { Play(hipSound); }
	public void TookPain() { Play(painSound); }
	public void PlayerFallBroadcastEvent() { Play(fallSound); }
	
	/// <summary>
	/// Sent by the bots when a shot misses the player; the whiz passes on a random side.
	/// </summary>
	public void PlayBulletWhiz() {
		if (!bulletWhizSound) return;
		// Puts the reused whiz instance one unit to the right or left of this object in local
		// space; the offset stays until the next whiz.
		bulletWhizSound.transform.localPosition = Random.value > 0.5f ? Vector3.right : Vector3.left;
		bulletWhizSound.Play();
	}
	
	void FireOneShot(float accuracy) {
		Transform cam = Camera.main.transform;
		// The sampled direction is taken as camera-local, so TransformDirection turns it into
		// world space around the camera's forward axis.
		Vector3 direction = cam.TransformDirection(SMG.GetGaussianRandomDirectionWithinAngle(accuracy));
		
		RaycastHit hit;
		if (Physics.Raycast(cam.position, direction, out hit, range, mask)) {
			HitInfo hitInfo = new HitInfo(hit, direction, force, damage, gameObject);
			// SendMessageUpwards lets a handler on the collider's object or any parent take the
			// hit; with DontRequireReceiver a hit on plain scenery is ignored.
			hit.collider.SendMessageUpwards("TakeHitInfo", hitInfo, SendMessageOptions.DontRequireReceiver);
			
			// hits on enemies are confirmed on the crosshair
			if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Enemy")) SendMessage("OnHitConfirm", SendMessageOptions.DontRequireReceiver);
			
			// The emitter and the impact sound are both chosen by the collider's physic material;
			// a null result skips that effect.
			CombinedParticleEmitters particleEmitter = ImpactEffectManager.instance.GetParticleEmitter(hit.collider.sharedMaterial);
			if (particleEmitter) {
				particleEmitter.transform.position = hit.point;
				// Turns the emitter so its up axis follows the surface normal at the hit.
				particleEmitter.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
				particleEmitter.Emit();
			}
			
			AudioEvent impactSound = ImpactEffectManager.instance.GetAudioEvent(hit.collider.sharedMaterial);
			if (impactSound) impactSound.PlayClipAtPosition(hit.point);
		}
	}
}
