/*
 * Drives a first-person soldier: it reads input, steers the CharacterMotor, cross-fades stance
 * animations, and layers additive look, equipment, reload and grip clips on top. It also runs a
 * fixed-step spring for gun sway and recoil, aims both arms with IK after animation, tracks health
 * and stamina, fires the weapon and switches to ragdoll on death. Start calls each Start* step in
 * a fixed order and Update calls each Update* step in a fixed order, so later steps read the
 * stance, weights and input that earlier steps produced that frame. Attachment changes are only
 * requested by the toggles and take effect when equipCB runs; magazine refills take effect in
 * MagToSMG.
 */
using UnityEngine;

// Note: this heavily relies on animation events to do stuff. These are at the end of the animations.
// Very useful!

// A note: the arm meshes added to the soldier must be hooked up to modelfarm in exactly the right way. 
// Otherwise the animations will not work properly. Alas.

// For this reason the arms are added alread by me hacking the scene in the editor, so that the animation still works.

[ RequireComponent(typeof (CharacterController))]
public partial class IMController : MonoBehaviour
{
	/// <summary>
	/// Fixed simulation step in seconds: UpdateSway integrates its springs at 100 Hz with it, and
	/// it is also the base inaccuracy of every aiming accuracy profile.
	/// </summary>
	private const float step = 0.01f;
	
	//  Input
	private StickyKey bWantsToCrouch;
	private StickyKey bWantsToAim;
	private StickyKey bWantsToSprint;
	/// <summary>
	/// Raw Horizontal/Vertical axes, with x as strafe and y as forward; UpdateMovement turns them
	/// into the motor's desired direction.
	/// </summary>
	private Vector2 arrowinput = Vector2.zero;
	/// <summary>
	/// Per-frame look delta: x is yaw in degrees and y is pitch before division by 90. UpdateInput
	/// scales it for settings and aiming, and UpdateSway also feeds it into the sway springs.
	/// </summary>
	private Vector2 mouseinput = Vector2.zero;

	/// <summary>
	/// Base orientation that the accumulated yaw is applied on top of; it is captured in StartInput
	/// and again in PlayerPlaced.
	/// </summary>
	private Quaternion originalRotation;
	/// <summary>
	/// Accumulated yaw in degrees, wrapped into 0..360 by UpdateInput each frame; Kickback also
	/// subtracts from it.
	/// </summary>
	private float rotationX = 0f;
	
	private Perlin perlin = new Perlin();
	public bool bPerlinEnabled = true;
	public float SprintTurnLimit = 1.0f;
	/// <summary>
	/// Noise that was added last frame. UpdateInput subtracts it before adding fresh noise, so the
	/// noise wanders around the player's aim instead of accumulating into it.
	/// </summary>
	private Vector2 perlinBuffer = new Vector2();
	
	private Vector2[] inputBuffer;
	private int inputIndex;
	
	public MovementMode currentMovementMode;
	/// <summary>
	/// Read through Value, Changed and Changedtotrue so that stance and sprint transitions are
	/// acted on once, in the frame they happen.
	/// </summary>
	private MonitoredBool IsSprinting = new MonitoredBool(false);
	private MonitoredBool IsJumping = new MonitoredBool(false);
	public MonitoredBool IsAiming = new MonitoredBool(false);
	public BodyStance currentBodyStance;
	/// <summary>
	/// Starts as Crouched, so the first UpdateStance sees a difference when the body is upright.
	/// </summary>
	private BodyStance lastBodyStance = BodyStance.Crouched;
	public WeaponStance currentWeaponStance;
	private WeaponStance lastWeaponStance;
	
	/// <summary>
	/// Seconds for a full stance cross-fade. Each weight moves by deltaTime/stanceChangeSpeed per
	/// frame, so at 0.5 a weight goes 0 to 1 in half a second. The same value sets the hip-to-aim
	/// clip speed and the FOV change rate.
	/// </summary>
	public float stanceChangeSpeed = 0.5f;
	

	/// <summary>
	/// These four profiles are rebuilt in StartMovement, which replaces whatever was assigned
	/// before Start; UpdateStance picks one of them as currentMovementProfile each frame.
	/// </summary>
	public MovementProfile MovementUprightHip;
	public MovementProfile MovementUprightAim;
	public MovementProfile MovementCrouchedHip;
	public MovementProfile MovementCrouchedAim;
	private MovementProfile currentMovementProfile;
 
	//	Movement
	private	CharacterController controller;
	private CharacterMotor motor;
	
	/// <summary>
	/// Ranges 0..100. TakePain lowers it, UpdateHealth regenerates it, and at 0 or below IsAlive
	/// turns false and UpdateRagdoll starts the ragdoll.
	/// </summary>
	public float health = 100;
	private float lastPainTime;
	
	/// <summary>
	/// Stamina change per second at sprint, run, walk and idle speed. Positive values raise
	/// stamina, and reaching MaxEndurance exhausts the player, so stamina works as a fatigue level
	/// that only sprinting fills.
	/// </summary>
	public float sprintStaminaModifier = 15f;
	public float runStaminaModifier = -6f;
	public float walkStaminaModifier = -8f;
	public float idleStaminaModifier = -13;

	private float maxEndurance = 100f;
	/// <summary>
	/// Fatigue ceiling scaled by difficulty: Hard gives 133, Medium 125, and anything else or no
	/// GameManager gives 100.
	/// </summary>
	public float MaxEndurance {
		get {
			float e = maxEndurance;
			if (GameManager.instance) {
				switch (GameManager.instance.difficulty) {
				case GameManager.Difficulty.Hard:
					e *= 1.33f;
					break;
				case GameManager.Difficulty.Medium:
					e *= 1.25f;
					break;
				}
			}
			return e;
		}
	}
	
	private float maxExhausted2Sprint = 70;
		/// <summary>
		/// Same difficulty scaling applied to 70: Hard gives 93.1 and Medium 87.5. Exhaustion
		/// clears once stamina drops below the unscaled field.
		/// </summary>
		public float MaxExhausted2Sprint {
		get {
			float e = maxExhausted2Sprint;
			if (GameManager.instance) {
				switch (GameManager.instance.difficulty) {
				case GameManager.Difficulty.Hard:
					e *= 1.33f;
					break;
				case GameManager.Difficulty.Medium:
					e *= 1.25f;
					break;
				}
			}
			return e;
		}
	}
		/// <summary>
		/// Fatigue accumulated by UpdateStamina and clamped to 0..MaxEndurance.
		/// </summary>
		private float stamina;
	public float Stamina {
		get {
			return stamina;
		}
	}
	private float staminaModifier;
	
	/// <summary>
	/// Set when sprinting drives stamina to MaxEndurance; while set, the sprint turn clamp is
	/// skipped and sprinting cannot restart, until UpdateStamina clears it.
	/// </summary>
	private bool exhausted = false;
	public bool Exhausted {
		get {
			return exhausted;
		}
	}
	
	//	Pose
	public AnimationState upright_hip_up;
	/// <summary>
	/// Additive look-up and look-down states per stance. They are stopped, so UpdatePose sets
	/// normalizedTime directly as the amount of pitch pose.
	/// </summary>
	public AnimationState upright_hip_down ;
	public AnimationState upright_aim_up ;
	public AnimationState upright_aim_down ;
	public AnimationState crouched_hip_up ;
	public AnimationState crouched_hip_down;
	public AnimationState crouched_aim_up ;
	public AnimationState crouched_aim_down;
	public AnimationState sprint_up ;
	public AnimationState sprint_down ;
	
	public bool bEnableVertical = true;
	/// <summary>
	/// Pitch in -1..1, where positive looks up. It is driven by mouse y, Perlin noise and Kickback,
	/// and read by UpdatePose and the hand anchoring in LateUpdateSway.
	/// </summary>
	private float vertical=0;
	public float Vertical {
		get {
			return vertical;
		}
	}
	
	//	Equipment
	public AnimationState equip;
	/// <summary>
	/// Equip clips. Their enabled flag is what IsEquipping reports, and the toggles enable them to
	/// start an attachment change.
	/// </summary>
	public AnimationState equip_flashlight;
	
	public AnimationState reload_full;
	public AnimationState reload_reuse;
	public AnimationState reload_empty;
	public AnimationState reload_empty_in_zoom;
	
	/// <summary>
	/// Applied attachment state. The public *Request fields hold what the toggles ask for, and
	/// equipCB copies every request into its current mode in one go.
	/// </summary>
	private ScopeMode currentScopeMode = ScopeMode.Ironsight;
	public ScopeMode currentScopeModeRequest = ScopeMode.Ironsight;
	
	private ButtstockMode currentButtstockMode = ButtstockMode.Attached;
	public ButtstockMode currentButtstockModeRequest = ButtstockMode.Attached;
	
	private FlashLightMode currentFlashLightMode = FlashLightMode.Off;
	public FlashLightMode currentFlashLightModeRequest = FlashLightMode.Off;
	
	private SilencerMode currentSilencerMode = SilencerMode.Detached;
	public SilencerMode currentSilencerModeRequest = SilencerMode.Detached;
	
	private Transform silencer;
	private Transform buttstock;
	private Transform FlashLight;
	private Transform FlashLight2;
	private Transform iron_front_up;
	private Transform iron_back_up;
	private Transform reddot;
	private Transform scope;
	
	/// <summary>
	/// Set when sprinting starts during an equip clip. It stops equipCB from applying the requests
	/// and fades the equip weight out, and it clears once both equip clips are off.
	/// </summary>
	private bool cancelaction = false;
	
	//	Actions
	public AnimationState upright_hip_to_aim;
	public AnimationState upright_hip_fire;
	
	/// <summary>
	/// 1 while the trigger is held with ammo and the hands are free, otherwise 0; UpdateGrip eases
	/// the fire clip's time toward it.
	/// </summary>
	private float gripIndexTarget = 0;
	public float gripSpeed = 0.2f;
	
	// FOV
	private Camera cam;
	public float fovChangeSpeed = 0.2f;
	/// <summary>
	/// Last FOV target seen. When the target changes, fovchangespeed is recomputed so that every
	/// FOV change takes stanceChangeSpeed seconds, whatever its size.
	/// </summary>
	private float lastTargetFov = 0;
	private float fovchangespeed;
	
	// Arm inverse kinematics
	private IKSolver ikSolver;
	
	private Transform RightUpperArm;
	private Transform LeftUpperArm;
	private Transform RightHand;	
	private Transform LeftHand;
	
	private Transform LeftHandTarget;	// the position the left hand is supposed to be (ie the grip of the gun)

	// used to accumulate time between sway updates
	private float timeAccumulator = 0;
	private int loops = 0;
	
	// used for smooth integration of position and sway
	private Vector3 pNow;
	private Vector3 pLast;

	/// <summary>
	/// Shoulder roll spring, current and previous value, driven by horizontal mouse motion; it maps
	/// onto the shoulder_left and shoulder_right states.
	/// </summary>
	private float shoulder;
	private float shoulder_last;
	
	AnimationState sway_up;
	AnimationState sway_down;
	AnimationState sway_left;
	AnimationState sway_right;

	AnimationState shoulder_left;
	AnimationState shoulder_right;
	
	public Transform HandFix_aim;
	public Transform HandFix_hip;
	
	// used for smooth integration of position and sway
	private Vector3 sway = Vector3.zero;
	private Vector3 sway_last = Vector3.zero;

	public float swaySensitivity = 0.1f;

	// used to adapt to weapon
	private float busyweight;
	
	// casings
	public GameObject casingPrefab;
	/// <summary>
	/// Casing launch velocity in the casing point's local frame; casingRand is the radius of the
	/// random jitter added to it.
	/// </summary>
	public Vector3 casingDir;
	public float casingRand;
	private Transform casingpoint;
	
	/// <summary>
	/// Every collider under this object, taken at Start, which new casings are told to ignore.
	/// </summary>
	private Collider[] colliderlist;
	

	// Dying and ragdolling and stuff
	public RagdollMode currentRagdollMode = RagdollMode.Disabled;
	
	public LegAnimator leganim;
	private Collider[] ragdollparts;
	
	public GameObject CameraFix;
	public GameObject CameraAttach;
	public GameObject RagHead;
	
	// Weaponry

	// only for state reporting, modification will not change state
	private bool weaponBulletInChamber = true;
	private bool weaponBoltBack = true;
	/// <summary>
	/// Rounds a full magazine holds. The chamber adds one more, so GetBulletsLeft reports 32 at
	/// start.
	/// </summary>
	public int weaponClipSize = 32;
	private int weaponBulletsInMagazine;
	private float nextFireTime;

	/// <summary>
	/// Minimum seconds between shots: 0.05 allows up to 20 shots per second, and never more than
	/// one per frame.
	/// </summary>
	public float weaponFireRate = 0.05f;
	/// <summary>
	/// Magazine count that triggers the warning event. Reload also uses it to choose between the
	/// empty and reuse clips.
	/// </summary>
	public int weaponMagazineWarningCount = 6;
	
	/// <summary>
	/// Arguments are base inaccuracy, contraction time, maximum spread and spread added per shot.
	/// Hip fire starts at 0.1 and can reach 5.5; the aim profiles start at 0.01 and can reach 3.
	/// </summary>
	public Accuracy weaponHipAccuracy = new Accuracy(0.1f,0.55f,5.5f,1f);
	public Accuracy weaponIronsightAccuracy = new Accuracy(step,0.9f,3f,0.1f);
	public Accuracy weaponReddotAccuracy = new Accuracy(step,0.9f,3f,0.1f);
	public Accuracy weaponScopeAccuracy = new Accuracy(step,0.9f,3f,0.1f);
	
	/// <summary>
	/// Contraction is the time constant in seconds of the exponential decay of spread back to
	/// baseInaccuracy, so a larger value recovers more slowly.
	/// </summary>
	public class Accuracy {
		public float baseInaccuracy;
		public float contraction;//speed with which accuracy increases after shot
		public float maxOuterRing;
		public float perShot;
		public Accuracy(float b, float c, float m, float p) {
			baseInaccuracy = b;
			contraction = c;
			maxOuterRing = m;
			perShot = p;
		}
	}
	
	/// <summary>
	/// Current spread, which grows with each shot and decays toward the movement-scaled base.
	/// Higher means less accurate, and it is sent along with the fire events.
	/// </summary>
	private float accuracy;
	private bool lastTrigger;
	/// <summary>
	/// Time the trigger was last pressed after being released. Kickback ramps recoil from it, so
	/// the first quarter second of an aimed burst kicks less.
	/// </summary>
	private float startFireTime;
	
	//	Input	
	private bool HasInputRight() {
		bool allowin = false;
		if (GameManager.instance) allowin = GameManager.instance.IsInputAllowed();
		return currentRagdollMode == RagdollMode.Disabled && IsAlive && allowin;
	}
	/// <summary>
	/// Crouch and zoom are toggleable by a short tap, while sprint only stays down while held.
	/// </summary>
	private void StartInput()
	{
		bWantsToCrouch = new StickyKey("Crouch",true);
		bWantsToAim = new StickyKey("Zoom",true);
		bWantsToSprint = new StickyKey("Sprint",false); // it is not toggable on PC, you must hold down shift to remain sprinting.
		
		originalRotation = transform.rotation;
	}
	
	/// <summary>
	/// Rebases yaw on the current rotation. rotationX is kept, so its accumulated yaw is applied
	/// again on top of the new base.
	/// </summary>
	private void PlayerPlaced() {
		
		originalRotation = transform.rotation;
		
	}
	
	/// <summary>
	/// Scales look speed by the view: 1 at the hip, 0.85 with iron sights, 0.8 with the red dot and
	/// 0.6 with the scope.
	/// </summary>
	private float getAimSensitivity() {
		
		float e = 1;
		
		switch (currentWeaponStance) {
			case WeaponStance.Hip:
				break;
			case WeaponStance.Aim:
				switch (currentScopeMode) {
					case ScopeMode.Ironsight  : e *= 0.85f; break;
					case ScopeMode.Reddot     : e *= 0.80f; break;
					case ScopeMode.Scope      : e *= 0.60f; break;
				}
				break;
		}
		
		return e;
	}
	
	/// <summary>
	/// For every child collider other than the controller's own, this stops contact with the
	/// controller, makes its body kinematic and moves it to the PlayerMesh layer; it runs again
	/// after each crouch or stand resize.
	/// </summary>
	private void ignoreRagdollCollision() {
		
		foreach (Collider p in ragdollparts) {
			if (p!=controller.collider) {
				Physics.IgnoreCollision(controller.collider,p);
								
				p.gameObject.rigidbody.isKinematic=true; // disable the ragdoll for the next few updates as it tends to intefere with the main controller
				
				p.gameObject.layer = LayerMask.NameToLayer("PlayerMesh"); // prevent enemy bullets hitting the meshes
			}
		}
		
	}
	
	/// <summary>
	/// Runs first in Update. Everything below reads the look input, key states and stance decisions
	/// made here.
	/// </summary>
	private void UpdateInput()
	{	
		if (!HasInputRight()) return;
	
		arrowinput.x = Input.GetAxis("Horizontal");
		arrowinput.y = Input.GetAxis("Vertical");
		UpdateMouseInput();
		 
		// apply settings
		if (UserManager.instance.InvertMouse) mouseinput.y *= -1;
		mouseinput.x *= UserManager.instance.MouseSensitivity.x;
		mouseinput.y *= UserManager.instance.MouseSensitivity.y;
		mouseinput.x *= getAimSensitivity();
		mouseinput.y *= getAimSensitivity();
		
		// apply perlin noise
		//
		// Problem, if we modify mouseinput directly we'll end in a feedback loop. 
		// (we increase our view stochastically, so we ask more perlin noise to cancel it, resulting us to increase our view some more)
		// That's why we introduce a mouse input buffer in which we can regulate the perlin noise independently
		float perlinMod = 0.05f*Mathf.Max(animation["upright_aim"].weight,animation["crouched_aim"].weight);  
		
		if (bPerlinEnabled) {
		 	// Yaw gets the y noise and pitch (vertical) gets the x noise; each takes back the
		 	// noise it was given last frame.
		 	mouseinput.x -= perlinBuffer.y;
			vertical -= perlinBuffer.x;
			
			perlinBuffer.x = perlin.Noise(Time.time / 3F, 0.1f, 0.1F) * perlinMod; // Yow range
			perlinBuffer.y = perlin.Noise(Time.time / 3F + 100F, 0.1f, 0.1F) * perlinMod; // Pitch range
			
		 	mouseinput.x += perlinBuffer.y;
			vertical += perlinBuffer.x;
		}
		
		// While the sprint key is held, yaw is limited to SprintTurnLimit degrees per second; with
		// the default of 1 at 60 fps that is about 0.017 degrees per frame.
		if (bWantsToSprint.IsDown && !exhausted) mouseinput.x = Mathf.Clamp(mouseinput.x,-SprintTurnLimit * Time.deltaTime,SprintTurnLimit * Time.deltaTime);
		
		rotationX += mouseinput.x * getAimSensitivity();
		while (rotationX>360) rotationX -= 360;
		while (rotationX<0 ) rotationX += 360;
		
		Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up); 
		// localRotation is rebuilt from the base each frame instead of being rotated
		// incrementally, so the yaw cannot drift away from rotationX.
		transform.localRotation = originalRotation * xQuaternion;
		
		// 90 units of pitch input sweep from level to fully up; for example mouseinput.y of 9
		// raises vertical by 0.1, clamped to -1..1.
		vertical = Mathf.Clamp(vertical+mouseinput.y/90,-1f,1f);
		
		// and lower quickly when sprinting
		if (animation["sprint"].weight>0.3f) {
			// Once the sprint weight passes 0.3, any pitch outside -0.25..0.1 loses 6% per frame,
			// pulling the view back toward level.
			if (vertical<-0.25f||vertical>0.1f) vertical *= 0.94f;
		}
		
		switch (currentMovementMode) {
			case MovementMode.Walking:
				// The scroll wheel switches between walking and running, and needs a notch past
				// 0.1 in either direction.
				if (Input.GetAxis("Mouse ScrollWheel")>0.1) currentMovementMode = MovementMode.Running;
				break;
			case MovementMode.Running:
				if (Input.GetAxis("Mouse ScrollWheel")<-0.1) currentMovementMode = MovementMode.Walking;
				break;
		}
		
		// update key toggles and initiate action by buttons
		bWantsToAim.Update();
		bWantsToCrouch.Update();
		bWantsToSprint.Update();
		
		IsAiming.Value = bWantsToAim.IsDown ;
		// Starting to aim clears the sprint key, which makes the sprint block below stop
		// sprinting.
		if (IsAiming.Changedtotrue) bWantsToSprint.Reset();
		
		if (Input.GetButtonDown("Silencer")) SilencerToggle();
		if (Input.GetButtonDown("Reddot")) ReddotToggle();
		if (Input.GetButtonDown("Scope")) ScopeToggle();
		if (Input.GetButtonDown("Flashlight")) FlashLightToggle();
		if (Input.GetButtonDown("Reload")) Reload();
		
		// apply controls. 
		// Unity's CharacterMotor works on relative angles, we want this controller to work on absolute orientations and positions
		// So we need to do some tricks every time we put a relative object on top of an absolute on
		Vector3 velocity = controller.velocity;
		velocity.y = 0;
		Vector3 relativevelocity = transform.worldToLocalMatrix*velocity;
		bool movingforward = relativevelocity.z*2 > Mathf.Abs(relativevelocity.x);
		
		// update sprinting
		if (IsSprinting.Value)
		{
			// can not longer run
			if (!bWantsToSprint.IsDown || getHorizVelocity()< MovementUprightHip.runSpeed || IsFiring() || !movingforward) IsSprinting.Value = false;
			
			// get exhausted?	
			if (stamina >= MaxEndurance) {
				IsSprinting.Value = false;
				exhausted = true;
			}

			// we're already moving, so just jump up into a fast walk! runspeed not faster but animation filters out jumping
			if (bWantsToSprint.IsDown) currentMovementMode = MovementMode.Running;
			
		}else{
			// A sprint only starts from speed: above 0.8 of the upright-hip walk speed (about
			// 1.90), with stamina under 70, moving forward and not firing. Starting clears the aim
			// key.
			if (bWantsToSprint.IsDown && stamina < maxExhausted2Sprint && getHorizVelocity() > MovementUprightHip.walkSpeed * 0.8f) {
				if (movingforward && !IsFiring()) {
					IsSprinting.Value = true;	
					bWantsToAim.Reset();
				}
			}
		} // is not sprinting yet here
		
		// Stance switches broadcast their events so other components can react in the same frame
		// that currentWeaponStance changes.
		switch (currentWeaponStance)
		{	
			case WeaponStance.Aim:
				// aiming dissallowed when reloading
				if (!bWantsToAim.IsDown || IsReloading(false) && IsEquipping()) {
					BroadcastMessage("GotoHipBroadcastEvent");
					currentWeaponStance = WeaponStance.Hip;
				}
				break;
			case WeaponStance.Hip:
				if (bWantsToAim.IsDown && !IsReloading(false) && !IsEquipping())
				{
					BroadcastMessage("GotoAimBroadcastEvent");
					currentWeaponStance = WeaponStance.Aim;
				}
				break;	
		}
		
	    switch (currentBodyStance)
		{
			case BodyStance.Upright:
			
				// Crouching shrinks the capsule to 1.2 high with its centre at 0.68, then redoes
				// the ragdoll collision setup for the new size.
				if (bWantsToCrouch.IsDown && currentBodyStance == BodyStance.Upright && !IsSprinting.Value) { 
					controller.height = 1.2f;
					controller.center = new Vector3(controller.center.x,0.68f,controller.center.z);
					
					ignoreRagdollCollision();
					
					currentBodyStance = BodyStance.Crouched;
				}
				break;
			case BodyStance.Crouched:
			
				// is bWantsToCrouch not down
				// or sprinting
				// and there is space above to stand?
			
				if ( (!bWantsToCrouch.IsDown && currentBodyStance == BodyStance.Crouched) || IsSprinting.Value) { 
				
					// Standing needs free space: a 0.4 radius capsule from 0.48 to 1.48 above the
					// feet is tested against the Default layer only. If it is blocked, the player
					// stays crouched and the test repeats next frame.
					Vector3 top = transform.position + new Vector3(0,1.48f,0);
					Vector3 bot = transform.position + new Vector3(0,0.48f,0);
					if (!Physics.CheckCapsule(top,bot,0.4f,1<<LayerMask.NameToLayer("Default"))) {
					
						// Restores the 1.8 capsule with its centre at 0.98.
						controller.height = 1.8f; // stock height
						controller.center = new Vector3(controller.center.x,0.98f,controller.center.z);
						
						ignoreRagdollCollision();
						
						currentBodyStance = BodyStance.Upright;
					}
				}
				break;
		}
	}
	
	//  Movement
	private void StartMovement()
	{	
		// Speeds are walk, run and sprint. Both upright profiles share 2.37/4.62/8.25 and both
		// crouched ones share 1.90/3.70/8.25, so crouching slows walking and running but not
		// sprinting.
		controller = GetComponent<CharacterController>();
		motor = GetComponent<CharacterMotor>();
		MovementUprightHip = new MovementProfile("upright_hip", "upright_hip_look_up", "upright_hip_look_down", 2.374424f,4.624561f,8.248858f);
		MovementUprightAim = new MovementProfile("upright_aim", "upright_aim_look_up", "upright_aim_look_down", 2.374424f,4.624561f,8.248858f);
		MovementCrouchedHip = new MovementProfile("crouched_hip", "crouched_hip_look_up", "crouched_hip_look_down", 1.899886f,3.704796f,8.248858f);
		MovementCrouchedAim = new MovementProfile("crouched_aim", "crouched_aim_look_up", "crouched_aim_look_down", 1.899886f,3.704796f,8.248858f);
		// StartPose reads the up and down clip names from these profiles, so this must run before
		// it.
		currentMovementProfile = MovementUprightHip;
	}
	
	/// <summary>
	/// Runs at the end of UpdateMovement. It resets keys on state changes, picks the movement
	/// profile, restarts the hip-to-aim and jump clips, and steps every stance weight toward its
	/// target.
	/// </summary>
	private void UpdateStance() {
	
		if (IsReloading(false) || IsEquipping()) bWantsToAim.Reset();
		
		// Entering a sprint drops both crouch and aim.
		if (IsSprinting.Changed && IsSprinting.Value) {
			bWantsToCrouch.Reset();
			bWantsToAim.Reset();
		}
	
		if (lastBodyStance != currentBodyStance) {
			lastBodyStance = currentBodyStance;
		}
	
		if (lastWeaponStance != currentWeaponStance) {
			lastWeaponStance = currentWeaponStance;
			// The hip-to-aim clip is only restarted once it has run past its end, so a stance flip
			// in the middle of a transition lets the running clip finish.
			if (upright_hip_to_aim.normalizedTime > 1) {
				upright_hip_to_aim.normalizedTime = 0;
				upright_hip_to_aim.normalizedSpeed = 1 / stanceChangeSpeed;
			}
		}
		
		// Jumping is simply not grounded, so walking off a ledge counts too.
		IsJumping.Value = !motor.grounded;
		if (IsJumping.Changed) {
			if (IsJumping.Value) {
				// just left the ground
				BroadcastMessage("JumpBroadcastEvent");
				bWantsToAim.Reset();
				bWantsToCrouch.Reset();
				// The jump clip restarts only if it has finished or was never started, so a quick
				// second takeoff does not snap it back to frame 0.
				if (animation["upright_hip_jump"].normalizedTime >= 1 || animation["upright_hip_jump"].normalizedTime == 0) {
					animation["upright_hip_jump"].normalizedTime = 0;
					animation["upright_hip_jump"].enabled = true;
				}
			}else{ 
				BroadcastMessage("LandBroadcastEvent");
				// just landed
			}
		}
		
		// altogether this hack will allow us to blend between stances while playing these stances on top of each other. 
	 	// i.e. if you want to transition from stance A to stance B it be implemented by: 
	 	// weight B 0->1, weight A 1->0 within some transition time
	 	// It will result in smoothly changed and properly working cross faded stances on top of each other.
		if (currentBodyStance == BodyStance.Upright) {
			if (currentWeaponStance==WeaponStance.Hip) {
				currentMovementProfile = MovementUprightHip;
			}else{
				currentMovementProfile = MovementUprightAim;
			}
			
		}else{
			if (currentWeaponStance==WeaponStance.Hip) {
				currentMovementProfile = MovementCrouchedHip;
			}else{
				currentMovementProfile = MovementCrouchedAim;
			}
		}
		
		// weightdelta
		float wd = Time.deltaTime / stanceChangeSpeed;
		// While sprinting or airborne, all four stance weights fade to 0 and the sprint or jump
		// weight takes their place. Each weight moves at most wd per frame, which produces the
		// cross-fade.
		bool allowstances = !IsSprinting.Value && !IsJumping.Value;
		animation[MovementCrouchedAim.name].weight += Mathf.Clamp((currentMovementProfile == MovementCrouchedAim && allowstances ? 1f : 0f) - animation[MovementCrouchedAim.name].weight,-wd,wd);
		animation[MovementUprightAim.name].weight += Mathf.Clamp((currentMovementProfile == MovementUprightAim && allowstances ? 1f : 0f) - animation[MovementUprightAim.name].weight,-wd,wd);
		animation[MovementUprightHip.name].weight += Mathf.Clamp((currentMovementProfile == MovementUprightHip && allowstances ? 1f : 0f) - animation[MovementUprightHip.name].weight,-wd,wd);
		animation[MovementCrouchedHip.name].weight += Mathf.Clamp((currentMovementProfile == MovementCrouchedHip && allowstances ? 1f : 0f) - animation[MovementCrouchedHip.name].weight,-wd,wd);
		animation["sprint"].weight += Mathf.Clamp((IsSprinting.Value && !IsJumping.Value ? 1f : 0f) - animation["sprint"].weight,-wd,wd);
		animation["upright_hip_jump"].weight += Mathf.Clamp((IsJumping.Value ? 1f : 0f) - animation["upright_hip_jump"].weight,-wd,wd);

	}
	
	/// <summary>
	/// Sets the motor's speed caps from the profile and turns the arrow input into a world-space
	/// direction; UpdateStance then runs last.
	/// </summary>
	private void UpdateMovement()
	{
		float speed = 0f;
		Vector3 directionvector = new Vector3();
		
		if (IsSprinting.Value) {
			speed = currentMovementProfile.sprintSpeed;
		}else{
			switch (currentMovementMode)
			{
				case MovementMode.Walking: speed = currentMovementProfile.walkSpeed; break;
				case MovementMode.Running: speed = currentMovementProfile.runSpeed; break;
			}
		}
		
		// The same cap is used for all directions, so strafing and backing up are as fast as
		// moving forward.
		motor.movement.maxForwardSpeed = speed;
		motor.movement.maxSidewaysSpeed = speed;
		motor.movement.maxBackwardsSpeed = speed;
		
		directionvector.x = arrowinput.x;
		directionvector.z = arrowinput.y;

		// Caps diagonal input: (1,1) has a magnitude of 1.414 and becomes about (0.707, 0.707), so
		// diagonals are not faster.
		if (directionvector.magnitude > 1)
			directionvector.Normalize();

		// While airborne the desired direction is not updated, so the motor keeps the direction
		// from the last grounded frame.
		if (motor.grounded) {
			// align direction with the surface we're standing on. Supposed to move faster when going up a slope
			motor.movement.desiredMovementDirection = transform.TransformDirection(directionvector);
			// Tilts the direction from world up onto the ground normal, so on a slope the move
			// vector follows the surface.
			motor.movement.desiredMovementDirection = Quaternion.FromToRotation(Vector3.up,motor.groundNormal) * motor.movement.desiredMovementDirection;
		}
		
		UpdateStance();
	}
	
	// Health
	public bool IsAlive {
		get {
			return health>0;
		}
	}
	private void UpdateHealth()
	{
		// Regenerates 5 health per second once 3 seconds have passed without damage; going from 0
		// to 100 would take 20 seconds.
		if (IsAlive && Time.time - lastPainTime > 3) health = Mathf.Clamp(health + Time.deltaTime * 5,0,100);
	}
	// tookpain is used for animation triggers
	private void TakePain(float damage)
	{
		// people will be gods then
		if (CheatManager.instance && CheatManager.instance.GodMode) return;
		
		
		// Damage to a dead player is ignored, so PlayerDied below is sent only by the hit that
		// takes health to 0 or below.
		if (!IsAlive) return;
	
		lastPainTime = Time.time;
		health -= damage;
		BroadcastMessage("TookPain");
		BroadcastMessage("Kick");
	
		
		if (!IsAlive) GameManager.instance.PlayerDied();
	}
	
	// Stamina
	private void StartStamina() {
		controller = GetComponent<CharacterController>();
	}
	private float getHorizVelocity()
	{
		Vector3 vel = controller.velocity;
		vel.y = 0;
		return vel.magnitude;
	}
	/// <summary>
	/// Sets the stamina rate by linear interpolation between the modifiers of the two speed bands
	/// the horizontal speed lies between. Above sprint speed b goes negative and f exceeds 1, so
	/// the rate rises past the sprint modifier.
	/// </summary>
	private void UpdateStamina()
	{
		// The relative velocity of the player will decide his stamina's fate
		var vel = getHorizVelocity();
		
		if (vel > currentMovementProfile.runSpeed) {
			// we're sprintin'
			var a = vel-currentMovementProfile.runSpeed;
			var b = currentMovementProfile.sprintSpeed-vel;
			// Example for upright hip at 6.44, halfway between run 4.62 and sprint 8.25: a = b =
			// 1.81, so f = 0.5 and the rate is -6 x 0.5 + 15 x 0.5 = 4.5 per second.
			var f = a/(a+b);
			staminaModifier = runStaminaModifier * (1-f) + sprintStaminaModifier * f;
		} else if (vel > currentMovementProfile.walkSpeed) {
			// we're runnin'
			var a = vel-currentMovementProfile.walkSpeed;
			var b = currentMovementProfile.runSpeed-vel;
			var f = a/(a+b);
			staminaModifier = walkStaminaModifier * (1-f) + runStaminaModifier * f;
		} else {
			// we're walking, idle or anywhere between
			var a = vel;
			var b = currentMovementProfile.walkSpeed-vel;
			// At speed 0, a is 0 and f is 0, so the full idle rate of -13 per second applies.
			var f = a/(a+b);
			staminaModifier = idleStaminaModifier * (1-f) + walkStaminaModifier * f;
		}
		
		if (exhausted && stamina < maxExhausted2Sprint) exhausted = false;
		
		// Turns the per-second rate into this frame's change.
		staminaModifier *= Time.deltaTime;
		
		// update stamina
		stamina = Mathf.Clamp(stamina + staminaModifier, 0, MaxEndurance);
	}
	
	// INIT A SINGLE GUNCLIP
	private void sanitycheck(string name) {
		if (animation[name]==null) Debug.LogError(name + " is not available in animation. Is it added in the array?");
	}
	
	/// <summary>
	/// Puts the named state on layer 1 as additive with weight 1 and sets its time to index.
	/// Stopped states get speed 0, so their normalizedTime acts as a pose index that other code
	/// sets by hand.
	/// </summary>
	private void initAdditiveAnim(ref AnimationState a, string name, bool stopped, float index)
	{
		sanitycheck(name);
		
		// initing animations:
		a = animation[name];
		a.enabled = true;
		a.layer = 1;
		a.blendMode = AnimationBlendMode.Additive;
		if (stopped) a.normalizedSpeed =0;
		a.weight = 1;
		a.normalizedTime = index;
	}
	
	//	Pose
	private void StartPose()
	{
		// Every look clip starts at time 0, the neutral pose; UpdatePose sets their times each
		// frame.
		initAdditiveAnim(ref upright_hip_up, MovementUprightHip.up, true, 0);
		initAdditiveAnim(ref upright_hip_down, MovementUprightHip.down, true, 0);
		initAdditiveAnim(ref upright_aim_up, MovementUprightAim.up, true, 0);
		initAdditiveAnim(ref upright_aim_down, MovementUprightAim.down, true, 0);
		initAdditiveAnim(ref crouched_hip_up, MovementCrouchedHip.up, true, 0);
		initAdditiveAnim(ref crouched_hip_down, MovementCrouchedHip.down, true, 0);
		initAdditiveAnim(ref crouched_aim_up, MovementCrouchedAim.up, true, 0);
		initAdditiveAnim(ref crouched_aim_down, MovementCrouchedAim.down, true, 0);

		initAdditiveAnim(ref sprint_up, "upright_sprint_look_up", true, 0);
		initAdditiveAnim(ref sprint_down, "upright_sprint_look_down", true, 0);
	}
	
	/// <summary>
	/// Each look state's time is the pitch scaled by the weight of its stance, so the look pose
	/// fades with the stance. For example, vertical 0.5 with upright_aim weight 0.4 sets
	/// upright_aim_up to 0.2 and upright_aim_down to 0.
	/// </summary>
	private void UpdatePose()
	{
		if (!bEnableVertical) vertical = 0;
		
		// hmm im not making it normalized times so I can optimize this a bit in the future
		crouched_hip_up.normalizedTime = Mathf.Clamp(Vertical, 0, 1)*animation["crouched_hip"].weight;
		crouched_hip_down.normalizedTime = Mathf.Clamp(-Vertical, 0, 1)*animation["crouched_hip"].weight;
		
		// The upright hip look clips also follow the jump weight, so pitch still shows while
		// airborne.
		upright_hip_up.normalizedTime = Mathf.Clamp(Vertical, 0, 1) * Mathf.Max(animation["upright_hip"].weight, animation["upright_hip_jump"].weight);
		upright_hip_down.normalizedTime = Mathf.Clamp(-Vertical, 0, 1) * Mathf.Max(animation["upright_hip"].weight, animation["upright_hip_jump"].weight);
		
		upright_aim_up.normalizedTime = Mathf.Clamp(Vertical, 0, 1)*animation["upright_aim"].weight;
		upright_aim_down.normalizedTime = Mathf.Clamp(-Vertical, 0, 1)*animation["upright_aim"].weight;
		crouched_aim_up.normalizedTime = Mathf.Clamp(Vertical, 0, 1)*animation["crouched_aim"].weight;
		crouched_aim_down.normalizedTime = Mathf.Clamp(-Vertical, 0, 1)*animation["crouched_aim"].weight;
		
		sprint_up.normalizedTime = Mathf.Clamp(Vertical, 0, 1) * animation["sprint"].weight;
		sprint_down.normalizedTime = Mathf.Clamp(-Vertical, 0, 1) * animation["sprint"].weight;
		
		
		/// Okay, this code is otherwise horridly slow, since mecanimm must always evaluate all animation regardless of its weight.						
		/// It must all be default poses obviously
		float c = 0f;
		// States whose stance weight is 0 are disabled so the animation system stops evaluating
		// them, and they are enabled again as soon as the weight rises.
		if (animation["crouched_hip"].weight>c) {
			crouched_hip_up.enabled = true;
			crouched_hip_down.enabled = true;
		}else{
			crouched_hip_up.enabled = false;
			crouched_hip_down.enabled = false;
		}
		if (Mathf.Max(animation["upright_hip"].weight,animation["upright_hip_jump"].weight)>c) {
			upright_hip_up.enabled = true;
			upright_hip_down.enabled = true;
		}else{
			upright_hip_up.enabled = false;
			upright_hip_down.enabled = false;
		}
		if (animation["upright_aim"].weight>c) {
			upright_aim_up.enabled = true;
			upright_aim_down.enabled = true;
		}else{
			upright_aim_up.enabled = false;
			upright_aim_down.enabled = false;
		}
		if (animation["crouched_aim"].weight>c) {
			crouched_aim_up.enabled = true;
			crouched_aim_down.enabled = true;
		}else{
			crouched_aim_up.enabled = false;
			crouched_aim_down.enabled = false;
		}
		if (animation["sprint"].weight>c) {
			sprint_up.enabled = true;
			sprint_down.enabled = true;
		}else{
			sprint_up.enabled = false;
			sprint_down.enabled = false;
		}
	}
	
	public bool IsEquipping() {
		// True while either equip clip is enabled, which is the whole span of an attachment
		// change.
		return equip.enabled || equip_flashlight.enabled;
	}
	public bool IsReloading(bool includezoom) {
		// includezoom adds the in-zoom empty reload. The aim stance checks leave it out, so aiming
		// can continue through that clip.
		if (includezoom) return reload_empty.enabled || reload_reuse.enabled || reload_full.enabled || reload_empty_in_zoom.enabled;
		return reload_empty.enabled || reload_reuse.enabled || reload_full.enabled;
	}
	
	/// <summary>
	/// Based on the button and ammo state rather than actual shots, so a held trigger with a loaded
	/// gun blocks sprinting even between shots.
	/// </summary>
	public bool IsFiring() {
		return Input.GetButton("Fire1") && weaponBulletsInMagazine > 0 && weaponBulletInChamber;
	}
	
	public bool IsBusyDoingStuff() {
		return IsReloading(true) || IsEquipping();
	}
	
	//	Equipment
	private void StartAction()
	{
		// animations:
		initAdditiveAnim(ref reload_full,"upright_hip_reload_full_copy",false,1);
		initAdditiveAnim(ref reload_reuse,"upright_hip_reload_reuse_copy",false,1);
		initAdditiveAnim(ref reload_empty_in_zoom,"upright_hip_reload_empty_in_zoom_copy",false,1);
		initAdditiveAnim(ref reload_empty,"upright_hip_reload_empty_copy",false,1);
		
		initAdditiveAnim(ref equip,"upright_hip_equip_copy",false,1);
		initAdditiveAnim(ref equip_flashlight,"upright_hip_flashlight_copy",false,1);
	}
	
	/// <summary>
	/// Copies all four requested modes into the current ones together, then shows or hides each
	/// attachment found by StartEquipment. It skips everything while cancelaction is set.
	/// </summary>
	public void equipCB() {
		if (!cancelaction) {
			currentFlashLightMode = currentFlashLightModeRequest;
			currentScopeMode = currentScopeModeRequest;
			currentButtstockMode = currentButtstockModeRequest;
			currentSilencerMode = currentSilencerModeRequest;
			
			if (reddot) reddot.gameObject.active = currentScopeMode==ScopeMode.Reddot;
			if (scope) scope.gameObject.active = currentScopeMode==ScopeMode.Scope;
			if (buttstock) buttstock.gameObject.active = currentButtstockMode == ButtstockMode.Attached;
			if (iron_front_up) iron_front_up.gameObject.active = currentScopeMode==ScopeMode.Ironsight;
			if (iron_back_up) iron_back_up.gameObject.active = currentScopeMode==ScopeMode.Ironsight;
			if (silencer) silencer.gameObject.active = currentSilencerMode == SilencerMode.Attached;
			if (FlashLight) {
				// The flashlight event fires only when the light actually turns on or off, and the
				// ambience light then follows the spot light.
				if (FlashLight.gameObject.active != (currentFlashLightMode==FlashLightMode.On)) {
					BroadcastMessage("FlashlightSwithBroadcastEvent");
					FlashLight.gameObject.active = currentFlashLightMode==FlashLightMode.On ;
				}
				FlashLight2.gameObject.active = FlashLight.gameObject.active; // ambience follow exactly on spot lighting
			}
			
		}
	}
	
	/// <summary>
	/// Finds each attachment by a fixed path under the gun root, then calls equipCB so the start-up
	/// requests decide what is shown.
	/// </summary>
	private void StartEquipment() {
		// get equipment
		string e = ("root_dummy/hip_bone/spine01/spine02/spine03/right_shoulder/right_upper_arm/right_lower_arm/right_hand/right_hand_attach/wp_smg_rig/smg_root");
		silencer = FindSane(e + "/smg_silencer_attach/wp_silencer_rig/silencer_bone");
		buttstock = FindSane(e + "/smg_buttstuck_attach/wp_buttstuck_rig/buttstuck_bone");
		FlashLight = FindSane(e + "/smg_flashlight/Flashlight");
		FlashLight2 = FindSane(e + "/smg_flashlight/Flashlight_Ambience");
		iron_front_up = FindSane(e + "/smg_ironsiteback_attach/wp_ironsiteback_rig/ironsiteback_bone");
		iron_back_up = FindSane(e + "/smg_ironsitefront_attach/wp_ironsitefront_rig/ironsitefront_bone");		
		reddot = FindSane(e + "/smg_reddot_attach/wp_reddotscope_rig/reddot_bone");	
        scope = FindSane(e + "/smg_effectiverange_attach/wp_effectiverange_rig/effectiverange_bone");	
		
		equipCB();
	}
	
	private void UpdateEquipment()
	{
		// cancelaction stays set for the rest of the clip once a sprint has started during it,
		// even if the sprint then ends.
		if (equip.enabled || equip_flashlight.enabled) {
			// cancel when sprinting
			if (IsSprinting.Value && !cancelaction) cancelaction = true;
		}else cancelaction = false;
		
		// Weight eases halfway toward its target each frame, for example 1 to 0.5 to 0.25 to 0.125
		// when cancelling.
		float s = 0.5f;
		if (cancelaction) {
			equip.weight += (0 - equip.weight) * s;
		}else{
			equip.weight += (1 - equip.weight) * s;
		}
		// Both equip clips share one weight.
		equip_flashlight.weight = equip.weight;
	}

	// helper to enable equipment animation
	private void RunEquipAnimation() {
		BroadcastMessage("EquipBroadcastEvent");
		equip.enabled = true;
	}
	
	// Sends request, performs change when event is there
	public void SilencerToggle() {
		// Refuses while reloading or equipping. The new request is the opposite of the current
		// mode, not of any pending request.
		if (IsReloading(true) || IsEquipping()) return;
		switch (currentSilencerMode) {
			case SilencerMode.Attached:
			currentSilencerModeRequest = SilencerMode.Detached;
			break;
			default:
			currentSilencerModeRequest = SilencerMode.Attached;
			break;
		}
		RunEquipAnimation();
	}
	public void SilencerSet(SilencerMode m) {
		if (m == currentSilencerMode) return;
		currentSilencerMode = m;
		equipCB();
	}
	
	// Sends request, performs change when event is there
	public void ButtstockToggle() {
		if (IsReloading(true) || IsEquipping()) return;
		switch (currentButtstockMode) {
			case ButtstockMode.Attached:
			currentButtstockModeRequest = ButtstockMode.Detached;
			break;
			default:
			currentButtstockModeRequest = ButtstockMode.Attached;
			break;
		}
		RunEquipAnimation();
	}
	public void ButtstockSet(ButtstockMode m) {
		if (m == currentButtstockMode) return;
		currentButtstockMode = m;
		equipCB();
	}
	
	/// Sends request, performs change when event is there
	public void FlashLightToggle() {
		// The flashlight uses its own clip, and its event does not require a listener.
		if (IsReloading(true) || IsEquipping()) return;
		switch (currentFlashLightMode) {
			case FlashLightMode.On:
			currentFlashLightModeRequest = FlashLightMode.Off;
			break;
			default:
			currentFlashLightModeRequest = FlashLightMode.On;
			break;
		}
		BroadcastMessage("FlashlightBroadcastEvent",SendMessageOptions.DontRequireReceiver);
		equip_flashlight.enabled = true;
	}
	public void FlashLightSet(FlashLightMode m) {
		if (m == currentFlashLightMode) return;
		currentFlashLightMode = m;
		equipCB();
	}
	
	// Sends request, performs change when event is there
	public void ScopeToggle() {
		if (IsReloading(true) || IsEquipping()) return;
		// Scope switches back to iron sights; iron sights or the red dot switch to the scope.
		switch (currentScopeMode) {
			case ScopeMode.Scope:
			currentScopeModeRequest = ScopeMode.Ironsight;
			break;
			default:
			currentScopeModeRequest = ScopeMode.Scope;
			break;
		}
		RunEquipAnimation();
	}
	
	public void ReddotToggle() {
		if (IsReloading(true) || IsEquipping()) return;
		// Red dot switches back to iron sights; iron sights or the scope switch to the red dot.
		switch (currentScopeMode) {
			case ScopeMode.Reddot:
			currentScopeModeRequest = ScopeMode.Ironsight;
			break;
			default:
			currentScopeModeRequest = ScopeMode.Reddot;
			break;
		}
		RunEquipAnimation();
	}
	
	public void ScopeSet(ScopeMode m) {
		if (m == currentScopeMode) return;
		currentScopeMode = m;
		equipCB();
	}
	
	// Initiators for Reload events
	public void ReloadFull( ) {
		// Each reload starter refuses while another reload or an equip is running, and sets weight
		// 1 because the clip may have been left faded.
		if (IsReloading(true) || IsEquipping()) return;
		reload_full.enabled = true;
		reload_full.weight = 1;
		BroadcastMessage("ReloadFullBroadcastEvent");
	}
	public void ReloadReuse( ) {
		if (IsReloading(true) || IsEquipping()) return;
		reload_reuse.enabled = true;
		reload_reuse.weight = 1;
		BroadcastMessage("ReloadReuseBroadcastEvent");
	}
	public void ReloadEmpty( ) {
		if (IsReloading(true) || IsEquipping()) return;
		
		// When aiming, the in-zoom variant plays. IsReloading(false) does not include it, so the
		// aim stance is kept.
		if (currentWeaponStance == WeaponStance.Aim) {
			reload_empty_in_zoom.enabled = true;
			reload_empty_in_zoom.weight = 1;
		}else{
			reload_empty.enabled = true;
			reload_empty.weight = 1;
		}
		BroadcastMessage("ReloadEmptyBroadcastEvent");
	}
	
	//	Actions
	private void StartToFromAim()
	{		
		// Starts at its end, so nothing plays until UpdateStance resets its time on a weapon
		// stance change.
		initAdditiveAnim(ref upright_hip_to_aim, "upright_hip_to_aim", false, 1);
		
	}

	private void StartGrip()
	{
		// Stopped at 0, so its time works as a grip amount from 0 to 1 that UpdateGrip sets.
		initAdditiveAnim(ref upright_hip_fire, "upright_hip_fire", true, 0);
	}
	
	private void UpdateGrip() {
		if (Input.GetButton("Fire1") && !IsReloading(true) && !IsEquipping() && weaponBulletsInMagazine > 0 && !IsBusyDoingStuff()) {
			gripIndexTarget = 1;
		}else{
			gripIndexTarget = 0;
		}
		// The grip closes at 16 per second, taking 0.0625 s to reach full, and opens at 5 per
		// second, taking 0.2 s, without overshooting the target.
		if (gripIndexTarget > upright_hip_fire.normalizedTime) upright_hip_fire.normalizedTime = Mathf.Min(gripIndexTarget,upright_hip_fire.normalizedTime + Time.deltaTime * 16);
		if (gripIndexTarget < upright_hip_fire.normalizedTime) upright_hip_fire.normalizedTime = Mathf.Max(gripIndexTarget,upright_hip_fire.normalizedTime - Time.deltaTime * 5);
	}
	
	// FOV
	private void StartFOV() {
		// The camera is found by a fixed path; if it is missing, FindSane logs an error and the
		// next line fails on the null transform.
		Transform cam_t = FindSane("camera_attach/CameraFix/CameraFix2/Main Camera");
		cam = cam_t.gameObject.camera;
	}
	
	private void UpdateFOV() {
		// Targets 53 at the hip and 41, 34 or 27 when aiming through iron sights, red dot or
		// scope. The value 90 only remains if the stance matches neither case.
		float targetfov = 90;
		if (cam) {
			switch (currentWeaponStance) {
				case WeaponStance.Aim:
					switch(currentScopeMode) {
						case ScopeMode.Ironsight: targetfov = 41; break;
						case ScopeMode.Reddot: targetfov = 34; break;
						case ScopeMode.Scope: targetfov = 27; break;
					}
					break;
				case WeaponStance.Hip:
					targetfov = 53;
					break;
			}
			if (lastTargetFov != targetfov) {
				// The rate is set once per new target so the change takes stanceChangeSpeed: hip
				// 53 to scope 27 is 26 degrees over 0.5 s, or 52 degrees per second. The first
				// change starts from 0 and so uses the full distance.
				fovchangespeed = Mathf.Abs(lastTargetFov - targetfov) / stanceChangeSpeed;
				lastTargetFov = targetfov;
			}
			cam.fov += Mathf.Clamp(targetfov - cam.fov,-fovchangespeed*Time.deltaTime,fovchangespeed*Time.deltaTime);
		}		
	}
	
	// Arm IK
	public Transform[] GetTransformChain(Transform upper, Transform lower){

        Transform current = lower;
        int count = 1;
        while(current != upper)
        {
            current = current.parent;
            count++;
        }

        Transform[] chain = new Transform[count];

        current = lower;
        for(int i = 0; i < count; i++)
        {
            chain[count - 1 - i] = current;
            current = current.parent;
        }
        return chain;
    }
	
	// an alternative to transform.findchild since that uses a recursive search, which might be very slow
	// this way we'll know when something goes wrong
	private Transform FindSane(string n) 
	{
		Transform t = this.transform.FindChild(n);
		if (t==null) Debug.LogError(n + " is not found");
		return t;
	}

	// Sway, Shoulder and Muzzle Movement
	private void UpdateSway() {
		// We'll simulate 100Hz in here, because we then know exactly how much it's going to take to hit the outer rings in CrosshairUpdate
		float dt = step;

		timeAccumulator += Time.deltaTime;
		loops = 0;
		
		Vector3 plast;
		
		while (timeAccumulator > dt) {
			
			timeAccumulator -= dt;
			
			loops ++;
			
			// some input for mouse
			sway_last += new Vector3(mouseinput.x * swaySensitivity, mouseinput.y * swaySensitivity, 0);
			shoulder_last += mouseinput.x * swaySensitivity * 0.1f;
			
			// muzzle movement
			plast = pNow;
			// Damped spring: new = x + 0.8(x - last) - 0.08x per step, keeping 80% of velocity and
			// pulling toward 0 with stiffness 800 x 0.01 squared.
			pNow = 1.8f * pNow - 0.8f*pLast - pNow * 800 * dt * dt;
			pLast = plast;
	
			
			plast = sway;
			// Same form with 70% velocity kept, stiffness 0.06 per step for the sway and 0.02 per
			// step for the shoulder, so the shoulder swings slower and wider.
			sway = 1.7f * sway - 0.7f*sway_last - sway * 600 * dt * dt;
			sway_last = plast;

			float splast = shoulder;
			shoulder = 1.7f * shoulder - 0.7f*shoulder_last - shoulder * 200 * dt * dt;
			shoulder_last = splast;
		}
			
		// Each axis is split into a positive and a negative additive state, each clamped to 0..1;
		// a sway.y of 0.3 sets up to 0.3 and down to 0.
		sway_up.normalizedTime = Mathf.Clamp(sway.y,0,1);
		sway_down.normalizedTime = Mathf.Clamp(-sway.y,0,1);
		sway_left.normalizedTime = Mathf.Clamp(-sway.x,0,1);
		sway_right.normalizedTime = Mathf.Clamp(sway.x,0,1);
		shoulder_left.normalizedTime = Mathf.Clamp(-shoulder,0,1);
		shoulder_right.normalizedTime = Mathf.Clamp(shoulder,0,1);

		// States at rest are disabled so they are not evaluated.
		sway_up.enabled = sway_up.normalizedTime != 0;
		sway_down.enabled = sway_down.normalizedTime != 0;
		sway_left.enabled = sway_left.normalizedTime != 0;
		sway_right.enabled = sway_right.normalizedTime != 0;
		
		shoulder_left.enabled = shoulder_left.normalizedTime != 0;
		shoulder_right.enabled = shoulder_right.normalizedTime != 0;
	}

	/// <summary>
	/// Runs after animation has posed the arms and overrides them with IK. It is skipped while
	/// ragdolled or without input rights.
	/// </summary>
	private void LateUpdateSway() {
		if (currentRagdollMode == RagdollMode.Enabled || !HasInputRight()) return;
		
		Vector3 targetpos;
		Quaternion targetrot;		
		
		// ordinary transformation and ik
		targetpos = RightHand.transform.position;
		targetrot = RightHand.transform.rotation;

		// use these fixes to target a rotation or position depending on whether we're aiming or not
		
		float weighter;
		// busyweight reaches about 0.65 after ten frames of a reload, since each frame removes 10%
		// of what is left.
		if (IsBusyDoingStuff()) weighter = 0; else weighter = 1;
		busyweight += (weighter - busyweight) * 0.1f;
		
		// gun anchoring
		weighter = busyweight*Mathf.Abs(vertical)*Mathf.Max(animation["upright_hip"].weight,animation["crouched_hip"].weight)*0.9f;
		targetpos = Vector3.Slerp(targetpos,HandFix_hip.position,weighter);
		targetrot = Quaternion.Slerp(targetrot,HandFix_hip.rotation,weighter);

		weighter = busyweight*Mathf.Abs(vertical)*Mathf.Max(animation["upright_aim"].weight,animation["crouched_aim"].weight)*0.9f;
		targetpos = Vector3.Slerp(targetpos,HandFix_aim.position,weighter);
		targetrot = Quaternion.Slerp(targetrot,HandFix_aim.rotation,weighter);
		
		// override
		ikSolver.Solve(GetTransformChain(RightUpperArm.transform, RightHand.transform), targetpos + casingpoint.transform.rotation * pNow);
		RightHand.transform.rotation = targetrot;
		
		// ordinary transformation and ik
		ikSolver.Solve(GetTransformChain(LeftUpperArm.transform, LeftHand.transform), LeftHandTarget.transform.position);
		LeftHand.transform.rotation = LeftHandTarget.transform.rotation;

	}
	
	/// <summary>
	/// Turns the view on each shot: yaw changes by -1 to +1 degree at the hip and pitch rises by
	/// 0.005 to 0.01. Aiming shrinks both by 0.5, 0.3 or 0.2 for iron sights, red dot or scope, and
	/// a silencer makes them 1.2 times larger.
	/// </summary>
	private void Kickback() {
		float randminpitch = 0.005f;
		float randmaxpitch = 0.005f;
		float randminyaw = -1f;
		float randmaxyaw = 2f;
		if (currentWeaponStance == WeaponStance.Aim) {
			switch (currentScopeMode) {
				case ScopeMode.Ironsight:
					randminpitch *= 0.5f;
					randmaxpitch *= 0.5f;
					randminyaw *= 0.5f;
					randmaxyaw *= 0.5f;
					break;
				case ScopeMode.Reddot:
					randminpitch *= 0.3f;
					randmaxpitch *= 0.3f;
					randminyaw *= 0.3f;
					randmaxyaw *= 0.3f;
					break;
				case ScopeMode.Scope:
					randminpitch *= 0.2f;
					randmaxpitch *= 0.2f;
					randminyaw *= 0.2f;
					randmaxyaw *= 0.2f;
					break;
			}
		}
		
		if (currentSilencerMode == SilencerMode.Attached) {
			randminpitch *= 1.2f;
			randmaxpitch *= 1.2f;
			randminyaw *= 1.2f;
			randmaxyaw *= 1.2f;
		}
		
		// Ramps from 0 at trigger press to 1 after a quarter second, so the opening shots of an
		// aimed burst kick less.
		float t =  Mathf.Clamp((Time.time - startFireTime) * 4,0f,1f);
		
		// full kickback and extra sway when firing from the hip
		if (animation["upright_hip"].weight > 0.5f || animation["crouched_hip"].weight > 0.5f) {
			t = 1;
			sway += new Vector3(0.03f,0.05f,0) * Random.value;
		}
		
		// rotationX may leave 0..360 here; UpdateInput wraps it again next frame.
		rotationX -= (randminyaw + Random.value * randmaxyaw ) * t;
		vertical = Mathf.Clamp(vertical + (randminpitch + Random.value * randmaxpitch) * t,-1f,1f);
	}
	
	// when hands are free
	private void Recoil() {
		Vector3 randmin = new Vector3(0f,0f,0.02f);
		Vector3 randmax = new Vector3(0.001f,0.001f,0.001f);
		
		
		// Factors multiply: scope (0.3), silencer (0.9) and crouched (0.7) take the z kick from
		// 0.02 to about 0.0038, and hip fire halves it.
		if (currentWeaponStance == WeaponStance.Aim) {
			switch (currentScopeMode) {
				case ScopeMode.Ironsight:
					randmin *= 0.6f;
					randmax *= 0.6f;
					break;
				case ScopeMode.Reddot:
					randmin *= 0.4f;
					randmax *= 0.4f;
					break;
				case ScopeMode.Scope:
					randmin *= 0.3f;
					randmax *= 0.3f;
					break;
			}
		}else{
			randmin *= 0.5f;
			randmax *= 0.5f;
		}
		
		if (currentSilencerMode == SilencerMode.Attached) {
			randmin *= 0.9f;
			randmax *= 0.9f;
		}
		
		if (currentBodyStance == BodyStance.Crouched) {
			randmin *= 0.7f;
			randmax *= 0.7f;
		}
		

		pLast += randmin + randmax * (Random.value -0.3f);
		Kickback();
	}
	
	// Broadcast messages for feedback
	public void FireBroadcastEvent( ) {
		Recoil();
		SpawnCasing();
	}
	
	public void FireSilencerBroadcastEvent( ) {
		Recoil();
		SpawnCasing();
	}
	
	// Casings
	private void StartCasings() {
		casingpoint = FindSane("root_dummy/hip_bone/spine01/spine02/spine03/right_shoulder/right_upper_arm/right_lower_arm/right_hand/right_hand_attach/wp_smg_rig/smg_root/smg_casings_attach/casingsExaust/casingsExaust");

		// build list of colliders for already spawned casings to collide with, but not with the player controller
		colliderlist = transform.GetComponentsInChildren<Collider>();
	}
	
	private void SpawnCasing() {
		// Spawned at the ejection point, turned -90 degrees about y. The casing inherits the
		// player's velocity plus the launch vector in that point's frame, jittered within
		// casingRand.
		GameObject casing = (GameObject) Instantiate (casingPrefab,casingpoint.position,casingpoint.rotation * Quaternion.Euler(0,-90,0));

		// built in random alongside motion of body.
		casing.rigidbody.velocity = controller.velocity + casingpoint.rotation * (casingDir + Random.insideUnitSphere * casingRand);
		
		foreach (Collider c in colliderlist) {
			if (casing.collider!=c) Physics.IgnoreCollision(casing.collider,c);
		}
	
	}
	
	// Dying
	private void RagdollBegin() {
		// Moves the camera onto the ragdoll head so the view falls with the body, stops both
		// animators, then makes every part except this object's collider a dynamic body with
		// gravity.
		BroadcastMessage("PlayerFallBroadcastEvent",currentSilencerMode);
		
		// remove hanging head thing
		CameraFix.transform.parent = RagHead.transform;
		
		// willst du ein soldat sein? dann sollten wir pop-up maschinen abmontieren! (and let 'm fall )
		animation.enabled = false;
		leganim.enabled = false;
		animation.animatePhysics = false;
		
		foreach (Collider c in ragdollparts) {
			if (c && c!=collider) {
				c.gameObject.rigidbody.isKinematic = false;
				c.gameObject.rigidbody.useGravity = true;
				c.gameObject.rigidbody.detectCollisions = true;	
			}
		}
	}
	
	/// <summary>
	/// Undoes RagdollBegin: the animators come back, the parts return to kinematic with collisions
	/// off, and the camera goes back to its mount at zero offset.
	/// </summary>
	private void RagdollEnd() {
		animation.enabled = true;
		leganim.enabled = true;
		animation.animatePhysics = false;
		
		foreach (Collider c in ragdollparts) {
			if (c && c!=collider) {
				c.gameObject.rigidbody.isKinematic = true;
				c.gameObject.rigidbody.useGravity = false;
				c.gameObject.rigidbody.detectCollisions = false;	
			}
		}
		
		// attach again
		CameraFix.transform.parent = CameraAttach.transform;
		CameraFix.transform.localPosition = Vector3.zero;
		CameraFix.transform.localRotation = Quaternion.identity;	
	}
	
	private void RagdollToggle() {
		// The mode is changed before the Begin or End work runs.
		switch (currentRagdollMode) {
			case RagdollMode.Enabled:
			currentRagdollMode = RagdollMode.Disabled;
			RagdollEnd();
			break;
			case RagdollMode.Disabled:
			currentRagdollMode = RagdollMode.Enabled;
			RagdollBegin();
			break;				
			
		}
	}
	
	/// <summary>
	/// Uses controller, so it must run after StartMovement. RagdollEnd puts every part into the
	/// kinematic state before the collision and layer setup.
	/// </summary>
	private void StartRagdoll() {
		// the body must fall apart
		leganim = transform.GetComponent<LegAnimator>();
		ragdollparts = transform.GetComponentsInChildren<Collider>(); 
		
		RagdollEnd(); // just to be sure
		
		ignoreRagdollCollision();
	}
	
	private void UpdateRagdoll() {
		// Only ever switches into the ragdoll; nothing in Update switches it back.
		if (health<=0 && currentRagdollMode == RagdollMode.Disabled) RagdollToggle();
	}
	
	// Weaponry
	public int GetBulletsLeft() {
		// Rounds in the magazine plus one if a round is chambered: 31 + 1 = 32 after
		// StartWeaponState.
		int clipsize = weaponBulletsInMagazine;
		if (weaponBulletInChamber) clipsize ++;
		
		return clipsize;
	}
	
	
	public bool ShowCrosshair() {
		// The crosshair shows only when more than half in a hip stance and not reloading or
		// equipping.
		return (animation["upright_hip"].weight > 0.5f || animation["crouched_hip"].weight > 0.5f) && !IsBusyDoingStuff();
	}
	
	public float CurrentAccuracy {
		get {
			return accuracy;
		}
	}
	
	// Reload functionality
	private void Reload() {
		if (IsSprinting.Value) return;
		if (IsBusyDoingStuff()) return;
		if (weaponBulletsInMagazine >= weaponClipSize) return;
		if (weaponBoltBack) {
			
			if (weaponBulletsInMagazine <= weaponMagazineWarningCount) {
				ReloadEmpty();
			}else{
				ReloadReuse();
			}
		}else{
			ReloadFull();
		} 
	}
	
	/// <summary>
	/// Aiming picks the profile of the current sight and hip stance picks the hip profile.
	/// </summary>
	private Accuracy GetCurrentAccuracyProfile() {
		Accuracy a = weaponHipAccuracy;
		switch (currentWeaponStance) {
			case WeaponStance.Aim:
				switch (currentScopeMode) {
				case ScopeMode.Ironsight: a = weaponIronsightAccuracy; break;
				case ScopeMode.Reddot: a = weaponReddotAccuracy; break;
				case ScopeMode.Scope: a = weaponScopeAccuracy; break;
				}
				break;
			case WeaponStance.Hip:
				a = weaponHipAccuracy;
				break;
		}
		return a;
	}
	
	/// <summary>
	/// Fills the magazine and moves one round into the chamber: 32 becomes 31 plus 1.
	/// </summary>
	private void StartWeaponState()
	{
		weaponBulletsInMagazine = weaponClipSize;
		weaponBulletsInMagazine -= 1;
		weaponBulletInChamber = true;
	}
	
	/// <summary>
	/// Runs each frame: it picks the spread limits for stance, sights, silencer, crouch and speed,
	/// decays spread, detects the trigger edge, and cycles the bolt to fire or dry-fire.
	/// </summary>
	private void UpdateWeaponState() {
		
		Accuracy a = GetCurrentAccuracyProfile();
		
		float contraction = a.contraction;
		float increase = a.perShot;
		float baseInaccuracy = a.baseInaccuracy;
		float maxOuterRing = a.maxOuterRing;
		
		// A silencer shortens contraction by 20%, so spread settles faster; crouching lowers the
		// cap and the per-shot growth by 20%.
		if (currentSilencerMode == SilencerMode.Attached) contraction *= 0.8f;
		if (currentBodyStance == BodyStance.Crouched) { maxOuterRing *= 0.8f; increase *= 0.8f; }
		
		// Uses full velocity, vertical included. For upright hip: under 0.59 nothing changes,
		// under 2.37 both values grow 1.2 times, under 4.62 they double, and above that the base
		// grows 4 times and the cap 3 times.
		float wv = controller.velocity.magnitude;
		if (wv < currentMovementProfile.walkSpeed * 0.25) {
			
		}else if (wv < currentMovementProfile.walkSpeed) {
			baseInaccuracy *= 1.2f;
			maxOuterRing *= 1.2f;
		}else if (wv < currentMovementProfile.runSpeed) {
			baseInaccuracy *= 2f;
			maxOuterRing *= 2f;
		}else{
			baseInaccuracy *= 4;
			maxOuterRing *= 3;
		}

		
		// when polling for IsDown for the mouse button it doesn't update to 0 when the cursor is locked. I must go through input
		
		accuracy += (baseInaccuracy - accuracy) * (1 - Mathf.Exp(-Time.deltaTime / contraction));
		
		// burst fire detection
		bool trigger = HasInputRight() && Input.GetButton("Fire1") && !IsReloading(true) && !IsEquipping() && !IsSprinting.Value && !IsJumping.Value && animation["sprint"].weight < 0.2f;
		if (trigger != lastTrigger) {
			if (trigger) startFireTime = Time.time;
			lastTrigger = trigger;
		}
		
		// At most one shot per frame, and only once nextFireTime has passed.
		if (trigger && Time.time > nextFireTime) {
			
			if (weaponBoltBack && weaponBoltBack) {
				// The bolt goes forward on every attempt. A chambered round fires and puts the
				// bolt back, then reloads the chamber from the magazine if any rounds are left.
				// With an empty chamber the bolt stays forward after one dry-fire event, which
				// blocks further attempts until MagToSMG.
				weaponBoltBack = false;
				nextFireTime = Time.time + weaponFireRate;
				if (weaponBulletInChamber) {
					weaponBulletInChamber = false;
					weaponBoltBack = true;
					
					if (weaponBulletsInMagazine > 0) {
						weaponBulletInChamber = true;
						weaponBulletsInMagazine --;
						// Fires once per magazine, at the moment the count drops to exactly 6.
						if (weaponBulletsInMagazine == weaponMagazineWarningCount) BroadcastMessage("MagazineWarningBroadcastEvent",accuracy);
					}
					
					// Each shot adds perShot to the spread, capped at the movement-scaled maximum.
					accuracy =	Mathf.Min(accuracy + increase, maxOuterRing);

					if (currentSilencerMode == SilencerMode.Attached) {
						BroadcastMessage("FireSilencerBroadcastEvent",accuracy);
					}else{
						BroadcastMessage("FireBroadcastEvent",accuracy);
					}
				}else{
					BroadcastMessage("FireDryBroadcastEvent",currentSilencerMode);
				}
			}
		} 
	}
	
	/// <summary>
	/// Refills the magazine. If the chamber was empty, one round is chambered from it (31 + 1); if
	/// it was loaded, 32 + 1 = 33 are available. Putting the bolt back lets firing resume.
	/// </summary>
	public void MagToSMG( ) {
		weaponBulletsInMagazine = weaponClipSize;
		if (!weaponBulletInChamber) {
			weaponBulletInChamber = true;
			weaponBulletsInMagazine--;
		}
		weaponBoltBack = true;
	}
	
	// Drives all functionality
	void Start () {
		
		StartInput();
		StartMovement();
		StartStamina();
		StartPose();
		StartEquipment();
		StartAction();		
		StartSway ();		
		StartFOV();
		StartGrip();
		StartToFromAim();
		StartCasings();
		StartRagdoll();
		StartWeaponState();
	}
	
	/// <summary>
	/// Input and stance decisions come first, so the springs, pose weights, accuracy and firing all
	/// use this frame's state; the ragdoll check runs last after damage and regeneration.
	/// </summary>
	void Update () {
	
		UpdateInput();
		UpdateMovement();
		UpdateSway();
		UpdateGrip();
		UpdateHealth();
		UpdateStamina();
		UpdateEquipment();
		UpdateFOV();
		UpdatePose();
		UpdateWeaponState();
		UpdateRagdoll();
	}
	
	// camera updates must not happen before the arms are animated
	// iirc it's executed whenever all the update events are finished
	// note solid recoil implementation
	void LateUpdate() {
			
		LateUpdateSway();
	}
	
	/// <summary>
	/// Toggleable keys latch on a tap: a first press shorter than 0.6 s stays down, and a second
	/// short tap releases it. A hold of 0.6 s or longer always releases on key-up; non-toggleable
	/// keys always release on key-up.
	/// </summary>
	private class StickyKey {
		private string buttonName;	
		private float lastDownTime;
		private bool down;
		private bool wasDown;
		private bool toggleable = true;
		public StickyKey(string btnName, bool toggle) {
			buttonName = btnName;
			toggleable = toggle;
		}
		
		public void Update() {
			if (Input.GetButtonDown(buttonName)) {
				ForceDown();
			}
			if (Input.GetButtonUp(buttonName)) {
			
				// was it pressed shortly or not?
				if (toggleable && (Time.time-lastDownTime < 0.6f)) {
					if (wasDown) down = false; // unpress if toggle
				}else{ // unpress anyway if it was being held down
					down = false; 
				}
			}
		}
		
		/// <summary>
		/// Clears the key as if it had never been pressed, so a latched toggle is dropped.
		/// </summary>
		public void Reset() {
			wasDown = false;
			down = false;
			lastDownTime = 0;
		}
		/// <summary>
		/// Records the press time and whether the key was already latched; Update uses both on
		/// release.
		/// </summary>
		public void ForceDown() {
			lastDownTime = Time.time;
			wasDown = down;
			down = true;
		}
		
		public bool IsDown {
			get {
				return down;
			}
		}
	}
	
	/// <summary>
	/// Holds the base stance clip name, its look-up and look-down additive clip names, and the
	/// walk, run and sprint speed caps in controller velocity units.
	/// </summary>
	public class MovementProfile {
		public string name;
		public string up;
		public string down;
		public float walkSpeed;
		public float runSpeed;
		public float sprintSpeed;

		public MovementProfile(string n, string u, string d, float ws, float rs, float ss) {
			name = n;
			up = u;
			down = d;
			walkSpeed = ws;
			runSpeed = rs;
			sprintSpeed = ss;
		}
	}
	
	/// <summary>
	/// All of these enums are nested inside IMController.
	/// </summary>
	public enum MovementMode { Walking, Running }
	public enum BodyStance { Upright, Crouched }
	public enum WeaponStance { Hip, Aim }
	public enum ScopeMode { Ironsight, Reddot, Scope }
	public enum ButtstockMode {Attached, Detached}
	public enum FlashLightMode {On, Off}
	public enum SilencerMode {Attached, Detached}
	public enum RagdollMode {Disabled, Enabled}
	
	
	
	
}
