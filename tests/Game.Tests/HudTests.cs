/*
 * Tests of what the HUD draws, found in GUI.Screen by exact text or texture name along with each
 * item's colour and rectangle. Some tests play into the Hub and use the spawned player's
 * HUDManager with a real IMController, while others build a minimal scene with BuildHud and drive
 * the HUD by SendMessage. One test checks ControlAlignment's rectangle maths on its own.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HudTests : TestHost
    {
        /// <summary>
        /// Items matches text exactly; Ticks builds the ammo display, one '|' per bullet.
        /// </summary>
        static GUIItem[] Items(string text) { return GUI.Screen.Where(i => i.Text == text).ToArray(); }
        static string Ticks(int n) { return new string('|', n); }

        /// <summary>Skips the intro into the Hub; the spawned player carries the HUD.</summary>
        static IMController Hub()
        {
            StartGame();
            Host.LoadLevel("Intro");
            Wait(0.5f);
            Press("space"); Press("space");
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 6, "the Hub to run");
            // The player controller exists only once the level runs, hence the search after the
            // wait.
            return (IMController)Object.FindObjectOfType(typeof(IMController));
        }

        /// <summary>
        /// The key is released and one frame stepped so the release is seen before the caller
        /// asserts.
        /// </summary>
        static void Hold(string key, float seconds) { Input.SetKey(key, true); Wait(seconds); Input.SetKey(key, false); Host.Step(); }

        [Fact]
        public void HudFollowsThePlayersAmmoHitsWaypointsAndLevelNews()
        {
            IMController p = Hub();
            Assert.Equal(2, Items(Ticks(p.weaponClipSize + 1)).Length);   // the faded ticks, with their reflection
            // The ticks for the bullets left are also drawn twice, once more as a reflection.
            Assert.Equal(2, Items(Ticks(p.GetBulletsLeft())).Length);
            Assert.Single(Items("hud_crosshair"));
            Assert.True(OnScreen("Press TAB for Menu"));
            Assert.True(OnScreen("15") && !OnScreen("29") && !OnScreen("43"));   // only the first of the chain
            HUDManager hud = p.GetComponent<HUDManager>();
            hud.hudLevelInfo.bReflect = hud.hudLoadingInfo.bReflect = true;   // each drawn twice a frame
            hud.SendMessage("OnLevelInfo", "News"); hud.SendMessage("OnLoading", "Loading news");
            Wait(1.5f);   // held 1 s, then fading for 1 s
            Assert.True(OnScreen("News") && OnScreen("Loading news"));
            // After 2.1 s both the hold and the fade have passed.
            Wait(0.6f);
            Assert.False(OnScreen("News") || OnScreen("Loading news"));

            Hold("mouse 0", 0.2f);
            // A 0.2 s burst leaves between 28 and 31 bullets.
            Assert.InRange(p.GetBulletsLeft(), 28, 31);
            Assert.True(OnScreen(Ticks(p.GetBulletsLeft())));
            Assert.Empty(Items("hud_hit_confirm"));
            Input.MoveMouse(-120, 0); Wait(1);   // onto the target beside the path
            Hold("mouse 0", 0.1f);
            Assert.Single(Items("hud_hit_confirm"));
            Input.MoveMouse(120, 0); Wait(1);
            // 40 pain leaves 60 of 100 health, and 60 % of the 160-pixel bar is 96.
            p.SendMessage("TakePain", 40f);
            Host.Step();
            Assert.Equal(96f, Items("hud_health_bar").Last().Rect.Value.width, 3);   // 60 of 100

            Hold("w", 2);
            // The last numeric label is the distance to the current waypoint; 2 s of walking
            // leaves 9 to 12.
            string first = GUI.Screen.Where(i => i.Kind == "label" && float.TryParse(i.Text, out _)).Select(i => i.Text).Last();
            Assert.InRange(float.Parse(first), 9f, 12f);
            p.transform.position = new Vector3(0, p.transform.position.y, 14);
            Hold("w", 1.5f);
            Assert.Equal(new[] { "Waypoint z30" }, WaypointManager.instance.waypoints.Select(w => w.name));   // the first one is reached, the next shows

            p.transform.position = new Vector3(0, 1, 42);
            // The loading notice appears while the corridor streams in.
            RunUntil(() => OnScreen("Loading..."), 1, "the loading notice as the next level streams in");
            RunUntil(() => GameObject.Find("Level Corridor") && GameObject.Find("Level Hub").transform.Find("Exit Door").GetComponent<Door>().IsOpen, 4, "the way on");
            p.transform.position = new Vector3(0, 1, 55);   // the corridor's entry closes behind
            Wait(0.5f);
            p.transform.position = new Vector3(0, 1, 60);
            RunUntil(() => GameObject.Find("Level Tutorial"), 6, "the level after the corridor");
            p.transform.position = new Vector3(0, 1, 79);
            // The level name must be fully opaque once its checkpoint is reached.
            RunUntil(() => Items(LevelManager.instance.GetCurrentPrettyName()).Any(i => i.Color.a > 0.99f), 1, "the level info at its checkpoint");
            // The whole run must log no errors.
            Assert.Empty(Host.Errors);
        }

        /// <summary>A player (no IMController) with a camera, the start's HUD and a WaypointManager.</summary>
        static HUDManager BuildHud(out Camera cam, params Vector3[] waypoints)
        {
            // Locals take the results because out parameters cannot be used inside a lambda.
            HUDManager hud = null; Camera c = null;
            Host.Build(() =>
            {
                WaypointManager wm = Play.Scenes.AddWaypointManager(new GameObject("Managers"));
                foreach (Vector3 p in waypoints) { Transform t = new GameObject("wp").transform; t.position = p; wm.waypoints.Add(t); }
                var player = new GameObject("Player") { tag = "Player" };
                var camObj = new GameObject("Main Camera") { tag = "MainCamera" };
                camObj.transform.parent = player.transform;
                c = camObj.AddComponent<Camera>();
                hud = Play.Scenes.Hud(player);
                hud.hudSettingsInfo.bActive = hud.hudLevelInfo.bActive = false; // they read the game's managers
            });
            cam = c;
            // One step lets the HUD draw once before the caller reads GUI.Screen.
            Host.Step();
            return hud;
        }

        [Fact]
        public void AmmoTicksFollowTheBulletsLeftAndBlinkInTheWarningColourFromTheWarningCount()
        {
            IMController p = Hub();
            HUDManager hud = p.GetComponent<HUDManager>();
            // Fire is held until the count drops to the target or 5 s pass.
            void FireDownTo(int left) { Input.SetKey("mouse 0", true); RunUntil(() => p.GetBulletsLeft() <= left, 5, left + " left"); Input.SetKey("mouse 0", false); }
            // Counts tick items over 60 frames; steady ticks are drawn twice a frame (with
            // reflection), so 120 means no blinking.
            int Shown(out Color c)
            {
                int frames = 0; c = Color.clear;
                for (int i = 0; i < 60; i++, Host.Step())
                    foreach (GUIItem t in Items(Ticks(p.GetBulletsLeft()))) { frames++; c = t.Color; }
                return frames;
            }
            FireDownTo(p.weaponMagazineWarningCount + 2);
            Assert.Equal(120, Shown(out Color c));
            Assert.Equal(hud.HUDColor, c);
            FireDownTo(p.weaponMagazineWarningCount + 1);
            // At the warning count the ticks blink, so about half the frames (40 to 80) show them,
            // in the warning colour.
            Assert.InRange(Shown(out c), 40, 80);
            Assert.Equal(new Color(1f, 0.3f, 0.2f, 1f), c);
        }

        [Fact]
        public void AlignedRectPlacesByPercentagesOfTheRegionAndMirrorsOnNegativeScale()
        {
            // Centre 0.5 of 800 × 600 is (400, 300); aligning the middle of a 100 × 50 box there
            // gives (350, 275).
            var a = new HUDManager.ControlAlignment { centerPct = new Vector2(0.5f, 0.5f), alignmentPct = new Vector2(0.5f, 0.5f), scalePct = new Vector2(1, 1) };
            Assert.Equal(new Rect(350, 275, 100, 50), a.AlignedRect(new Rect(0, 0, 800, 600), new Rect(0, 0, 100, 50)));
            // The region's and the content's positions do not change the result; only their sizes
            // count.
            Assert.Equal(new Rect(350, 275, 100, 50), a.AlignedRect(new Rect(40, 30, 800, 600), new Rect(7, 9, 100, 50)));
            var flipped = new HUDManager.ControlAlignment { centerPct = new Vector2(1, 0), scalePct = new Vector2(-1, 1) };
            // Negative scale mirrors: centred at (800, 0) with alignment 0 the width becomes −64.
            Assert.Equal(new Rect(800, 0, -64, 64), flipped.AlignedRect(new Rect(0, 0, 800, 600), new Rect(0, 0, 64, 64)));
            // Without a content rectangle the region itself is scaled: half of 800 × 600 is 400 ×
            // 300.
            Assert.Equal(new Rect(0, 0, 400, 300), new HUDManager.ControlAlignment { scalePct = new Vector2(0.5f, 0.5f) }.AlignedRect(new Rect(0, 0, 800, 600)));
        }

        [Fact]
        public void WaypointMarkersShowTheirDistanceFadeNearbyAndPinBehind()
        {
            BuildHud(out _, new Vector3(0, 0, 12.345f), new Vector3(0, 0, 3.5f), new Vector3(0, 0, 1.5f), new Vector3(5, 0, -20));
            // Four waypoints but three markers: the one 1.5 away is hidden.
            Assert.Equal(3, Items("hud_waypoint").Length);
            // Distances show one decimal, so 12.345 reads "12.3"; nearer markers fade, 0.8 at 12.3
            // and 0.4 at 3.5.
            Assert.Equal(0.8f, Items("12.3")[0].Color.a, 3);
            Assert.Equal(0.4f, Items("3.5")[0].Color.a, 3);
            Assert.Empty(Items("1.5"));
            Rect behind = Items("hud_waypoint")[2].Rect.Value;
            // The screen is 1024 wide, so xMax beyond 1000 means the right edge.
            Assert.True(behind.xMax > 1000 && behind.y < 20, "a marker behind on the right projects left, so it is pinned to the right edge");
        }

        [Fact]
        public void CompassStripScrollsOneWidthPerTurnOfTheCamerasYaw()
        {
            BuildHud(out Camera cam);
            // The first two strip items are skipped, and the positions are rounded to whole
            // pixels.
            float[] Strips() { return Items("hud_compass_strip").Skip(2).Select(i => Mathf.Round(i.Rect.Value.x)).ToArray(); }
            Assert.Equal(new[] { 384f, 640f }, Strips());
            cam.transform.rotation = Quaternion.Euler(0, 90, 0);
            Host.Step();
            // A 90° turn moves the strips 64 pixels left; a full turn is 256, the gap between the
            // two strips.
            Assert.Equal(new[] { 320f, 576f }, Strips());
        }

        [Fact]
        public void HitConfirmShowsForOneSecond()
        {
            HUDManager hud = BuildHud(out _);
            Assert.Empty(Items("hud_hit_confirm"));
            hud.SendMessage("OnHitConfirm");
            Wait(0.95f);
            // A 32-pixel icon centred on (512, 384) sits at (496, 368); it still shows at 0.95 s
            // and is gone after 1.05 s.
            Assert.Equal(new Rect(496, 368, 32, 32), Items("hud_hit_confirm").Single().Rect.Value);
            Wait(0.1f);
            Assert.Empty(Items("hud_hit_confirm"));
        }

        [Fact]
        public void LockedFocusFlashesTheWarningWithItsSoundAndPainFlashesTheHud()
        {
            HUDManager hud = BuildHud(out _);
            hud.SendMessage("LockedFocus");
            bool on = false, off = false;
            // Over 60 frames the warning has to appear in both its on and off images.
            for (int i = 0; i < 60; i++) { Host.Step(); on |= Items("hud_warning_on").Any(); off |= Items("hud_warning_off").Any(); }
            Assert.True(on && off);
            Assert.Contains(AudioSource.Log, l => l.StartsWith("audio: hud_warning_beep "));
            Wait(1.1f);
            Assert.Empty(Items("hud_warning_on").Concat(Items("hud_warning_off")));

            Color Corner() { return Items("hud_corner").Last().Color; }
            Assert.Equal(hud.HUDColor, Corner());
            // Pain flashes the corner in the secondary colour and plays static; after 1 s the
            // corner is back to HUDColor.
            hud.SendMessage("TakePain", 10f);
            Host.Step(); Host.Step();
            Assert.Contains(AudioSource.Log, l => l.StartsWith("audio: hud_static "));
            Assert.True(Corner().r > 0.95f && Corner().b < 0.3f, "the HUD flashes in the secondary colour");
            Wait(1f);
            Assert.Equal(hud.HUDColor, Corner());
        }
    }
}
