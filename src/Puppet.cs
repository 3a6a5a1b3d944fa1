/*
 * Drives the character's legacy Animation with one of four base clips, picked by body stance and
 * weapon stance, plus eight additive look-up and look-down poses layered on top. Start sets up the
 * additive states as frozen poses. Update scrubs them from accumulated mouse Y and weights them by
 * the base clips. The public stance methods cross-fade to the matching base clip, and
 * FPSWalkerEnhanced calls them as its own crouch and aim state changes.
 */
using UnityEngine;

public class Puppet : MonoBehaviour {

  public enum BodyStance { Upright, Crouched }
  public enum WeaponStance { Hip, Aim }

  // Animation used for different stances.
  public AnimationState baseCenterPose;
  public AnimationState upright_hip_up;
  public AnimationState upright_hip_down;
  public AnimationState upright_aim_up;
  public AnimationState upright_aim_down;
  public AnimationState crouch_hip_up;
  public AnimationState crouch_hip_down;
  public AnimationState crouch_aim_up;
  public AnimationState crouch_aim_down;

  void Start() {
    // Each look state is additive on layer 10, above the base clips, with speed 0 so its time
    // never advances by itself; Update picks the pose by setting normalizedTime directly.
    upright_hip_up = animation["ch_upright_hip_look_up"];
    upright_hip_up.enabled = true;
    upright_hip_up.layer = 10;
    upright_hip_up.blendMode = AnimationBlendMode.Additive;
    upright_hip_up.normalizedSpeed = 0;
    upright_hip_up.weight = 1;

    upright_hip_down = animation["ch_upright_hip_look_down"];
    upright_hip_down.enabled = true;
    upright_hip_down.layer = 10;
    upright_hip_down.blendMode = AnimationBlendMode.Additive;
    upright_hip_down.normalizedSpeed = 0;
    upright_hip_down.weight = 1;

    upright_aim_up = animation["ch_upright_aim_look_up"];
    upright_aim_up.enabled = true;
    upright_aim_up.layer = 10;
    upright_aim_up.blendMode = AnimationBlendMode.Additive;
    upright_aim_up.normalizedSpeed = 0;
    upright_aim_up.weight = 1;

    upright_aim_down = animation["ch_upright_aim_look_down"];
    upright_aim_down.enabled = true;
    upright_aim_down.layer = 10;
    upright_aim_down.blendMode = AnimationBlendMode.Additive;
    upright_aim_down.normalizedSpeed = 0;
    upright_aim_down.weight = 1;

    crouch_hip_up = animation["ch_crouch_hip_look_up"];
    crouch_hip_up.enabled = true;
    crouch_hip_up.layer = 10;
    crouch_hip_up.blendMode = AnimationBlendMode.Additive;
    crouch_hip_up.normalizedSpeed = 0;
    crouch_hip_up.weight = 1;

    crouch_hip_down = animation["ch_crouch_hip_look_down"];
    crouch_hip_down.enabled = true;
    crouch_hip_down.layer = 10;
    crouch_hip_down.blendMode = AnimationBlendMode.Additive;
    crouch_hip_down.normalizedSpeed = 0;
    crouch_hip_down.weight = 1;

    crouch_aim_up = animation["ch_crouch_aim_look_up"];
    crouch_aim_up.enabled = true;
    crouch_aim_up.layer = 10;
    crouch_aim_up.blendMode = AnimationBlendMode.Additive;
    crouch_aim_up.normalizedSpeed = 0;
    crouch_aim_up.weight = 1;

    crouch_aim_down = animation["ch_crouch_aim_look_down"];
    crouch_aim_down.enabled = true;
    crouch_aim_down.layer = 10;
    crouch_aim_down.blendMode = AnimationBlendMode.Additive;
    crouch_aim_down.normalizedSpeed = 0;
    crouch_aim_down.weight = 1;


    // Total offset in vertical motion
    vertical = 0;
    currentWeaponStance = WeaponStance.Hip;
    currentBodyStance = BodyStance.Upright;
  }

  void Update () {
    // Integrates raw Mouse Y at 0.1 per unit, clamped to -1..1, separately from MouseLook's pitch.
    vertical += Input.GetAxis ("Mouse Y") * 0.1f;
    vertical = Mathf.Clamp (vertical, -1, 1);

    // Positive vertical drives the up poses and negative the down poses, each scaled by its base
    // clip's current weight, so only the shown or blending stance tilts. With vertical 0.5,
    // upright_hip at weight 1 and the other base clips at 0, upright_hip_up sits at time 0.5 and
    // every other look pose at 0.
    crouch_aim_up.normalizedTime = 
      Mathf.Clamp (vertical, 0, 1) * animation["crouch_aim"].weight;
    crouch_aim_down.normalizedTime = 
      Mathf.Clamp (-vertical, 0, 1) * animation["crouch_aim"].weight;
    crouch_hip_up.normalizedTime = 
      Mathf.Clamp (vertical, 0, 1) * animation["crouch_hip"].weight;
    crouch_hip_down.normalizedTime = 
      Mathf.Clamp (-vertical, 0, 1) * animation["crouch_hip"].weight;
    upright_aim_up.normalizedTime = 
      Mathf.Clamp (vertical, 0, 1) * animation["upright_aim"].weight;
    upright_aim_down.normalizedTime = 
      Mathf.Clamp (-vertical, 0, 1) * animation["upright_aim"].weight;
    upright_hip_up.normalizedTime = 
      Mathf.Clamp (vertical, 0, 1) * animation["upright_hip"].weight;
    upright_hip_down.normalizedTime = 
      Mathf.Clamp (-vertical, 0, 1) * animation["upright_hip"].weight;

    // Keys u, i, o and p switch stance with one-second fades; k fades to the jump clip on press
    // and back on release.
    if (Input.GetKeyDown ("u")) {
      crouch (1f);
    }

    if (Input.GetKeyDown ("i")) {
      upright (1f);
    }

    if (Input.GetKeyDown ("o")) {
      hip (1f);
    }

    if (Input.GetKeyDown ("p")) {
      aim (1f);
    }

    if (Input.GetKeyDown ("k")) {
      jump (0.3f);
    }

    if (Input.GetKeyUp ("k")) {
      land (0.3f);  
    }
  }

  public void crouch(float seconds) {
    // Each setter returns early when the stance is unchanged, so callers may repeat it without
    // restarting the fade.
    if (currentBodyStance != BodyStance.Crouched) {
      currentBodyStance = BodyStance.Crouched;
      setStance (seconds);
    }
  }

  public void upright(float seconds) {
    if (currentBodyStance != BodyStance.Upright) {
      currentBodyStance = BodyStance.Upright;
      setStance (seconds);
    }
  }

  public void hip(float seconds) {
    if (currentWeaponStance != WeaponStance.Hip) {
      currentWeaponStance = WeaponStance.Hip;
      setStance (seconds);
    }
  }

  public void aim(float seconds) {
    if (currentWeaponStance != WeaponStance.Aim) {
      currentWeaponStance = WeaponStance.Aim;
      setStance (seconds);
    }
  }

  public void jump(float seconds) {
    animation.CrossFade ("ch_upright_hip_jump", seconds);
  }

  public void land(float seconds) {
    // Landing fades back to whichever base clip matches the current stances.
    setStance (seconds);
  }

  private void setStance(float seconds) {
    // Maps the two stances to one of four base clips; each named clip must exist on the Animation.
    if (currentBodyStance == BodyStance.Upright) {
      if (currentWeaponStance == WeaponStance.Hip) {
        animation.CrossFade ("upright_hip", seconds);
      } else if (currentWeaponStance == WeaponStance.Aim) {
        animation.CrossFade ("upright_aim", seconds);
      }
    } else if (currentBodyStance == BodyStance.Crouched) {
      if (currentWeaponStance == WeaponStance.Hip) {
        animation.CrossFade ("crouch_hip", seconds);
      } else if (currentWeaponStance == WeaponStance.Aim) {
        animation.CrossFade ("crouch_aim", seconds);
      }
    }
  }

  // Current stance
  private float vertical;
  public BodyStance currentBodyStance;
  public WeaponStance currentWeaponStance;
}
