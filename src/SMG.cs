using UnityEngine;
using System.Collections;

/// <summary>
/// Hitscan gun fired from the main camera while StartFire has been called and StopFire has not.
/// </summary>
public class SMG : MonoBehaviour {
	public float range = 100.0f;
	public float fireRate = 0.05f;
	public float force = 10.0f;
	public float damage = 5.0f;
	public int clips = 20;
	public int bulletsPerClip = 40;
	public float reloadTime = 1.5f;
    public Texture2D crosshairTexture;

    private int bulletsLeft;
    private float nextFireTime;
	private bool reloading;
	/// <summary>
	/// Current cone half-angle. Each shot widens it; it then decays back toward baseInaccuracy.
	/// </summary>
	private float accuracy;					// in degrees

	public AudioEvent sndPrefab;
	private AudioEvent sndShot;
	private FPSWalkerEnhanced fpsWalker;
	private bool wantsToFire;
	
	// values for figuring out accuracy
	private class Accuracy
	{
		public float baseInaccuracy;
		/// <summary>
		/// Time constant in seconds for the decay back to baseInaccuracy.
		/// </summary>
		public float contraction;		// contraction used in asymptotic formula
		public float maxOuterRing;
		public float perShot;
	};
	/// <summary>
	/// baseAccuracy applies while aiming, painAccuracy otherwise.
	/// </summary>
	private Accuracy baseAccuracy = new Accuracy();		// ideal values
	private Accuracy painAccuracy = new Accuracy();

	// Use this for initialization
	void Start () {
		// find fpsWalker component of player, so that we can figure out which accuracy values to use
		// find game object with Tag Player
		GameObject player = GameObject.FindWithTag("Player");
		if(player)
		{
			// set fpsWalker as the script in the player
			fpsWalker = player.GetComponent<FPSWalkerEnhanced>();
		}
		
		// init bullets
		bulletsLeft = bulletsPerClip;
		
		// set inaccuracies
		baseAccuracy.baseInaccuracy = 0.01f;
		baseAccuracy.contraction = 0.9f;
		baseAccuracy.maxOuterRing = 3.0f;
		baseAccuracy.perShot = 0.1f;

		painAccuracy.baseInaccuracy = 2.0f;
		painAccuracy.contraction = 0.45f;
		painAccuracy.maxOuterRing = 15.0f;
		painAccuracy.perShot = 3.0f;
		// a shot before the first Update's decay gets this cone, not a zero angle
		accuracy = painAccuracy.baseInaccuracy;
		
		if(sndPrefab)
		{
			sndShot = Instantiate(sndPrefab) as AudioEvent;
			sndShot.transform.parent = transform;
		}
	}

	public void StartFire()
	{
		wantsToFire = true;
	}

	public void StopFire()
	{
		wantsToFire = false;
	}
	
	void Update() {
        // handle reloading...
        if ((Input.GetKeyDown("r") || Input.GetMouseButtonUp(2)) && CanReload())
        {
            // Reloading takes priority, so no shot is fired on the frame a reload starts.
            StartCoroutine(Reload());
        }
        else
        {
           //...otherwise firing
        	// if the player is holding down the mouse button, fire
			if(wantsToFire)
	            Fire();
        }
		
		// revert accuracy according to asymptotic formula:
		// f(t) = B + (I-B)e^(-t/C)
		Accuracy accuracyValues = GetCurrentAccuracy();
		// Frame-rate independent exponential decay. With contraction 0.9 and a 0.1 s frame, the
		// factor is about 0.105, so 3.0 moves to about 2.69 toward 0.01.
		accuracy += (accuracyValues.baseInaccuracy - accuracy) * (1 - Mathf.Exp(-Time.deltaTime / accuracyValues.contraction));
	}
	
	Accuracy GetCurrentAccuracy()
	{
		Accuracy accuracyValues = painAccuracy;
		// Needs a Player-tagged object with FPSWalkerEnhanced; otherwise fpsWalker is null and
		// this throws.
		if(fpsWalker.Aiming)
		{
			accuracyValues = baseAccuracy;
		}
		
		return accuracyValues;
	}
    
    void Fire() {
        if (bulletsLeft == 0 || reloading)
            return;
        
        // figure out how long since last shot
        if(Time.time-fireRate > nextFireTime)
        {
	        // After a pause longer than one interval, the schedule restarts at the previous frame.
	        // One shot fires now instead of a burst of backlogged shots.
	        nextFireTime = Time.time-Time.deltaTime;
        }
        // while can fire, fire
        while(nextFireTime < Time.time && bulletsLeft != 0)
        {
	        FireOneShot();
	        // adjust accuracy
	        Accuracy accuracyValues = GetCurrentAccuracy();
	        // Growth is capped. When not aiming the cone goes 2, 5, 8 and so on up to 15 degrees.
	        accuracy = Mathf.Min(accuracy + accuracyValues.perShot, accuracyValues.maxOuterRing);
	        nextFireTime += fireRate;
        }
    }
    
    // returns a direction vector determined by accuracy of the weapon gaussian distribution
    public static Vector3 GetGaussianRandomDirectionWithinAngle(float degrees)
    {
    	// store angle in radians
    	float theta = degrees * Mathf.Deg2Rad;
    	Vector3 position = new Vector3();
    	
    	// implementation of the polar form of the box-muller transform
    	float U;
    	float V;
    	float s;
    	do
    	{
    		U = Random.Range(-1.0f, 1.0f);
    		V = Random.Range(-1.0f, 1.0f);
    		s = U*U + V*V;
    	}
    	while (s >= 1.0f); // keep trying until we have a valid s
    	
		s = Mathf.Sqrt((-2.0f * Mathf.Log(s, 2.718f)) / s);

		// Dividing by 3 puts almost all samples within unit radius. z = cot(theta) then places
		// that radius at theta; 3 degrees gives z of about 19.08.
		position.x = (U*s)/3;
		position.y = (V*s)/3;
		position.z = 0;
		
		// offset the z position so that the coordinate with the longest radius is placed at the exact angle theta (i.e. makes the cone width exactly the right angle)
		// i.e. solve for z, based on max(x,y) having angle theta
		position.z = 1/Mathf.Tan(theta);
    	
    	return position;
    }

    void FireOneShot() {
		// get direction to aim determined by current bullet accuracy
		Vector3 direction = GetGaussianRandomDirectionWithinAngle(accuracy);
		
		// Rays start at the camera, not at the gun model.
		Camera cam = Camera.main;
	
		// transform from local space to world space
		// based on rotation, transform coordinate according to camera rotation
		direction = cam.transform.TransformDirection(direction);
		
		// shoot the ray
        RaycastHit hit;
        if (Physics.Raycast(cam.transform.position, direction, out hit, range))
        {
	        HitInfo hitInfo = new HitInfo(hit, direction, force, damage, fpsWalker.gameObject);
	        // Upwards, so a parent object receives hits on child colliders.
	        hit.collider.SendMessageUpwards("TakeHitInfo", hitInfo, SendMessageOptions.DontRequireReceiver);
	        
	        CombinedParticleEmitters particleEmitter = ImpactEffectManager.instance.GetParticleEmitter(hit.collider.sharedMaterial);
			if(particleEmitter)
			{
				particleEmitter.transform.position = hit.point;
				// Turns the emitter's up axis onto the surface normal.
				particleEmitter.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
				
				particleEmitter.Emit();
			}
			
			AudioEvent impactSound = ImpactEffectManager.instance.GetAudioEvent(hit.collider.sharedMaterial);
			if(impactSound)
				impactSound.PlayClipAtPosition(hit.point);
    	}
    	
    	// play shooting sound
    	if(sndShot)
    		sndShot.Play();

		// Ammo is spent whether or not the ray hits anything.
		bulletsLeft--;
    }

	// can only reload if we aren't currently reloading, we don't have a full clip and a clip is left
	bool CanReload() {
		return (!reloading && bulletsLeft < bulletsPerClip && clips > 0);
	}

	// reload the gun
	IEnumerator Reload() {
		if (CanReload())
        {
	        reloading = true;
	        // Fire() checks the reloading flag, so firing is blocked during the wait.
	        yield return new WaitForSeconds(reloadTime);
	
	        bulletsLeft = bulletsPerClip;
	        clips--;
	        reloading = false;
		}
	}
	
	public int GetBulletsLeft()
	{
		return bulletsLeft;
	}
	
	public bool IsReloading()
	{
		return reloading;
	}
}
