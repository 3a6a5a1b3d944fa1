/*
 * Drives a first-person player on a CharacterController. Update reads input into stance, sprint,
 * aim and movement-mode state and then picks a speed; FixedUpdate turns the axes, slopes, jumps
 * and gravity into one Move call. Sprinting, crouching, aiming and firing cancel one another
 * through the Reset methods, and each change is passed to the child Puppet for animation and to
 * the child SMG for firing. Stamina rises while sprinting and falls otherwise. Reaching
 * maxEndurance sets an exhausted flag, which blocks sprinting until stamina falls below
 * maxExhausted2Sprint. Health regenerates after a pause in damage, and OnGUI draws both values as
 * bars.
 */
using UnityEngine;

[RequireComponent (typeof (CharacterController))]
public class FPSWalkerEnhanced : MonoBehaviour {

  public enum MovementMode { Stealth, Run }
  private enum Stance { Upright, Crouched }
  private enum AimMode { Hip, Aim }

  /// <summary>
  /// Behaves as fatigue: it rises while sprinting, falls otherwise, and is clamped to
  /// 0..maxEndurance, so the full value means exhausted.
  /// </summary>
  private float stamina;
  public float Stamina { get { return stamina; } } 

  public float walkSpeed = 2.5f;
  public float runSpeed = 4f;
  public float crouchWalkSpeed = 2.5f;
  public float crouchRunSpeed = 3.8f;
  public float sprintSpeed = 8f;
  public float sprintStaminaModifier = 5;
  public float walkStaminaModifier = 10;
  public float runStaminaModifier = 3;
  public float maxEndurance = 100;
  /// <summary>
  /// After exhaustion, stamina must drop below this before sprinting is allowed again; with the
  /// defaults 100 and 70, resting in Stealth at 10 per second takes 3 seconds.
  /// </summary>
  public float maxExhausted2Sprint = 70f;
  public bool limitDiagonalSpeed = true;
  public bool toggleRun = false;
  public bool Aiming { get { return aimMode == AimMode.Aim; } }
  public float jumpSpeed = 8.0f;
  public float gravity = 20.0f;
  public float fallingDamageThreshold = 10.0f;
  public bool slideWhenOverSlopeLimit = false;
  public bool slideOnTaggedObjects = false;
  public float slideSpeed = 12.0f;
  public bool airControl = false;
  /// <summary>
  /// Grounded physics steps with Jump released that must pass before the next jump is allowed.
  /// </summary>
  public int antiBunnyHopFactor = 1;

  private Vector3 moveDirection = Vector3.zero;
  private bool grounded = false;
  private CharacterController controller;
  private Transform myTransform;
  private float speed;
  private float reducedSpeed;
  private float origSpeed;
  private RaycastHit hit;
  private float fallStartLevel;
  private bool falling;
  private float slideLimit;
  private float rayDistance;
  private Vector3 contactPoint;
  /// <summary>
  /// False while sliding; in the air it keeps its last grounded value, so leaving the ground from a
  /// slide gives no air control.
  /// </summary>
  private bool playerControl = false;
  private int jumpTimer;

  public MovementMode getMoveMode() {
    return moveMode;
  }

  public bool getSprinting() {
    return sprinting;
  }

  public bool getExhausted() {
    return exhausted;
  }

  void Start() {
    controller = GetComponent<CharacterController>();
    smg = GetComponentInChildren (typeof(SMG)) as SMG;
    puppet = GetComponentInChildren (typeof(Puppet)) as Puppet;
    myTransform = transform;
    speed = walkSpeed;
    // Ray length straight down from the transform: half the height plus the radius, which reaches
    // past the capsule bottom when the capsule is centred on the transform.
    rayDistance = controller.height * .5f + controller.radius;
    // With slopeLimit 45, any ground steeper than 44.9 degrees slides the player.
    slideLimit = controller.slopeLimit - .1f;
    // Starts full so the first jump needs no wait.
    jumpTimer = antiBunnyHopFactor;

    defaultHeight = controller.height;

    inputCrouch = new StickyKey ("Crouch");
    inputAim = new StickyKey ("Zoom");
    inputSprint = new StickyKey ("Sprint", false);

    if (bodyElectroImpactPrefab) {
      bodyElectroImpactSound = Instantiate (bodyElectroImpactPrefab)
        as AudioEvent;
      bodyElectroImpactSound.transform.parent = transform;
    }

    if (bulletWhizPrefab) {
      bulletWhizSound = Instantiate (bulletWhizPrefab)
        as AudioEvent;
      bulletWhizSound.transform.parent = transform;
    }
  }

  private void UpdateHealth() {
    if (health > 0) {
      // Regeneration waits 3 seconds after the last TakePain and then adds 5 per second, so 50
      // health refills in 10 seconds.
      if (Time.time - lastPainTime > 3) {
        health = Mathf.Clamp (health + Time.deltaTime * 5, 0, 100);
      }
    } else {
      speed = 0;
    }
  }

  private void ResetSprint() {
    // Each Reset clears the sticky key as well as the mode, so the next UpdateInput does not
    // re-enter the mode.
    inputSprint.Reset ();
    sprinting = false;
  }

  private void ResetCrouch() {
    inputCrouch.Reset ();
    stance = Stance.Upright;
    puppet.upright (0.3f);
  }

  private void ResetAim() {
    inputAim.Reset ();
    Camera.main.fov = 60;
    aimMode = AimMode.Hip;
    puppet.hip (0.3f);
  }

  private void ResetFiring() {
    smg.StopFire (); 
  }

  private void ToggleStance() {
    stance = stance == Stance.Crouched ? Stance.Upright : Stance.Crouched;
    if (stance == Stance.Upright) {
      puppet.upright (0.3f);
    } else {
      puppet.crouch (0.3f);
    }

    // A stance change always ends a sprint, including the latched sprint key.
    ResetSprint ();
  }

  private void ToggleSprint() {
    // Leaving a sprint is always allowed, but entering one needs CanSprint; both directions clear
    // the crouch and stop firing.
    if (!sprinting && CanSprint() || sprinting) {
      sprinting = !sprinting;
      if (sprinting) {
        ResetAim ();
      }

      ResetCrouch ();
      ResetFiring ();
    }
  }

  /// <summary>
  /// The sprint key was reset when aiming or exhaustion cut the sprint, so a still-held button is
  /// latched again here to resume it.
  /// </summary>
  private void ForceSprintIfPlayerWantsTo() {
    if (Input.GetButton ("Sprint") && !sprinting) {
      inputSprint.ForceDown ();
      ToggleSprint ();
    }
  }

  private void UpdateInput() {
    inputCrouch.Update ();
    inputAim.Update ();
    inputSprint.Update ();
    bool crouchDown = inputCrouch.IsDown;
    // The sticky key holds the wanted stance, and a mismatch toggles the stance, so this fires
    // once per change.
    if ((crouchDown && stance != Stance.Crouched) ||
        (!crouchDown && stance != Stance.Upright)) {
      ToggleStance ();
    }

    bool sprintDown = inputSprint.IsDown;
    if ((sprintDown && !sprinting) || (!sprintDown && sprinting)) {
      ToggleSprint ();
    }

    bool aimDown = inputAim.IsDown;
    // Aiming cancels sprint and narrows the field of view from 60 to 45. Leaving aim restores 60
    // and resumes a sprint if the button is still held.
    if (aimDown && aimMode == AimMode.Hip) {
      ResetSprint ();
      Camera.main.fov = 45;
      aimMode = AimMode.Aim;
      puppet.aim (0.3f);
    } else if (!aimDown && aimMode == AimMode.Aim) {
      ForceSprintIfPlayerWantsTo ();
      Camera.main.fov = 60;
      aimMode = AimMode.Hip;
      puppet.hip (0.3f);
    }

    // A scroll tick past 0.1 either way also switches mode: up selects Run, down selects Stealth.
    if (Input.GetKeyDown ("q")
        || Input.GetAxis ("Mouse ScrollWheel") > 0.1) {
      moveMode = MovementMode.Run;
    }

    if (Input.GetKeyDown ("left alt")
        || Input.GetAxis ("Mouse ScrollWheel") < -0.1) {
      moveMode = MovementMode.Stealth;
    }

    // Firing can only start when not sprinting, but releasing the button always stops it.
    if (!sprinting) {
      if (Input.GetButtonDown ("Fire1")) {
        smg.StartFire ();
      }
    }

    if (Input.GetButtonUp ("Fire1")) {
      smg.StopFire ();
    }
  }

  private void UpdateStamina() {
    // With the defaults, sprinting fills stamina from 0 to 100 in 20 seconds; rest drains it at 10
    // per second in Stealth or 3 in Run.
    if (sprinting) {
      stamina += Time.deltaTime * sprintStaminaModifier;
    } else {
      float mod = walkStaminaModifier;
      if (moveMode == MovementMode.Run) {
        mod = runStaminaModifier;
      }
      stamina -= Time.deltaTime * mod;
    }

    stamina = Mathf.Clamp (stamina, 0f, maxEndurance);
    // Exhaustion fires once at the cap and cuts the sprint. It clears as soon as CanSprint allows,
    // which may resume a held sprint.
    if (stamina >= maxEndurance && !exhausted) {
      ResetSprint ();
      exhausted = true;
    } else if (exhausted && CanSprint()) {
      exhausted = false;
      ForceSprintIfPlayerWantsTo ();
    }
  }

  void Update() {
    UpdateInput ();
    UpdateStamina ();

    // Set movement speed
    if (sprinting) {
      speed = sprintSpeed;
    } else if (stance == Stance.Crouched) {
      if (moveMode == MovementMode.Stealth) {
        speed = crouchWalkSpeed;
      } else {
        speed = crouchRunSpeed;
      }
    } else if (moveMode == MovementMode.Run
               || (!sprinting && Input.GetButton ("Sprint"))) {
      speed = runSpeed;
    } else {
      speed = walkSpeed;
    }
    // After the choice, so a dead player's speed stays 0.
    UpdateHealth ();

    if (stance == Stance.Crouched) {
      controller.height = crouchHeight;
    } else {
      controller.height = defaultHeight;
    }

    // Toggle flashlight
    if (Input.GetKeyUp ("f") && toggleFlashlight) {
      // Each release of F flips the assigned object on or off.
      toggleFlashlight.SetActiveRecursively (!toggleFlashlight.active);
    }
  }

  /// <summary>
  /// The movement step, in the physics step. On the ground the axes steer in the player's own
  /// frame; a slope past slideLimit, or a "Slide" collider where the controller touched, slides the
  /// player instead. In the air only airControl steers and gravity pulls.
  /// </summary>
  void FixedUpdate() {
    Vector3 input = new Vector3 (Input.GetAxis ("Horizontal"), 0, Input.GetAxis ("Vertical"));
    // A diagonal is no faster than a straight move.
    if (limitDiagonalSpeed && input.sqrMagnitude > 1) {
      input.Normalize ();
    }
    // Computed every step but used only on the ground, or in the air when airControl is on.
    Vector3 steer = myTransform.TransformDirection (input * GetMovementSpeed ());

    if (grounded) {
      if (falling) {
        falling = false;
        // Measured from the height of the first airborne step, so a jump counts from take-off
        // rather than its peak. Falling from y 15 to y 3 gives 12, above the default threshold of
        // 10.
        float fallDistance = fallStartLevel - myTransform.position.y;
        if (fallDistance > fallingDamageThreshold) {
          FallingDamageAlert (fallDistance);
        }
      }

      bool sliding = false;
      if (Physics.Raycast (myTransform.position, -Vector3.up, out hit, rayDistance)) {
        sliding = slideWhenOverSlopeLimit && Vector3.Angle (hit.normal, Vector3.up) > slideLimit;
      }
      RaycastHit touched;
      // If the ground ray gave no slide, a short probe from 0.1 above the last contact point looks
      // for a "Slide" tag, and that hit's normal then sets the slide direction.
      if (!sliding && slideOnTaggedObjects
          && Physics.Raycast (contactPoint + Vector3.up * 0.1f, -Vector3.up, out touched, 0.2f)
          && touched.collider.tag == "Slide") {
        hit = touched;
        sliding = true;
      }

      playerControl = !sliding;
      if (sliding) {
        // Straight down the slope: down with the part along the ground's normal taken out.
        Vector3 downhill = -Vector3.up - hit.normal * Vector3.Dot (-Vector3.up, hit.normal);
        // A normal of (0, 0.707, 0.707), which is a 45 degree face, gives (0, -0.5, 0.5), so the
        // player moves down and along the face at slideSpeed.
        moveDirection = downhill.normalized * slideSpeed;
      } else {
        moveDirection = steer;
      }

      // Jump only after antiBunnyHopFactor steps on the ground without it.
      if (!Input.GetButton ("Jump")) {
        // With factor 1, holding Jump through a landing gives no new jump until Jump is released
        // for one grounded step.
        jumpTimer++;
      } else if (jumpTimer >= antiBunnyHopFactor) {
        moveDirection.y = jumpSpeed;
        jumpTimer = 0;
      }
    } else {
      if (!falling) {
        falling = true;
        fallStartLevel = myTransform.position.y;
      }

      if (airControl && playerControl) {
        moveDirection.x = steer.x;
        moveDirection.z = steer.z;
      }
    }

    // Gravity also applies on the ground, keeping the controller pressed down so Move reports
    // Below and grounded stays true for the next step.
    moveDirection.y -= gravity * Time.deltaTime;
    grounded = (controller.Move (moveDirection * Time.deltaTime) & CollisionFlags.Below) != 0;
  }

  private bool CanSprint() {
    // Before exhaustion, sprinting is allowed at any value below maxEndurance; once exhausted,
    // only below maxExhausted2Sprint.
    return (!exhausted && stamina < maxEndurance)
           || (exhausted && stamina < maxExhausted2Sprint);
  }

  void OnControllerColliderHit(ControllerColliderHit hit) {
    contactPoint = hit.point;
  }

  void FallingDamageAlert(float fallDistance) {
    Debug.Log ("Ouch! Fell " + fallDistance + " units!");
  }

  private float GetMovementSpeed() {
    return speed;
  }

  public float health = 100.0f;
  public float crouchHeight = 0.4f;

  void TakePain(float damage) {
    lastPainTime = Time.time;
    health -= damage;
    if (health <= 0) {
      GameManager.instance.PlayerDied ();
    }

    bodyElectroImpactSound.Play ();
    // Nine hits in ten also play the whiz sound, placed one unit to the left or right at random.
    if (Random.Range (0f, 1f) > 0.1f) {
      bulletWhizSound.transform.localPosition = Vector3.zero;
      if (Random.Range (-1f, 1f) > 0f) {
        bulletWhizSound.transform.localPosition = Vector3.right;
      } else {
        bulletWhizSound.transform.localPosition = -Vector3.right;
      }
      bulletWhizSound.Play ();
    }
  }

  private float lastPainTime;

  private void OnGUI() {
    if (guiSkin) {
      GUI.skin = guiSkin;
    }
    int w = 300;
    int h = 20;
    // A 300 by 20 bar, centred and 70 pixels above the bottom; the health bar sits 20 pixels below
    // it.
    Rect rect = new Rect (Screen.width * 0.5f - w * 0.5f,
                          Screen.height - 70,
                          w,
                          h);
    GUI.BeginGroup (rect, "", "box");

    Rect inner;
    if (stamina > 0) {
      // The fill scales with stamina: 50 of 100 fills 150 pixels.
      inner = new Rect (0, 0, w * (stamina / maxEndurance), h);
      GUI.Label (inner, "", "stamina");
    }

    // Marks the resume threshold: 70 of 100 puts the marker at 210 pixels.
    inner = new Rect (w * (maxExhausted2Sprint / maxEndurance), 0, 5, h);
    GUI.Label (inner, "|");

    GUI.EndGroup ();

    rect.y += 20;

    GUI.BeginGroup (rect, "", "box");
    if (health > 0) {
      inner = new Rect (0, 0, w * (health / 100f), h);
      GUI.Label (inner, "", "stamina");
    } else {
      inner = new Rect (0, 0, 100, 20);
      GUI.Label (inner, "YUO R DEATH!1");
    }
    GUI.EndGroup (); 
  }

  /// <summary>
  /// When toggleable, a quick tap latches the button on, while a longer hold acts only while held.
  /// </summary>
  private class StickyKey {
    public StickyKey(string btnName, bool toggle = true) {
      buttonName = btnName;
      toggleable = toggle;
    }

    public void Update() {
      if (Input.GetButtonDown (buttonName)) {
        ForceDown ();
      }

      if (Input.GetButtonUp (buttonName)) {
        // A tap under 0.2 seconds from up leaves the key down (latched). A second tap finds
        // wasDown true and releases it. A longer hold, or any non-toggleable key, releases on key
        // up.
        if (toggleable && (Time.time - lastDownTime) < 0.2f) {
          if (wasDown) down = false;
        } else {
          down = false;
        }
      }
    }

    public void Reset() {
      wasDown = false;
      down = false;
      lastDownTime = 0f;
    }

    public void ForceDown() {
      lastDownTime = Time.time;
      // Records whether this press began while already latched, which is how a second tap
      // unlatches.
      wasDown = down;
      down = true;
    }

    public bool IsDown {
      get {
        return down;
      }
    }

    private string buttonName;
    private float lastDownTime;
    private bool down;
    private bool wasDown;
    private bool toggleable = true;
  }
  private StickyKey inputCrouch;
  private StickyKey inputAim;
  private StickyKey inputSprint;
  private Stance stance;
  private MovementMode moveMode;
  private AimMode aimMode;
  private bool sprinting;
  private bool exhausted;
  public GUISkin guiSkin;
  public GameObject toggleFlashlight;
  private SMG smg;
  private Puppet puppet;
  private float defaultHeight;
  public AudioEvent bodyElectroImpactPrefab;
  private AudioEvent bodyElectroImpactSound;
  public AudioEvent bulletWhizPrefab;
  private AudioEvent bulletWhizSound;
}
