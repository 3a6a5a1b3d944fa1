/*
 * Turns the mouse into look rotation, and the right button into zoom, on the object it sits on,
 * but only while the cursor is locked. Accumulated yaw and pitch angles are clamped and applied on
 * top of a base rotation. That base is taken in Start and taken again by ResetRotation whenever
 * the GameManager enters its Start state.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLook : MonoBehaviour {

  public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
  public RotationAxes axes = RotationAxes.MouseXAndY;
  public float sensitivityX = 8.0f;
  public float sensitivityY = 8.0f;
  public float zoomFOV = 10;
  public float minimumX = -360.0f;
  public float maximumX = 360.0f;
  public float minimumY = -60.0f;
  public float maximumY = 60.0f;

  void Start () {
    // Make the rigid body not change rotation
    if (GetComponent<Rigidbody>()) {
      GetComponent<Rigidbody>().freezeRotation = true;
    }

    originalRotation = transform.localRotation;
    cam = gameObject.GetComponent(typeof(Camera)) as Camera;
    if (cam) {
      originalFOV = cam.fov;
      targetFOV = originalFOV;
    }

    // GameManager.instance must already exist when this Start runs.
    GameManager.instance.GameStateChanged += OnGameStateChanged;
  }

  void OnGameStateChanged(GameManager.State state) {
    if (state == GameManager.State.Start) {
      ResetRotation ();
    }
  }

  void LateUpdate () {
    if (Screen.lockCursor) {
      // A negative sensitivity is forced positive every frame.
      sensitivityY = Mathf.Abs (sensitivityY);
      if (axes == RotationAxes.MouseXAndY) {
        // Read the mouse input axis
        rotationX += Input.GetAxis ("Mouse X") * sensitivityX;
        rotationY += Input.GetAxis ("Mouse Y") * sensitivityY;
       
        rotationX = ClampAngle (rotationX, minimumX, maximumX);
        rotationY = ClampAngle (rotationY, minimumY, maximumY);

        Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
        Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);

        // The base rotation comes first, so the yaw and pitch limits are measured from the pose at
        // Start or at the last reset.
        transform.localRotation = originalRotation * xQuaternion * yQuaternion;
      }
      else if (axes == RotationAxes.MouseX) {
        rotationX += Input.GetAxis ("Mouse X") * sensitivityX;
        rotationX = ClampAngle (rotationX, minimumX, maximumX);
        Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
        transform.localRotation = originalRotation * xQuaternion;
      }
      else {
        rotationY += Input.GetAxis ("Mouse Y") * sensitivityY;
        rotationY = ClampAngle (rotationY, minimumY, maximumY);
        Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
        transform.localRotation = originalRotation * yQuaternion;
      }

      if (cam) {
        if (Input.GetMouseButtonDown (1)) {
          targetFOV = originalFOV - zoomFOV;
          zooming = true;
        }
        if (Input.GetMouseButtonUp (1)) {
          targetFOV = originalFOV;
          zooming = true;
        }

        if (zooming) {
          // SmoothStep with t 0.5 returns the midpoint, halving the gap each frame: a zoom from 60
          // to 50 takes about ten frames to come within 0.01, where it snaps.
          cam.fov = Mathf.SmoothStep (cam.fov, targetFOV, 0.5f);
          if (Mathf.Abs (cam.fov - targetFOV) < 0.01) {
            cam.fov = targetFOV;
            zooming = false;
          }
        }
      }
    }
  }

  public void ResetRotation() {
    // The current pose becomes the new base and both angles restart at 0, so the clamps now centre
    // on it.
    originalRotation = transform.localRotation;
    rotationX = 0f;
    rotationY = 0f;
  }

  public static float ClampAngle(float angle, float min, float max) {
    // Wraps by at most one turn, and only beyond ±360 (370 becomes 10), before clamping.
    if (angle < -360F)
      angle += 360F;
    if (angle > 360F)
      angle -= 360F;
    return Mathf.Clamp(angle, min, max);
  }

  private float originalFOV;
  private float targetFOV;
  private bool zooming;
  private Camera cam;

  private float rotationX = 0f;
  private float rotationY = 0f;
  private Quaternion originalRotation;
}
