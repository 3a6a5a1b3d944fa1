using UnityEngine;

public partial class HUDManager {

	void OnGUI(){
		if (!bActive) return;
		GUI.skin = guiSkin;
		HUDRegion = new Rect(HUDPadding.x, HUDPadding.y, Screen.width - 2f*HUDPadding.x, Screen.height - 2f*HUDPadding.y);
		secondaryColor = HUDSecondaryColor;
		tertiaryColor = HUDTertiaryColor;
		systemColor = HUDColor;

		// pain flash: static, then the HUD colour fades back from the secondary colour over a second
		// once a frame, however many GUI events call OnGUI
		if (hitTime > 0f && hitFrame != Time.frameCount){
			hitFrame = Time.frameCount;
			if (hitTime == 1f && hudStaticSound) hudStaticSound.Play();
			hitTime = Mathf.Max(0f, hitTime - Time.deltaTime);
		}
		fadeColor = Color.Lerp(HUDColor, secondaryColor, hitTime);
		GUI.color = fadeColor;

		// the HUD zooms in with the view while aiming
		zoomScale = (playerController && playerController.IsAiming.Value) ? new Vector2(1.1f, 1.1f) : new Vector2(1f, 1f);
		GUIUtility.ScaleAroundPivot(zoomScale, HUDCenter);

		GUI.BeginGroup(HUDRegion);
		hudCorner.DrawGUI();
		hudCompass.DrawGUI();
		hudVerticalCompass.DrawGUI();
		hudMinimap.DrawGUI();
		hudPhysical.DrawGUI();
		hudMissionProgress.DrawGUI();
		hudWeaponInfo.DrawGUI();
		hudWaypoint.DrawGUI();
		hudCrosshair.DrawGUI();
		hudWarning.DrawGUI();
		hudSettingsInfo.DrawGUI();
		hudLevelInfo.DrawGUI();
		hudLoadingInfo.DrawGUI();
		GUI.EndGroup();
	}

	public partial class HUDCrosshair {
		public override void OnDrawGUI(){
			if (this.crosshair != null && this.imcontroller != null && this.imcontroller.ShowCrosshair()){
				// the spread angle in pixels at the camera's field of view
				float spread = Mathf.Tan(this.imcontroller.CurrentAccuracy*Mathf.Deg2Rad)/Mathf.Tan(Camera.main.fov*0.5f*Mathf.Deg2Rad)*Screen.height*0.5f;
				GUI.DrawTexture(this.crosshairAlignment.AlignedRect(this.region, new Rect(0f, 0f, this.crosshair.width + 2f*spread, this.crosshair.height + 2f*spread)), this.crosshair);
			}
			if (this.hitConfirm != null && Time.time < this.hitConfirmTime)
				GUI.DrawTexture(this.crosshairAlignment.AlignedRect(this.region, new Rect(0f, 0f, this.hitConfirm.width, this.hitConfirm.height)), this.hitConfirm);
		}
	}
}
