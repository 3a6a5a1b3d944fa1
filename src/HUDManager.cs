/*
 * Draws a heads-up display with Unity's immediate-mode GUI from one HUDManager component and its
 * nested element objects. Awake hands each element the manager as its owner, and those elements
 * read the manager's region, colours and reflection settings through it. Each element's DrawGUI
 * positions the element inside the manager's HUDRegion with a ControlAlignment, optionally draws a
 * scaled, dimmer reflection pass, then draws the normal pass inside a GUI group. Public methods
 * such as LockedFocus, OnHitConfirm, OnLoading and OnLevelInfo only restart timers or text on one
 * element, and the element shows the effect on its later draws.
 */
using UnityEngine;

public partial class HUDManager : MonoBehaviour {

	/// <summary>
	/// Screen rectangle that every element's alignment is computed against; HUDCenter is its
	/// midpoint and is the pivot for the reflection scaling.
	/// </summary>
	private Rect HUDRegion;
	public Color HUDColor;
	public Color HUDSecondaryColor;
	public Color HUDTertiaryColor;
	/// <summary>
	/// The secondary, tertiary and system colours are private, but the nested element classes read
	/// them directly through their owner.
	/// </summary>
	private Color secondaryColor;
	private Color tertiaryColor;
	private Color systemColor;
	public GUISkin guiSkin;
	public AudioEvent hudStaticSoundPrefab;
	private AudioEvent hudStaticSound;
	public Vector2 HUDPadding;
	public HUDWeaponInfo hudWeaponInfo;
	public HUDCrosshair hudCrosshair;
	public HUDWaypoint hudWaypoint;
	public HUDPhysical hudPhysical;
	public HUDMissionProgress hudMissionProgress;
	public HUDCorner hudCorner;
	public HUDCompass hudCompass;
	public HUDMiniMap hudMinimap;
	public HUDVerticalCompass hudVerticalCompass;
	public HUDWarning hudWarning;
	public HUDSettingsInfo hudSettingsInfo;
	public HUDLevelInfo hudLevelInfo;
	public HUDLoadingInfo hudLoadingInfo;
	/// <summary>
	/// Set to 1 by TakePain.
	/// </summary>
	protected float hitTime;
	private int hitFrame;
	private IMController playerController;
	private Color fadeColor;
	private Vector2 zoomScale;
	/// <summary>
	/// Reflection pass settings: reflectScale scales the GUI matrix around HUDCenter, and
	/// reflectAlphaScale multiplies the GUI alpha during that pass.
	/// </summary>
	public float reflectScale = 1f;
	public float reflectAlphaScale = 1f;
	protected bool bActive = true;

	private Vector2 HUDCenter {
		get {
			// Example: HUDRegion (100, 50, 800, 600) has xMin 100 and xMax 900, giving x 500, and
			// yMin 50 and yMax 650, giving y 350.
			Vector2 center = new Vector2((HUDRegion.xMin + HUDRegion.xMax) / 2f, (HUDRegion.yMin + HUDRegion.yMax) / 2f);
			return center;
		}
	}

	/// <summary>
	/// Owners are set here so that every element has them before its first draw. The overrides of
	/// SetOwner also look up the IMController on this object. If WaypointManager.instance is not
	/// yet set at this point, hudWaypoint keeps a null manager and draws nothing.
	/// </summary>
	void Awake(){
		hudWeaponInfo.SetOwner(this);
		hudCrosshair.SetOwner(this);
		hudWaypoint.SetOwner(this);
		hudPhysical.SetOwner(this);
		hudMissionProgress.SetOwner(this);
		hudCorner.SetOwner(this);
		hudCompass.SetOwner(this);
		hudMinimap.SetOwner(this);
		hudVerticalCompass.SetOwner(this);
		hudWarning.SetOwner(this);
		hudWaypoint.waypointManager = WaypointManager.instance;
		hudSettingsInfo.SetOwner(this);
		hudLevelInfo.SetOwner(this);
		hudLoadingInfo.SetOwner(this);
	}

	void Start(){
		// The sound instance is parented to the HUD so it moves with it. It is only created when a
		// prefab is assigned.
		if (hudStaticSoundPrefab){
			hudStaticSound = Object.Instantiate(hudStaticSoundPrefab) as AudioEvent;
			hudStaticSound.transform.parent = transform;
		}
		playerController = gameObject.GetComponent<IMController>();
		// fadeColor begins at the full HUD colour.
		fadeColor = HUDColor;
	}

	public void LockedFocus(){
		// Restarts the warning element's flash timer.
		hudWarning.KickWarning();
	}

	public void OnHitConfirm(){
		// Shows the hit-confirm for one second from now.
		hudCrosshair.KickHitConfirm();
	}

	public void TakePain(){
		hitTime = 1f;
	}

	public void OnLoading(string s){
		// Sets the text and restarts that element's show-then-fade timer; OnLevelInfo does the
		// same for the level element.
		hudLoadingInfo.KickInfo(s);
	}

	public void OnLevelInfo(string s){
		hudLevelInfo.KickInfo(s);
	}

	[System.Serializable]
	public class ControlAlignment
	{
		public Vector2 centerPct;
		public Vector2 alignmentPct;
		public Vector2 scalePct;

		/// <summary>
		/// Vector2 is a struct, so the copy can be edited without changing this alignment;
		/// HUDCorner relies on this.
		/// </summary>
		public ControlAlignment copy(){
			ControlAlignment ca = new ControlAlignment();
			ca.centerPct = this.centerPct;
			ca.alignmentPct = this.alignmentPct;
			ca.scalePct = this.scalePct;
			return ca;
		}

		/// <summary>
		/// Aligns a rect the size of the region itself.
		/// </summary>
		public Rect AlignedRect(Rect region){
			return AlignedRect(region,region);
		}

		/// <summary>
		/// Only the region's width and height are used, so the result is relative to the region's
		/// origin. That suits drawing inside a GUI group opened on that region.
		/// </summary>
		public Rect AlignedRect(Rect region, Rect rect){
			Vector2 center = centerPct;
			Vector2 alignment = alignmentPct;
			Vector2 scale = scalePct;

			// Example: region 800x600, center (0.5,0.5), alignment (0.5,0.5), scale (1,1) and rect
			// 100x40 give x = 400 - 50 = 350 and y = 300 - 20 = 280, a 100x40 rect centred in the
			// region. A negative scale gives a negative width and moves x the other way.
			float x = (region.width*center.x)-(rect.width*alignment.x*scale.x);
			float y = (region.height*center.y)-(rect.height*alignment.y*scale.y);

			Rect r = new Rect (x, y, rect.width * scale.x, rect.height * scale.y);
			return r;
		}

	}

	public abstract class HUDElement{
		protected HUDManager owner;
		/// <summary>
		/// Recomputed on every DrawGUI call from the alignment and owner.HUDRegion.
		/// </summary>
		protected Rect region; // determined by owner
		public string Name;
		public abstract void OnDrawGUI();
		public bool bActive = true;
		public ControlAlignment alignment = new ControlAlignment();
		public bool bReflect = true;

		public virtual void SetOwner(HUDManager hm){ this.owner = hm; }

		/// <summary>
		/// Frame count of the last FrameTime call that returned deltaTime.
		/// </summary>
		private int timedFrame;

		/// <summary>
		/// The time to count an element's timer down by: the frame's time on its first draw in a
		/// frame, 0 on the other passes and GUI events of that frame.
		/// </summary>
		protected float FrameTime(){
			if (this.timedFrame == Time.frameCount) return 0f;
			this.timedFrame = Time.frameCount;
			return Time.deltaTime;
		}

		/// <summary>
		/// Draws nothing when the element is inactive or has no owner. When bReflect is set,
		/// OnDrawGUI runs twice per GUI event, and OnGUI itself can run several times per frame.
		/// That is why timers count down through FrameTime rather than deltaTime.
		/// </summary>
		public virtual void DrawGUI(){
			if (this.bActive && (this.owner != null)){
				// An empty Name keeps a default style; otherwise the style of that name is taken
				// from the current skin.
				GUIStyle style = new GUIStyle();
				if (GUI.skin != null) {
					if (Name != "")
						style = GUI.skin.GetStyle (Name);
				}
				region = alignment.AlignedRect(owner.HUDRegion);
				/* do reflection */
				if (bReflect){
					// The matrix and colour are saved and restored, so only the reflection pass is
					// scaled and faded.
					Matrix4x4 savedMatrix = GUI.matrix;
					Vector2 HUDScale = new Vector2(owner.reflectScale, owner.reflectScale);
					GUIUtility.ScaleAroundPivot(HUDScale, owner.HUDCenter);
					Color savedColor = GUI.color;
					Color reflectColor = GUI.color;
					// Example: GUI alpha 0.8 with reflectAlphaScale 0.5 draws the reflection at
					// 0.4.
					reflectColor.a *= owner.reflectAlphaScale;
					GUI.color = reflectColor;
					GUI.BeginGroup(region, style);
					this.OnDrawGUI();
					GUI.EndGroup();
					GUI.color = savedColor;
					GUI.matrix = savedMatrix;
				}

				GUI.BeginGroup(region, style);
				this.OnDrawGUI();
				GUI.EndGroup();
			}
		}

	};

	[System.Serializable]
	public class HUDWeaponInfo : HUDElement{
		public string text = "";
		public string bulletText = "|";

		public TextAnchor textAnchor;
		public ControlAlignment textAlignment;
		public ControlAlignment ammoAlignment;

		public float blinkFrequence = 2.0f;

		IMController imcontroller;

		public override void SetOwner(HUDManager hm){
			base.SetOwner(hm);
			// Searches this object and its children for the controller, and nothing is drawn while
			// none is found.
			this.imcontroller = hm.gameObject.GetComponentInChildren<IMController>();
		}

		public override void OnDrawGUI(){
			if (this.imcontroller != null) {
				// set up alignment and saved color
				TextAnchor saved = GUI.skin.label.alignment;
				GUI.skin.label.alignment = this.textAnchor;
				Color savedColor = GUI.color;

				// Drawing happens inside the element's group, so the ammo rect is computed in
				// group-local space from the region's size.
				Rect ammoRegion = this.ammoAlignment.AlignedRect(this.region,new Rect(0f,0f,this.region.width,this.region.height));


				// faded bullets
				int clipSize = this.imcontroller.weaponClipSize;
				string bulletStr = this.text;
				// Uses <=, so the dim string has clipSize + 1 glyphs. Example: clipSize 3, empty
				// text and "|" give "||||".
				for (int i = 0; i <= clipSize; i++)
					bulletStr = bulletStr + this.bulletText;
				Color c = GUI.color;
				// Dim copy: red, green and blue are scaled to 20% and alpha is kept.
				c.r *= 0.2f;
				c.g *= 0.2f;
				c.b *= 0.2f;
				GUI.color = c;
				GUI.Label (ammoRegion, bulletStr);
				GUI.color = savedColor;

				// solid bullets
				int numBullets = this.imcontroller.GetBulletsLeft();
				string solidBullet = this.text;
				// The bright string has one glyph per remaining bullet and is drawn over the dim
				// one.
				for (int i = 0; i < numBullets; i++)
					solidBullet = solidBullet + this.bulletText;

				// changing color
				if (numBullets <= this.imcontroller.weaponMagazineWarningCount + 1){
					Color unfaded = GUI.color;
					float fadeFactor = unfaded.a/this.owner.HUDColor.a;
					unfaded = this.owner.secondaryColor;
					unfaded.a = fadeFactor;
					GUI.color = unfaded;
				}

				// blinking
				if ( numBullets > this.imcontroller.weaponMagazineWarningCount+1 || Time.time*this.blinkFrequence-(Mathf.Round(Time.time*this.blinkFrequence)) > 0.0f){
					GUI.Label (ammoRegion, solidBullet);

				}


				GUI.color = savedColor;
				GUI.skin.label.alignment = saved;
			}
		}

	};

	[System.Serializable]
	public class HUDSettingsInfo : HUDElement{
		public string text = "Press TAB for Menu";
		
		public TextAnchor textAnchor;
		public ControlAlignment textAlignment;

		public override void OnDrawGUI(){
			// Shown only while GameManager allows the settings menu.
			if (GameManager.instance.CanShowSettingsMenu()){
				TextAnchor saved = GUI.skin.label.alignment;
				GUI.skin.label.alignment = this.textAnchor;
				Color savedColor = GUI.color;
				Color unfaded = this.owner.tertiaryColor;
				// The tertiary alpha is scaled by how far the GUI alpha is below HUDColor's alpha.
				unfaded.a *= savedColor.a/this.owner.HUDColor.a;
				GUI.color = unfaded;
				Rect infoRegion = this.textAlignment.AlignedRect (region, new Rect(0f, 0f, region.width, region.height));
				GUI.Label (infoRegion, this.text);
				GUI.color = savedColor;
				GUI.skin.label.alignment = saved;
			}
		}
	}

	[System.Serializable]
	public class HUDLevelInfo : HUDElement{
		private string text = "";
		public float fadeStartTime = 1.0f;
		public float fadeDuration = 1.0f;
		public TextAnchor textAnchor;
		private float fadeTime;
		public ControlAlignment textAlignment;

		public void KickInfo(string s){
			this.text = s;
			// Example: fadeStartTime 1 and fadeDuration 1 give 2 s, fully opaque for the first
			// second and fading during the last.
			this.fadeTime = fadeStartTime + fadeDuration;
		}

		public override void OnDrawGUI(){
			if (this.fadeTime > 0f) {
				// Clamped at 0 so the steady branch below is reached exactly.
				this.fadeTime = Mathf.Max (0f, this.fadeTime - FrameTime());
				TextAnchor saved = GUI.skin.label.alignment;
				GUI.skin.label.alignment = this.textAnchor;
				Color savedColor = GUI.color;
				Color unfaded = this.owner.tertiaryColor;
				unfaded.a = 1f;
				if (this.fadeTime <= this.fadeDuration)
					unfaded.a = unfaded.a * this.fadeTime / this.fadeDuration + this.owner.tertiaryColor.a;
				unfaded.a *= savedColor.a / this.owner.HUDColor.a;
				GUI.color = unfaded;
				Rect infoRegion = this.textAlignment.AlignedRect (region, new Rect(0f, 0f, region.width, region.height));
				GUI.Label (infoRegion, this.text);
				GUI.color = savedColor;
				GUI.skin.label.alignment = saved;
			} else {
				// Once the kicked text has faded, the current level's pretty name is shown in the
				// tertiary colour.
				TextAnchor saved = GUI.skin.label.alignment;
				GUI.skin.label.alignment = this.textAnchor;
				Color savedColor = GUI.color;
				Color unfaded = this.owner.tertiaryColor;
				unfaded.a *= savedColor.a/this.owner.HUDColor.a;
				GUI.color = unfaded;
				Rect infoRegion = this.textAlignment.AlignedRect (region, new Rect(0f, 0f, region.width, region.height));
				GUI.Label (infoRegion, LevelManager.instance.GetCurrentPrettyName());
				GUI.color = savedColor;
				GUI.skin.label.alignment = saved;
			}
		}
	}

	[System.Serializable]
	public class HUDLoadingInfo : HUDElement{
		private string text = "";
		public float fadeStartTime = 1.0f;
		public float fadeDuration = 1.0f;
		public TextAnchor textAnchor;
		private float fadeTime;
		public ControlAlignment textAlignment;

		public void KickInfo(string s){
			this.text = s;
			// Same timing as the level info. The text then fades to fully transparent, and nothing
			// is drawn afterwards.
			this.fadeTime = fadeStartTime + fadeDuration;
		}
		
		public override void OnDrawGUI(){
			if (this.fadeTime > 0f) {
				this.fadeTime = Mathf.Max (0f, this.fadeTime - FrameTime());
				TextAnchor saved = GUI.skin.label.alignment;
				GUI.skin.label.alignment = this.textAnchor;
				Color savedColor = GUI.color;
				// Uses the system colour without the HUD alpha ratio, so this text does not follow
				// the HUD's fade. Example: at fadeTime 0.25 of a 1 s duration, alpha is 0.25.
				Color unfaded = this.owner.systemColor;
				unfaded.a = 1f;
				if (this.fadeTime <= this.fadeDuration)
					unfaded.a = unfaded.a * this.fadeTime / this.fadeDuration;
				GUI.color = unfaded;
				Rect infoRegion = this.textAlignment.AlignedRect (region, new Rect(0f, 0f, region.width, region.height));
				GUI.Label (infoRegion, this.text);
				GUI.color = savedColor;
				GUI.skin.label.alignment = saved;
			}
		}
	}

	[System.Serializable]
	public partial class HUDCrosshair : HUDElement{
		public Texture crosshair;
		public Texture hitConfirm;
		/// <summary>
		/// Absolute game time at which the hit-confirm ends, not a countdown.
		/// </summary>
		private float hitConfirmTime;
		IMController imcontroller;

		public ControlAlignment crosshairAlignment = new ControlAlignment();

		public override void SetOwner(HUDManager hm){
			base.SetOwner(hm);
			this.imcontroller = hm.gameObject.GetComponentInChildren<IMController>();
		}

		public void KickHitConfirm(){
			this.hitConfirmTime = Time.time+1f;
		}


	};

	[System.Serializable]
	public class HUDWaypoint : HUDElement{
		public WaypointManager waypointManager;
		public Texture texture;
		public ControlAlignment textureAlignment = new ControlAlignment();
		public ControlAlignment textAlignment = new ControlAlignment();
		/// <summary>
		/// Sets the edge margin for clamped markers through diffX and diffY. A value of 0.5 gives
		/// no margin.
		/// </summary>
		public float waypointCutoff = 0.72f;

		public override void OnDrawGUI(){
			if (waypointManager != null && texture != null){
				foreach (Transform wp in waypointManager.waypoints){
					if (wp != null){
						Vector3 pos;
						float d = Vector3.Distance(owner.transform.position, wp.position);
						// Alpha is capped at 1. Waypoints within 2 units are skipped, and between
						// 2 and 5 units they fade linearly. Example: at d = 3.5 the alpha is
						// multiplied by 0.5.
						float a = Mathf.Min(GUI.color.a,1.0f);
						if (d < 5f){
							if (d > 2f)
								a *= (d-2f)/3f;
							else
								continue;
						}
						Color c = GUI.color;
						Color fade = new Color(c.r,c.g,c.b,a);
						GUI.color = fade;
						pos = Camera.main.WorldToScreenPoint(wp.position);
						// Screen points have y growing upward, and GUI y grows downward.
						pos.y = Screen.height - pos.y;
						// Converts to coordinates inside this element's group by removing both the
						// element and HUD offsets.
						float x = pos.x - region.x - owner.HUDRegion.x;
						float y = pos.y - region.y - owner.HUDRegion.y;
						// The single-argument AlignedRect gives an offset rect of the texture's
						// own size. With center and alignment at 0.5 and scale 1, a 32x32 texture
						// gives (0,0,32,32).
						Rect texRect = textureAlignment.AlignedRect(new Rect(0f,0f,texture.width,texture.height));
						// Example: a 32-wide texture with cutoff 0.72 gives 16 * 0.44 = 7.04
						// pixels of margin.
						float diffX = (texRect.width/2)*(2*waypointCutoff-1);
						float diffY = (texRect.height/2)*(2*waypointCutoff-1);

						// A point in front of the camera is clamped inside the region. A point
						// behind the camera is pinned to the edge opposite its projected position.
						if (pos.z > 0f){
							x = Mathf.Clamp(x,diffX,region.width-diffX);
							y = Mathf.Clamp(y,diffY,region.height-diffY);
						}
						else {
							x = (x < region.width/2f)? region.width-diffX : diffX;
							y = (y < region.height/2f)? region.height-diffY : diffY;
						}
						// textAlignment is shared by all waypoints, so it is reset for each
						// waypoint. Near the left or top edge, -0.1 pushes the label right of or
						// below the marker by 10% of its size, instead of centring it.
						if (x < region.xMin + 3f)
							this.textAlignment.alignmentPct.x = -0.1f;
						else
							this.textAlignment.alignmentPct.x = 0.5f;
						if (y < region.yMin + 3f)
							this.textAlignment.alignmentPct.y = -0.1f;
						else
							this.textAlignment.alignmentPct.y = 0.5f;
						texRect.x = texRect.x + x;
						texRect.y = texRect.y + y;
						GUI.DrawTexture(texRect,texture);

						float dist = (wp.position-owner.transform.position).magnitude;
						// Rounds to one decimal place. Example: 12.345 becomes 123.45, then 123,
						// then 12.3.
						dist = Mathf.Round (dist * 10f) / 10f;
						Rect textRect = textAlignment.AlignedRect(new Rect(0f,0f,texRect.width,texRect.height));
						textRect.x = textRect.x + x;
						textRect.y = textRect.y + y;
						GUI.Label(textRect,dist.ToString());

						// Restoring the colour keeps one waypoint's distance fade from affecting
						// the next.
						GUI.color = c; // reset color after drawing marker
					}
				}
			}
		}
	}

	[System.Serializable]
	public class HUDPhysical : HUDElement{
		// bar
		public Texture staminaBarTexture;
		public ControlAlignment staminaBarAlign;

		public Texture staminaIconOnTexture;
		public Texture staminaIconOffTexture;
		public ControlAlignment staminaIconAlign;

		public Texture healthBarTexture;
		public ControlAlignment healthBarAlign;

		public Texture healthIconOnTexture;
		public Texture healthIconOffTexture;
		public ControlAlignment healthIconAlign;

		private IMController player;

		public override void SetOwner(HUDManager hm){
			base.SetOwner(hm);
			// Looks only on this object, not its children, unlike the weapon and crosshair
			// elements.
			this.player = hm.gameObject.GetComponent<IMController>();
		}

		public override void OnDrawGUI(){
			if (this.player)
			{
				// hp/stamina bar
				if (this.staminaBarTexture != null)
				{
					float barWidth = this.staminaBarTexture.width;
					float barHeight = this.staminaBarTexture.height;
					Rect bar = this.staminaBarAlign.AlignedRect(this.region, new Rect(0f, 0f, barWidth, barHeight));
					Color savedColor = GUI.color;
					Color c = GUI.color;
					c.r *= 0.2f;
					c.g *= 0.2f;
					c.b *= 0.2f;
					GUI.color = c;
					// The full-width dim copy is drawn first and acts as the empty part of the
					// bar.
					GUI.DrawTexture(bar, this.staminaBarTexture); // faded portion
					GUI.color = savedColor;
					// The bright part's width is scaled by 1 - Stamina/MaxEndurance. Example: 30
					// of 100 gives 0.7 of the width.
					bar.width *= (1f - this.player.Stamina/this.player.MaxEndurance);
					GUI.DrawTexture (bar,this.staminaBarTexture);
				}

				// stamina icon
				Texture staminaIconTexture = staminaIconOnTexture;
				// Sin(2πt) is positive for the first half of each second, so the icon alternates
				// once per second.
				if (Mathf.Sin(Time.time*(Mathf.PI*2f)) > 0f) {
					staminaIconTexture = staminaIconOffTexture;
				}
				if (staminaIconTexture != null) {
					float iconWidth = staminaIconTexture.width;
					float iconHeight = staminaIconTexture.height;
					Rect icon = this.staminaIconAlign.AlignedRect (this.region, new Rect (0f, 0f, iconWidth, iconHeight));
					GUI.DrawTexture (icon, staminaIconTexture);
				}

				if (this.healthBarTexture != null)
				{
					Color savedColor = GUI.color;
					// Color.Lerp clamps t to 0..1. Health 25 or below gives pure secondary colour
					// and 75 or above keeps the normal colour. Example: at health 50, t is 0.5,
					// halfway between the two.
					float t = this.player.health / 50f - 0.5f;
					Color c = GUI.color;
					Color unfaded = this.owner.secondaryColor;
					unfaded.a *= savedColor.a/this.owner.HUDColor.a;
					c = Color.Lerp(unfaded, c, t);
					GUI.color = c;

					float barWidth = this.healthBarTexture.width;
					float barHeight = this.healthBarTexture.height;
					Rect bar = this.healthBarAlign.AlignedRect(this.region, new Rect(0f, 0f, barWidth, barHeight));
					Color faded = GUI.color;
					faded.r *= 0.2f;
					faded.g *= 0.2f;
					faded.b *= 0.2f;
					GUI.color = faded;
					GUI.DrawTexture(bar, this.healthBarTexture); // faded portion
					GUI.color = c;
					// Example: health 60 draws 0.6 of the bar's width.
					bar.width *= Mathf.Clamp(this.player.health / 100.0f,0f,100f);
					GUI.DrawTexture(bar, this.healthBarTexture);
					GUI.color = savedColor;
				}

				// health icon
				Texture healthIconTexture = this.healthIconOnTexture;
				// The health icon blinks only while health is below 50.
				if (Mathf.Sin(Time.time * (Mathf.PI * 2f)) > 0f && this.player.health/100f < 0.5f)
				{
					healthIconTexture = this.healthIconOffTexture;
				}

				if (healthIconTexture != null)
				{
					Color savedColor = GUI.color;
					float t = this.player.health / 50f - 0.5f;
					Color c = GUI.color;
					Color unfaded = this.owner.secondaryColor;
					unfaded.a *= savedColor.a / this.owner.HUDColor.a;
					c = Color.Lerp(unfaded, c, t);
					GUI.color = c;
					float iconWidth = healthIconTexture.width;
					float iconHeight = healthIconTexture.height;
					Rect icon = this.healthIconAlign.AlignedRect(this.region, new Rect(0f, 0f, iconWidth, iconHeight));
					GUI.DrawTexture(icon, healthIconTexture);
					GUI.color = savedColor;
				}
			}
		}
	};

	[System.Serializable]
	public class HUDMissionProgress : HUDElement{
		public Texture progressBarTexture;
		public ControlAlignment progressBarAlign;

		public float progress;
		public bool enabled;

		private bool bUseSecColor = false;

		public override void SetOwner(HUDManager hm){
			base.SetOwner(hm);
		}

		public void UseSecondaryColor(bool b){
			this.bUseSecColor = b;
		}

		public override void OnDrawGUI(){
			// Draws nothing unless enabled, textured and with progress inside 0..1.
			if (this.enabled && this.progressBarTexture != null && this.progress >= 0f &&this.progress <= 1f)
			{

				Color savedColor = GUI.color;
				// UseSecondaryColor switches the bar to the secondary colour, with alpha set to
				// the HUD fade ratio.
				if (this.bUseSecColor){
					Color sc = GUI.color;
					float fadeFactor = sc.a/this.owner.HUDColor.a;
					sc = this.owner.secondaryColor;
					sc.a = fadeFactor;
					GUI.color = sc;
				}
				// progress bar
				float barWidth = this.progressBarTexture.width;
				float barHeight = this.progressBarTexture.height;
				Rect bar = this.progressBarAlign.AlignedRect(region, new Rect(0f, 0f, barWidth, barHeight));
				Color c2 = GUI.color;
				Color c = GUI.color;
				c.r *= 0.2f;
				c.g *= 0.2f;
				c.b *= 0.2f;
				GUI.color = c;
				GUI.DrawTexture(bar, this.progressBarTexture); // faded portion
				GUI.color = c2;
				// Example: progress 0.25 on a 200-wide bar fills 50 pixels.
				bar.width *= this.progress;
				GUI.DrawTexture(bar, this.progressBarTexture);
				GUI.color = savedColor;

			}
		}
	};

	[System.Serializable]
	public class HUDCorner : HUDElement{
		public Texture texture;
		public ControlAlignment cornerAlignment;

		public override void OnDrawGUI(){
			if (this.texture != null){
				/* grabbing width and height from texture*/

				// up left
				ControlAlignment ca = this.cornerAlignment.copy();
				Rect texRect = new Rect(0f, 0f, (float)this.texture.width, (float)this.texture.height);
				Rect cornerUL = ca.AlignedRect(this.region, texRect);
				GUI.DrawTexture(cornerUL, this.texture);

				// up right
				ca.centerPct.x = 1f-ca.centerPct.x;
				ca.scalePct.x *= -1f;
				Rect cornerUR = ca.AlignedRect(this.region, texRect);
				GUI.DrawTexture(cornerUR, this.texture);
				
				// bottom right
				ca.centerPct.y = 1f-ca.centerPct.y;
				ca.scalePct.y *= -1f;
				Rect cornerBR = ca.AlignedRect(this.region, texRect);
				GUI.DrawTexture(cornerBR, this.texture);

				// bottom left
				ca.centerPct.x = 1f-ca.centerPct.x;
				ca.scalePct.x *= -1f;
				Rect cornerBL = ca.AlignedRect(this.region, texRect);
				GUI.DrawTexture(cornerBL, this.texture);

			}
		}
	};

	[System.Serializable]
	public class HUDCompass : HUDElement{
		public Texture textureNorth;
		public ControlAlignment compassAlign;

		public Texture marker;
		public ControlAlignment markerAlign;

		public override void OnDrawGUI(){
			if (this.textureNorth != null){
				/* grabbing width and height from texture*/
				float width = this.textureNorth.width;
				float height = this.textureNorth.height;

				Rect compass = this.compassAlign.AlignedRect(this.region, new Rect(0f, 0f, width, height));

				// The group clips the scrolling strip to the compass rect.
				GUI.BeginGroup(compass);
				// Yaw in degrees, where a full turn spans one compass width.
				float y = Camera.main.transform.rotation.eulerAngles.y;

				// draw twice, one full turn apart

				float p = -y;
				if ( p < -360f)
					p += 720f;
				float q = -y+360f;

				// Example: yaw 90 and width 400 give t1 at x = -100 and t2 at x = 300, together
				// covering the visible 0..400.
				Rect t1 = new Rect(p*compass.width/360f, 0f, compass.width, compass.height);
				GUI.DrawTexture(t1, this.textureNorth);
				Rect t2 = new Rect(q*compass.width/360f, 0f, compass.width, compass.height);
				GUI.DrawTexture(t2, this.textureNorth);

				GUI.EndGroup();
			}

			// draw marker
			if (this.marker != null){
				float width = this.marker.width;
				float height = this.marker.height;
				// The marker is drawn outside the group, in the element's region, so it stays
				// fixed while the strip scrolls.
				Rect m = this.markerAlign.AlignedRect(this.region, new Rect(0f, 0f, width, height));
				GUI.DrawTexture(m, this.marker);
			}
		}
	};

	[System.Serializable]
	public class HUDVerticalCompass : HUDElement{
		public Texture texture;
		public ControlAlignment compassAlign;

		public override void OnDrawGUI(){
			if (this.texture != null){
				/* grabbing width and height from texture*/
				float width = this.texture.width;
				float height = this.texture.height;

				Rect compass = this.compassAlign.AlignedRect(this.region, new Rect(0f, 0f, width, height));

				GUI.BeginGroup(compass);
				float x = Camera.main.transform.rotation.eulerAngles.x;
				
				// draw twice, one full turn apart
				float p = -2f*x;
				if ( p < -360f)
					p += 720f;
				float q = -2f*x+360f;
				
				Rect t1 = new Rect(0f, p*compass.height/360f, compass.width, compass.height);
				GUI.DrawTexture(t1, this.texture);
				Rect t2 = new Rect(0f, q*compass.height/360f, compass.width, compass.height);
				GUI.DrawTexture(t2, this.texture);

				GUI.EndGroup();
			}
		}
	};

	[System.Serializable]
	public class HUDMiniMap : HUDElement{
		public Texture texture;
		public ControlAlignment textureAlign;

		public Texture background;
		public ControlAlignment backgroundAlign;

		public Texture reflection;
		public ControlAlignment reflectionAlign;

		/// <summary>
		/// Draws the background, map and overlay in that order so each later layer covers the
		/// earlier ones. Each layer is optional.
		/// </summary>
		public override void OnDrawGUI(){
			// background
			if (this.background != null){
				/* grabbing width and height from background*/
				float width = this.background.width;
				float height = this.background.height;
				Rect bg = this.backgroundAlign.AlignedRect(this.region, new Rect(0f, 0f, width, height));
				GUI.DrawTexture(bg, this.background);
			}

			// minimap
			if (this.texture != null){
				/* grabbing width and height from texture*/
				float width = this.texture.width;
				float height = this.texture.height;
				Rect map = this.textureAlign.AlignedRect(this.region, new Rect(0f, 0f, width, height));
				GUI.DrawTexture(map, this.texture);
			}

			// overlay
			if (this.reflection != null){
				float width = this.reflection.width;
				float height = this.reflection.height;
				Rect refl = this.reflectionAlign.AlignedRect(this.region, new Rect(0f, 0f, width, height));
				GUI.DrawTexture(refl, this.reflection);
			}
		}
	};

	[System.Serializable]
	public class HUDWarning : HUDElement{
		public Texture warningOn;
		public Texture warningOff;
		public ControlAlignment warnAlignment;

		private float warningTime;

		public float warningStartTime = 1f;
		public AudioEvent hudWarningSoundPrefab;
		private bool playWarningSound = true;

		public void KickWarning(){
			// Restarts the countdown, which advances through FrameTime only while this element is
			// drawn.
			this.warningTime = this.warningStartTime;
		}

		public override void OnDrawGUI(){
			if (this.warningTime > 0f){
				this.warningTime -= FrameTime();
				if (this.warningOn != null && this.warningOff != null)
				{
					/* grabbing width and height from texture*/
					float width = this.warningOn.width;
					float height = this.warningOn.height;

					bool prevValue = this.playWarningSound;
					Texture w = this.warningOn;

					// flashing
					if ( Time.time*2.0f-(Mathf.Round(Time.time*2.0f)) > 0.0f){
						w = this.warningOff;
						this.playWarningSound = false;
					}
					else {
						this.playWarningSound = true;
					}

					AudioEvent e;
					// The sound plays once on each change into the off phase, because the previous
					// state is compared with the new one.
					if (this.playWarningSound != prevValue && w == this.warningOff && this.hudWarningSoundPrefab)
					{
						e = Object.Instantiate(this.hudWarningSoundPrefab) as AudioEvent;
						e.Play ();
					}

					Rect w2 = this.warnAlignment.AlignedRect(this.region, new Rect(0f, 0f, width, height));
					Color savedColor = GUI.color;
					Color c = this.owner.secondaryColor;
					// The secondary colour is used, with alpha set to the ratio of the GUI alpha
					// to HUDColor's alpha.
					c.a = savedColor.a/this.owner.HUDColor.a;
					GUI.color = c;
					GUI.DrawTexture(w2, w);
					GUI.color = savedColor;
				}
			}
		}
	}
}
