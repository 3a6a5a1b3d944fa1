/*
 * Exercises the player in the Hub and in older test scenes through simulated keys, mouse moves and
 * waits. The tests assert on position, stance, ammunition, field of view, health, cameras and the
 * events the player broadcasts. Hub starts the game, loads the Hub, waits until input is allowed
 * and attaches a Probe to the player. The Probe records broadcast events by name, so Fire can hold
 * the trigger until a given number of fire events has arrived. The last three tests load other
 * scenes and find their player by tag instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests : TestHost
    {
        /// <summary>Records the messages it receives.</summary>
        class Probe : MonoBehaviour
        {
            /// <summary>
            /// Events are kept in arrival order. Count matches names exactly, while the Fire helper
            /// matches by prefix.
            /// </summary>
            public readonly List<string> got = new List<string>();
            /// <summary>
            /// Holds the last HitInfo received, so a test can check who dealt the hit and which
            /// collider was struck.
            /// </summary>
            public HitInfo hit;
            public int Count(string m) { return got.Count(g => g == m); }
            void JumpBroadcastEvent() { got.Add("Jump"); }
            void LandBroadcastEvent() { got.Add("Land"); }
            void FireBroadcastEvent() { got.Add("Fire"); }
            void FireSilencerBroadcastEvent() { got.Add("FireSilencer"); }
            void FireDryBroadcastEvent() { got.Add("FireDry"); }
            void MagazineWarningBroadcastEvent() { got.Add("Warning"); }
            void OnHitConfirm() { got.Add("HitConfirm"); }
            void TakeHitInfo(HitInfo hi) { hit = hi; got.Add("TakeHitInfo"); }
        }

        /// <summary>
        /// One step runs after the key is released, so the release is processed before the caller
        /// asserts.
        /// </summary>
        static void Hold(string key, float seconds) { Input.SetKey(key, true); Wait(seconds); Input.SetKey(key, false); Host.Step(); }

        /// <summary>Opens the Hub as the start's `load` does and waits until the spawned player may act.</summary>
        static IMController Hub(out Probe probe)
        {
            StartGame();
            Host.LoadLevel("Hub");
            // GameManager.instance is tested first, so IsInputAllowed is not called before the
            // level has created the manager.
            RunUntil(() => GameManager.instance && GameManager.instance.IsInputAllowed(), 6, "the level to run");
            var p = (IMController)Object.FindObjectOfType(typeof(IMController));
            probe = p.gameObject.AddComponent<Probe>();
            return p;
        }

        /// <summary>Holds the trigger until the player has fired n more times (live or dry).</summary>
        static void Fire(Probe probe, int n)
        {
            // Prefix matching counts Fire, FireSilencer and FireDry alike, so a dry pull counts
            // toward n. The target is set relative to the events already recorded.
            int target = probe.got.Count(g => g.StartsWith("Fire")) + n;
            Input.SetKey("mouse 0", true);
            RunUntil(() => probe.got.Count(g => g.StartsWith("Fire")) >= target, 5, n + " shots");
            Input.SetKey("mouse 0", false); Host.Step();
        }

        static float Fov { get { return Camera.main.fov; } }

        [Fact]
        public void B1_WalksRunsLooksCrouchesUnderHeadRoomAndLands()
        {
            IMController p = Hub(out Probe probe);
            float z = p.transform.position.z;
            Hold("w", 1);
            Assert.InRange(p.transform.position.z - z, 2.2f, 2.5f);   // walk 2.37
            Input.Scroll(2); Host.Step();
            Assert.Equal(IMController.MovementMode.Running, p.currentMovementMode);
            z = p.transform.position.z;
            Hold("w", 1);
            Assert.InRange(p.transform.position.z - z, 4.4f, 4.8f);   // run 4.62
            Input.MoveMouse(40, 0); Host.Step();
            // 40 mouse units give 8 degrees of yaw, 0.2 per unit, which is the same rate the
            // smoothing test shows with 30 units and 6 degrees.
            Assert.Equal(8f, p.transform.eulerAngles.y, 2);
            Assert.True(p.animation["sway_left"].enabled || p.animation["sway_right"].enabled);   // the turn sways the arms
            Transform hand = p.transform.Find(Play.Scenes.ArmPath + "/left_shoulder/left_upper_arm/left_lower_arm/left_hand");
            Assert.True((hand.position - p.transform.Find(Play.Scenes.GunPath + "/smg_lefthand_attach").position).magnitude < 0.01f);   // IK onto the grip

            var cc = p.GetComponent<CharacterController>();
            Press("c");
            Assert.Equal(IMController.BodyStance.Crouched, p.currentBodyStance);
            Assert.Equal(1.2f, cc.height);
            // A 0.2-thick box centred 1.6 above the player has its underside at 1.5, below the
            // standing height of 1.8 and above the crouched 1.2. Standing is therefore held back
            // without a further key press until the box is destroyed.
            GameObject roof = Play.Content.Box("Roof", null, p.transform.position + new Vector3(0, 1.6f, 0), new Vector3(2, 0.2f, 2));
            Press("c");
            Wait(0.5f);
            Assert.Equal(IMController.BodyStance.Crouched, p.currentBodyStance);
            Object.Destroy(roof); Host.Step(); Host.Step();
            Assert.Equal(IMController.BodyStance.Upright, p.currentBodyStance);
            Assert.Equal(1.8f, cc.height);
            Assert.Empty(Host.Errors);

            probe.got.Clear();
            // Lifting the player one unit off the ground must record exactly a Jump and then a
            // Land, with nothing in between.
            p.transform.position += Vector3.up;
            Host.Step(); Host.Step();
            Assert.False(p.GetComponent<CharacterMotor>().grounded);
            RunUntil(() => probe.got.Contains("Land"), 2, "the landing");
            Assert.Equal(new[] { "Jump", "Land" }, probe.got);
        }

        [Fact]
        public void SprintTiresUntilExhaustedAndRestingBelowTheThresholdAllowsItAgain()
        {
            IMController p = Hub(out Probe probe);
            // The 300-long floor at x = 500 gives room to sprint for several seconds.
            Play.Content.Box("Long Floor", null, new Vector3(500, -0.5f, 100), new Vector3(10, 1, 300));
            p.transform.position = new Vector3(500, 0, 0);
            var cc = p.GetComponent<CharacterController>();
            Input.SetKey("w", true); Input.SetKey("left shift", true);
            Wait(1);
            Assert.True(cc.velocity.magnitude > 8f);
            Assert.False(p.Exhausted);
            RunUntil(() => p.Exhausted, 7, "exhaustion");
            // Stamina reads 100 when Exhausted turns on. After resting it must be below 70 when
            // Exhausted clears, and sprinting above 8 units a second must work again.
            Assert.Equal(100f, p.Stamina, 3);
            Wait(0.5f);
            Assert.True(cc.velocity.magnitude < 5f);   // back to running, no sprint while exhausted
            Input.SetKey("left shift", false); Input.SetKey("w", false);
            Wait(1.5f);
            Assert.True(p.Exhausted);
            RunUntil(() => !p.Exhausted, 2, "recovery");
            Assert.True(p.Stamina < 70f);
            Input.SetKey("w", true); Input.SetKey("left shift", true);
            Wait(1);
            Assert.True(cc.velocity.magnitude > 8f);
            Input.SetKey("w", false); Input.SetKey("left shift", false);
        }

        [Fact]
        public void MouseSmoothingSpreadsATurnOverTheSettingsFramesKeepingItsSize()
        {
            IMController p = Hub(out Probe probe);
            Input.MoveMouse(30, 0); Host.Step();
            // Without smoothing, a 30-unit move turns the full 6 degrees in one frame. With
            // MouseSmoothing 2, the next 30 units arrive as +2 and +2 in two frames and the last
            // +2 within two more, reaching 12 with the same total.
            Assert.Equal(6f, p.transform.eulerAngles.y, 2);
            UserManager.instance.MouseSmoothing = 2;
            Input.MoveMouse(30, 0); Host.Step();
            Assert.Equal(8f, p.transform.eulerAngles.y, 2);
            Host.Step();
            Assert.Equal(10f, p.transform.eulerAngles.y, 2);
            Host.Step(); Host.Step();
            Assert.Equal(12f, p.transform.eulerAngles.y, 2);
        }

        [Fact]
        public void MonitoredBoolTellsWhetherTheLastAssignmentChangedIt()
        {
            var b = new MonitoredBool(false);
            b.Value = false;
            Assert.False(b.Changed);
            b.Value = true;
            // Changed is true only when an assignment alters the value, and Changedtotrue only
            // when it goes from false to true.
            Assert.True(b.Changed && b.Changedtotrue);
            b.Value = true;
            Assert.False(b.Changed || b.Changedtotrue);
            b.Value = false;
            Assert.True(b.Changed);
            Assert.False(b.Changedtotrue);
        }

        [Fact]
        public void B2_AShotAtTheTargetReachesItAndIsConfirmedOnTheHud()
        {
            IMController p = Hub(out Probe probe);
            GameObject target = GameObject.Find("Shooting Target");
            Probe hits = target.AddComponent<Probe>();
            Fire(probe, 1);   // straight ahead: the closed intro room door
            // Hitting the door gives no HitConfirm, yet it still ejects one casing rigidbody and
            // plays the fire and concrete impact sounds.
            Assert.Equal(0, probe.Count("HitConfirm"));
            Assert.Equal(1, GameObject.FindObjectsOfType(typeof(Rigidbody)).Count(r => r.name == "Casing(Clone)"));
            Assert.Contains("audio: smg_fire on", Output.ToString());
            Assert.Contains("audio: impact_concrete on", Output.ToString());

            // At 0.2 degrees per unit, -120 units is a turn of 24 degrees.
            Input.MoveMouse(-120, 0); Host.Step();   // turn left onto the target beside the path
            Wait(1);
            Fire(probe, 2);
            // Both shots must reach the target with the player as damagedBy and the target's own
            // collider as the hit, and each must be confirmed back to the player.
            Assert.Equal(2, hits.Count("TakeHitInfo"));
            Assert.Equal(p.gameObject, hits.hit.damagedBy);
            Assert.Equal(target.collider, hits.hit.hit.collider);
            Assert.Equal(2, probe.Count("HitConfirm"));
            Assert.Contains("audio: impact_target on", Output.ToString());
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void FireRateMagazineChamberWarningDryFireAndTheReloadKind()
        {
            IMController p = Hub(out Probe probe);
            Assert.Equal(32, p.GetBulletsLeft());   // 31 in the magazine, one chambered
            float t = Time.time;
            Fire(probe, 10);
            // Ten shots span nine intervals, so they take at least 9 × weaponFireRate.
            Assert.True(Time.time - t >= 9 * p.weaponFireRate);
            Assert.Equal(22, p.GetBulletsLeft());
            Assert.True(p.CurrentAccuracy > p.weaponHipAccuracy.baseInaccuracy + 1);   // each shot spreads
            Wait(3);
            Assert.InRange(p.CurrentAccuracy, 0.09f, 0.2f);

            Press("r");   // 21 in the magazine: reuse
            Assert.True(p.reload_reuse.enabled && !p.reload_empty.enabled && !p.reload_full.enabled);
            Assert.True(p.IsReloading(false));
            Hold("mouse 0", 0.5f);   // no shot while reloading
            // Holding the trigger during the reload adds no Fire event, so the count stays at 10.
            Assert.Equal(10, probe.Count("Fire"));
            RunUntil(() => !p.IsReloading(false), 3, "the reload");
            Assert.Equal(33, p.GetBulletsLeft());   // a full magazine and the chambered round

            Fire(probe, 26);
            // 33 − 26 leaves 7 rounds, and the magazine warning must have fired exactly once on
            // the way down.
            Assert.Equal(1, probe.Count("Warning"));
            Assert.Equal(7, p.GetBulletsLeft());
            Press("r");   // 6 in the magazine: empty
            Assert.True(p.reload_empty.enabled);
            RunUntil(() => !p.IsReloading(false), 3, "the reload");
            Assert.Equal(33, p.GetBulletsLeft());

            Fire(probe, 34);
            // From 33 rounds, the 34 prefix-matched events are 33 live shots and one FireDry, so
            // the live Fire total is 10 + 26 + 33.
            Assert.Equal(33, probe.Count("Fire") - 10 - 26);
            Assert.Equal(1, probe.Count("FireDry"));
            Assert.Equal(0, p.GetBulletsLeft());
            Press("r");   // bolt forward after the dry fire: full
            Assert.True(p.reload_full.enabled);
            // During the full reload the count stays at 0 for 1.7 seconds and then becomes 32, one
            // fewer than after the other reloads.
            Wait(1.7f);
            Assert.Equal(0, p.GetBulletsLeft());
            RunUntil(() => p.GetBulletsLeft() > 0, 0.5f, "MagToSMG from the clip's event");
            Assert.Equal(32, p.GetBulletsLeft());
        }

        [Fact]
        public void AimFovFollowsTheScopeModeAndAttachmentsChangeOnTheEquipEvent()
        {
            IMController p = Hub(out Probe probe);
            Wait(1);
            // Hip FOV is 53 and plain aiming gives 41. With attachment 2, aiming gives 34; with 3,
            // it gives 27 and hides the red dot.
            Assert.Equal(53f, Fov, 2);
            Press("mouse 1");
            Wait(1);
            Assert.Equal(IMController.WeaponStance.Aim, p.currentWeaponStance);
            Assert.Equal(41f, Fov, 2);
            float yaw = p.transform.eulerAngles.y;
            Wait(1);
            Assert.NotEqual(yaw, p.transform.eulerAngles.y);   // the aim wobbles
            Press("mouse 1");
            Wait(1);
            Assert.Equal(53f, Fov, 2);

            Transform gun = p.transform.Find(Play.Scenes.GunPath);
            GameObject reddot = gun.Find("smg_reddot_attach/wp_reddotscope_rig/reddot_bone").gameObject;
            GameObject silencer = gun.Find("smg_silencer_attach/wp_silencer_rig/silencer_bone").gameObject;
            Press("2");
            Assert.True(p.IsEquipping());
            // The red dot is hidden at the key press itself and must appear later within the
            // equip, which must then end within another second.
            Assert.False(reddot.active);
            RunUntil(() => reddot.active, 1, "equipCB");
            RunUntil(() => !p.IsEquipping(), 1, "the equip clip");
            Press("mouse 1"); Wait(1);
            Assert.Equal(34f, Fov, 2);
            Press("mouse 1");
            Press("3");
            Wait(1.1f);
            Assert.False(reddot.active);
            Press("mouse 1"); Wait(1);
            Assert.Equal(27f, Fov, 2);
            Press("mouse 1");

            Press("1");
            RunUntil(() => silencer.active, 1, "the silencer");
            RunUntil(() => !p.IsEquipping(), 1, "the equip clip");
            Press("f");
            GameObject flashlight = gun.Find("smg_flashlight/Flashlight").gameObject;
            RunUntil(() => flashlight.active, 1, "the flashlight");
            Wait(0.5f);
            // With the silencer fitted, a shot is recorded as FireSilencer and plays the silenced
            // sound.
            Fire(probe, 1);
            Assert.Equal(1, probe.Count("FireSilencer"));
            Assert.Contains("audio: smg_fire_silenced on", Output.ToString());
            Assert.Contains("audio: flashlight_switch on", Output.ToString());
        }

        [Fact]
        public void B3_PainHurtsGodModeSparesRestRegeneratesAndDeathRagdollsAndEndsTheRun()
        {
            IMController p = Hub(out Probe probe);
            p.SendMessage("TakePain", 30f);
            // 30 pain takes health from 100 to 70. It must stay at 70 for 2.5 more seconds and
            // then read 73 to 76 after 1.5 more.
            Assert.Equal(70f, p.health);
            Host.Step();
            Assert.Contains("audio: player_pain on", Output.ToString());
            Wait(2.5f);
            Assert.Equal(70f, p.health);
            Wait(1.5f);
            Assert.InRange(p.health, 73f, 76f);

            // f9 then f11 turns GodMode on, and under it 1000 pain leaves the player alive. f11 is
            // pressed again before the kill cheat.
            Press("f9"); Press("f11");
            Assert.True(CheatManager.instance.GodMode);
            p.SendMessage("TakePain", 1000f);
            Assert.True(p.IsAlive);
            Press("f11");

            Press("f10");   // the kill cheat
            Assert.False(p.IsAlive);
            Assert.Equal(IMController.RagdollMode.Enabled, p.currentRagdollMode);
            Assert.Equal(GameManager.State.Died, GameManager.instance.CurrentState);
            Transform head = p.RagHead.transform;
            // On death the camera fix is parented to the ragdoll head, whose rigidbody is no
            // longer kinematic, while the main camera's fade runs.
            Assert.Equal(head, p.CameraFix.transform.parent);
            Assert.False(head.rigidbody.isKinematic);
            Assert.True(Camera.main.GetComponent<PostEffectFade>().Fading);
            float y = head.position.y;
            Wait(0.5f);
            Assert.True(head.position.y < y);   // the body falls
            Assert.Contains("audio: player_fall on", Output.ToString());
            // A destroyed Unity object compares as false, so the player turning false marks the
            // level's reload.
            RunUntil(() => !p, 3, "the level to reload");
        }

        [Fact]
        public void B5_CameraShakesCopyTheFovShowTheWeaponNearWallsAndTheMinimapFollows()
        {
            IMController p = Hub(out Probe probe);
            Transform cam = Camera.main.transform, fix2 = cam.parent;
            Fire(probe, 1);
            Host.Step();
            Assert.NotEqual(Vector3.zero, cam.localPosition);   // CameraShake kicks on the shot
            // Within 3 seconds the shot's kick must settle to under 0.01 from the rest position.
            Wait(3);
            Assert.True(cam.localPosition.magnitude < 0.01f);
            p.BroadcastMessage("EMPShake");
            Host.Step();
            // EMPShake must move or turn the camera's parent rather than the camera itself.
            Assert.True(fix2.localPosition.magnitude > 0.01f || Quaternion.Angle(fix2.localRotation, Quaternion.identity) > 0.1f);

            Camera weapon = cam.Find("Weapon Camera").camera;
            Press("mouse 1"); Wait(1);
            // While aiming, the weapon camera takes the main camera's FOV. It stays disabled until
            // a wall 0.55 ahead at head height turns it on within 0.2 seconds.
            Assert.Equal(Camera.main.fov, weapon.fov);
            Assert.False(weapon.enabled);
            Play.Content.Box("Wall", null, p.transform.position + new Vector3(0, 1.65f, 0.55f), new Vector3(2, 1, 0.2f));
            Wait(0.2f);
            Assert.True(weapon.enabled);

            Transform minimap = p.transform.Find("Minimap Camera"), attach = p.transform.Find("camera_attach");
            Assert.Equal(attach.position.z, minimap.position.z, 3);
            // The minimap camera sits at camera_attach's z and 30 units above the player.
            Assert.Equal(30f, minimap.position.y - p.transform.position.y, 3);
        }

        [Fact]
        public void B6_TheOlderPlayerPathShootsReloadsTiresAndDies()
        {
            StartGame();
            Host.LoadLevel("OldSchool");
            RunUntil(() => GameManager.instance && GameManager.instance.IsInputAllowed(), 6, "the range to run");
            GameObject player = GameObject.FindWithTag("Player");
            var walker = player.GetComponent<FPSWalkerEnhanced>();
            SMG smg = player.GetComponentInChildren<SMG>();
            Probe hits = GameObject.Find("Shooting Target").AddComponent<Probe>();
            Press("mouse 0");
            // One click fires one shot: the 40 rounds drop to 39 and the target receives one hit
            // from the player.
            Assert.Equal(39, smg.GetBulletsLeft());
            Assert.Equal(1, hits.Count("TakeHitInfo"));
            Assert.Equal(player, hits.hit.damagedBy);
            Assert.Contains("audio: impact_target on", Output.ToString());
            Press("r");
            Assert.True(smg.IsReloading());
            Wait(1.6f);
            Assert.Equal(40, smg.GetBulletsLeft());

            Hold("left shift", 2);
            Assert.InRange(walker.Stamina, 9f, 11f);
            player.SendMessage("TakePain", 150f);
            Host.Step();
            Assert.True(OnScreen("YUO R DEATH!1"));
            Assert.Equal(GameManager.State.Died, GameManager.instance.CurrentState);
            Vector3 at = player.transform.position;
            Hold("w", 0.5f);
            // After death, half a second of w must leave the player where it was.
            Near(at, player.transform.position);
        }

        [Fact]
        public void B6_TheOlderPlayerWalksAtItsSpeedAndJumps()
        {
            StartGame();
            Host.LoadLevel("OldSchool");
            Wait(0.5f);
            Transform player = GameObject.FindWithTag("Player").transform;
            Hold("w", 2);
            Near(new Vector3(0, 1, 8), player.position, 0.2f);   // walkSpeed 2.5 for 2 s

            Press("space");
            Wait(0.2f);
            // 0.2 seconds after the jump the player must be above 1.5, and a second later back at
            // (0, 1, 8).
            Assert.True(player.position.y > 1.5f, "jumped to " + player.position.y);
            Wait(1);
            Near(new Vector3(0, 1, 8), player.position, 0.2f);

            Press("c");
            Wait(0.5f);
            Press("c");   // standing up leaves the floor's overlap upwards
            Wait(0.5f);
            Near(new Vector3(0, 1, 8), player.position, 0.2f);
        }

        [Fact]
        public void B6_ImcWalksWithTheMotorAndTogglesItsRagdoll()
        {
            StartGame();
            Host.LoadLevel("IMCTest");
            Host.Step();
            GameObject imc = GameObject.FindWithTag("Player");
            Hold("w", 1);
            Assert.InRange(imc.transform.position.z, 2.7f, 3.3f);
            Rigidbody hip = imc.transform.Find("root_dummy/hip_bone").rigidbody;
            Assert.True(hip.isKinematic);
            // Key 1 toggles the ragdoll. On, the hip rigidbody is no longer kinematic and
            // animation stops. Off, the hip is kinematic without gravity or collisions, and
            // animation runs again.
            Press("1");
            Assert.False(hip.isKinematic);
            Assert.False(imc.animation.enabled);
            Press("1");
            Assert.True(hip.isKinematic && !hip.useGravity && !hip.detectCollisions);
            Assert.True(imc.animation.enabled);
        }
    }
}
