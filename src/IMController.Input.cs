using UnityEngine;

// Mouse input smoothing and the arm sway/IK setup of IMController.
public partial class IMController : MonoBehaviour
{
	//	Input
	/// <summary>
	/// Reads the mouse axes into mouseinput. With smoothing n the last n+1 frames are averaged, so a
	/// movement is spread over more frames but the total turn stays the same; 0 gives the raw input.
	/// </summary>
	private void UpdateMouseInput() {
		int frames = UserManager.instance.MouseSmoothing + 1;
		if (inputBuffer == null || inputBuffer.Length != frames) {
			inputBuffer = new Vector2[frames];
			inputIndex = 0;
		}
		
		inputBuffer[inputIndex] = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		inputIndex = (inputIndex + 1) % inputBuffer.Length;
		
		mouseinput = Vector2.zero;
		foreach (Vector2 v in inputBuffer) mouseinput += v;
		mouseinput = mouseinput * (1f / inputBuffer.Length);
	}
	
	//	Sway
	private void StartSway() {
		// sway and shoulder poses are additive sliders driven by UpdateSway
		initAdditiveAnim(ref sway_up, "sway_up", true, 0);
		initAdditiveAnim(ref sway_down, "sway_down", true, 0);
		initAdditiveAnim(ref sway_left, "sway_left", true, 0);
		initAdditiveAnim(ref sway_right, "sway_right", true, 0);
		initAdditiveAnim(ref shoulder_left, "shoulder_left", true, 0);
		initAdditiveAnim(ref shoulder_right, "shoulder_right", true, 0);
		
		// arm bones for the ik
		string e = "root_dummy/hip_bone/spine01/spine02/spine03";
		RightUpperArm = FindSane(e + "/right_shoulder/right_upper_arm");
		RightHand = FindSane(e + "/right_shoulder/right_upper_arm/right_lower_arm/right_hand");
		LeftUpperArm = FindSane(e + "/left_shoulder/left_upper_arm");
		LeftHand = FindSane(e + "/left_shoulder/left_upper_arm/left_lower_arm/left_hand");
		LeftHandTarget = FindSane(e + "/right_shoulder/right_upper_arm/right_lower_arm/right_hand/right_hand_attach/wp_smg_rig/smg_root/smg_lefthand_attach");
		
		ikSolver = new IK1JointAnalytic();
	}
}
