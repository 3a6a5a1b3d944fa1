// The start's HUD part: the player's HUDManager with its elements (blank textures), the
// WaypointManager the waypoints register with, and a waypoint chain along the Hub.
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        /// <summary>Places a rect by percentages of its region (see HUDManager.ControlAlignment).</summary>
        static HUDManager.ControlAlignment Align(float cx, float cy, float ax, float ay, float sx = 1f, float sy = 1f)
        {
            // Copies the three pairs straight into the struct: (cx, cy) to centerPct, (ax, ay) to
            // alignmentPct and (sx, sy) to scalePct, with the scale defaulting to (1, 1). For
            // example Align(1, 1, 1, 1, 0.3f, 0.05f), used for the weapon info, gives centerPct
            // (1, 1), alignmentPct (1, 1) and scalePct (0.3, 0.05).
            return new HUDManager.ControlAlignment { centerPct = new Vector2(cx, cy), alignmentPct = new Vector2(ax, ay), scalePct = new Vector2(sx, sy) };
        }

        /// <summary>A sound prefab that plays when asked and then cleans itself up.</summary>
        static AudioEvent HudSound(string name, float length)
        {
            AudioEvent e = Sound(name, null, Clip(name, length));
            // The one-shot flag is set before MakePrefab, so the object already carries it when it
            // becomes a prefab; Snd in the player part builds the same kind of sound without this
            // flag.
            e.oneShotSound = true;
            Host.MakePrefab(e.gameObject);
            return e;
        }

        /// <summary>
        /// Prepares one of the HUDManager's existing element fields in place: it sets the name,
        /// resets the general alignment to all zeros and sets bReflect, then returns the same
        /// element for the caller to fill. A caller that needs another general alignment, as the
        /// weapon info does, must overwrite it after this call.
        /// </summary>
        static T Element<T>(T e, string name, bool reflect = true) where T : HUDManager.HUDElement
        {
            e.Name = name;
            e.alignment = Align(0, 0, 0, 0);
            e.bReflect = reflect;
            return e;
        }

        /// <summary>
        /// Fills the AddHud hook that BuildPlayer calls near its end; the HUDManager that Hud
        /// returns is dropped here.
        /// </summary>
        static partial void AddHud(GameObject player) { Hud(player); }

        /// <summary>The HUD with its elements' textures, places, names and colours.</summary>
        public static HUDManager Hud(GameObject player)
        {
            return Add<HUDManager>(player, h =>
            {
                h.HUDColor = new Color(0.55f, 0.85f, 1f, 0.8f);
                h.HUDSecondaryColor = new Color(1f, 0.3f, 0.2f, 0.8f);
                h.HUDTertiaryColor = new Color(0.85f, 0.85f, 0.85f, 0.5f);
                h.guiSkin = Skin("HUDSkin");
                h.hudStaticSoundPrefab = Sound("hud_static", null, Clip("hud_static", 0.6f));
                Host.MakePrefab(h.hudStaticSoundPrefab.gameObject);
                h.HUDPadding = new Vector2(16, 12);
                h.reflectScale = 1.02f;
                h.reflectAlphaScale = 0.25f;

                var c = Element(h.hudCorner, "HUDCorner");
                c.texture = Tex("hud_corner", 64, 64);
                c.cornerAlignment = Align(0, 0, 0, 0);

                var compass = Element(h.hudCompass, "HUDCompass");
                compass.textureNorth = Tex("hud_compass_strip", 256, 16);
                compass.compassAlign = Align(0.5f, 0, 0.5f, 0);
                compass.marker = Tex("hud_compass_marker", 8, 16);
                compass.markerAlign = Align(0.5f, 0, 0.5f, 0);

                var pitch = Element(h.hudVerticalCompass, "HUDVerticalCompass");
                pitch.texture = Tex("hud_pitch_strip", 16, 256);
                pitch.compassAlign = Align(1, 0.5f, 1, 0.5f);

                var map = Element(h.hudMinimap, "HUDMiniMap");
                map.background = Tex("hud_minimap_background", 136, 136);
                // The background and reflection are 136 px square, 8 px more each way than the 128
                // px map, and all three share Align(0, 1, 0, 1).
                map.backgroundAlign = Align(0, 1, 0, 1);
                map.texture = Tex("hud_minimap", 128, 128);
                map.textureAlign = Align(0, 1, 0, 1);
                map.reflection = Tex("hud_minimap_reflection", 136, 136);
                map.reflectionAlign = Align(0, 1, 0, 1);

                var body = Element(h.hudPhysical, "HUDPhysical");
                body.healthIconOnTexture = Tex("hud_health_icon_on", 20, 20);
                body.healthIconOffTexture = Tex("hud_health_icon_off", 20, 20);
                // The health row sits at y 0.94 for the icon and 0.93 for the bar, and the stamina
                // row at 0.98 and 0.97. Icons share x 0.16 and bars x 0.185, all with alignment
                // (0, 1).
                body.healthIconAlign = Align(0.16f, 0.94f, 0, 1);
                body.healthBarTexture = Tex("hud_health_bar", 160, 8);
                body.healthBarAlign = Align(0.185f, 0.93f, 0, 1);
                body.staminaIconOnTexture = Tex("hud_stamina_icon_on", 20, 20);
                body.staminaIconOffTexture = Tex("hud_stamina_icon_off", 20, 20);
                body.staminaIconAlign = Align(0.16f, 0.98f, 0, 1);
                body.staminaBarTexture = Tex("hud_stamina_bar", 160, 8);
                body.staminaBarAlign = Align(0.185f, 0.97f, 0, 1);

                var mission = Element(h.hudMissionProgress, "HUDMissionProgress");
                mission.progressBarTexture = Tex("hud_mission_progress", 200, 6);
                mission.progressBarAlign = Align(0.5f, 0.04f, 0.5f, 0);

                var weapon = Element(h.hudWeaponInfo, "HUDWeaponInfo");
                // Overwrites the all-zero alignment Element just set; the text and ammo placements
                // below stay at zero.
                weapon.alignment = Align(1, 1, 1, 1, 0.3f, 0.05f);
                weapon.textAnchor = TextAnchor.MiddleRight;
                weapon.textAlignment = Align(0, 0, 0, 0);
                weapon.ammoAlignment = Align(0, 0, 0, 0);

                // This element and each after it pass reflect false, so only the seven elements
                // above are set to be reflected.
                var cross = Element(h.hudCrosshair, "HUDCrosshair", false);
                cross.crosshair = Tex("hud_crosshair", 32, 32);
                cross.hitConfirm = Tex("hud_hit_confirm", 32, 32);
                cross.crosshairAlignment = Align(0.5f, 0.5f, 0.5f, 0.5f);

                var waypoint = Element(h.hudWaypoint, "HUDWaypoint", false);
                waypoint.texture = Tex("hud_waypoint", 24, 24);
                waypoint.textureAlignment = Align(0, 0, 0.5f, 0.5f);
                waypoint.textAlignment = Align(0, 1.5f, 0.5f, 0.5f);

                var warning = Element(h.hudWarning, "HUDWarning", false);
                warning.warningOn = Tex("hud_warning_on", 128, 32);
                warning.warningOff = Tex("hud_warning_off", 128, 32);
                warning.warnAlignment = Align(0.5f, 0.3f, 0.5f, 0.5f);
                warning.warningStartTime = 2f;
                // The beep goes through HudSound, so unlike the static sound above it is a
                // one-shot prefab.
                warning.hudWarningSoundPrefab = HudSound("hud_warning_beep", 0.3f);

                var settings = Element(h.hudSettingsInfo, "HUDSettingsInfo", false);
                settings.textAnchor = TextAnchor.UpperLeft;
                settings.textAlignment = Align(0, 0, 0, 0, 0.3f, 0.04f);

                var level = Element(h.hudLevelInfo, "HUDLevelInfo", false);
                level.textAnchor = TextAnchor.UpperRight;
                level.textAlignment = Align(1, 0, 1, 0, 0.3f, 0.04f);

                var loading = Element(h.hudLoadingInfo, "HUDLoadingInfo", false);
                loading.textAnchor = TextAnchor.MiddleCenter;
                // The loading line is centred at (0.5, 0.6) with alignment (0.5, 0) and a scale of
                // 0.4 by 0.04, wider than the 0.3 of the settings and level lines.
                loading.textAlignment = Align(0.5f, 0.6f, 0.5f, 0, 0.4f, 0.04f);
            });
        }

        /// <summary>The WaypointManager the waypoints and the HUD find (Waypoint.managerName), kept with the managers.</summary>
        public static WaypointManager AddWaypointManager(GameObject managers)
        {
            // The manager gets its own child object under the managers object; Managers in the
            // shared part calls this for both manager prefabs.
            return Add<WaypointManager>(Obj("WaypointManager", managers.transform));
        }

        /// <summary>A chain of waypoints across the Hub's hall, each a trigger the player walks through.</summary>
        public static void HubWaypoints(Transform level)
        {
            // next carries the waypoint built on the previous pass, and is null before the first.
            GameObject next = null;
            // The z values run 44, 30, 16, and each new waypoint links to the one before it: z44
            // gets no next waypoint, z30 leads to z44 and z16 leads to z30. The chain is therefore
            // walked from z16 towards z44 and ends there.
            foreach (float z in new[] { 44f, 30f, 16f })
            {
                GameObject wp = Trigger("Waypoint z" + z, level, new Vector3(0, 1, z), new Vector3(16, 3, 1));
                Add<Waypoint>(wp, w => w.nextWaypoint = next);
                next = wp;
            }
        }
    }
}
