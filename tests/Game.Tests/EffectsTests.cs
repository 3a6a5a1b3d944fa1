/*
 * Checks the level effect scripts. Each test builds its pieces under a fresh Level root through
 * Build, steps or waits, then asserts on meshes, lights, transforms, materials or the sound log.
 * The first test instead loads the Hub. It checks that the same effects run there and that no
 * logged error names any of the listed effect scripts. s_Level keeps the latest root, so a later
 * Host.Build can add to the same level, as the laser test does.
 */
using System;
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EffectsTests : TestHost
    {
        /// <summary>
        /// Root of the level made by the most recent Build.
        /// </summary>
        static Transform s_Level;

        /// <summary>Builds the pieces as the Hub's effects hook does, under a level root at the origin.</summary>
        static T Build<T>(Func<Transform, T> piece)
        {
            // The builder runs inside Host.Build, and its result comes back through the captured
            // local.
            T made = default(T);
            Host.Build(() => { s_Level = Content.Obj("Level").transform; made = piece(s_Level); });
            return made;
        }

        /// <summary>
        /// Substring count of crate_fall entries in the sound log.
        /// </summary>
        static int CrateSounds() { return AudioSource.Log.Count(l => l.Contains("crate_fall")); }

        [Fact]
        public void HubEffectsActWhenTheHubIsLoaded()
        {
            StartGame();
            Application.LoadLevel("Hub");
            Host.Step();
            // After 5 s in the Hub: one crate sound, the stack merged to 24 vertices, no dust
            // clone, the far light off, and the beam's length within 1 to 15.91.
            Wait(5);
            Assert.Equal(1, CrateSounds());
            Assert.Equal(24, GameObject.Find("Crate Stack").GetComponent<MeshFilter>().sharedMesh.vertexCount);
            Assert.True(GameObject.Find("Alarm Glow"));
            Assert.False(GameObject.Find("Crate Dust(Clone)"));
            Assert.False(GameObject.Find("Far Light").light.enabled);
            Assert.InRange(GameObject.Find("Laser Beam").transform.localScale.z, 1f, 15.91f);
            // Fails if any logged error mentions one of these script names.
            Assert.DoesNotContain(Host.Errors, e => new[] { "CombineChildren", "MeshCombine", "LightCulling", "LightDistance", "Sinusodial", "UVPanner", "TimedActivation", "TimedDestruction", "IKChain", "LeftHandIK", "IK1Joint", "BoneDebug", "Laserbeam", "RigidBodyEffects", "Emitters" }.Any(e.Contains));
        }

        [Fact]
        public void CombineChildrenMergesPerMaterialInItsOwnSpace()
        {
            var (stack, rack) = Build(Scenes.CombinedProps);
            Host.Step();

            Mesh merged = stack.GetComponent<MeshFilter>().sharedMesh;
            // Three 8-vertex cubes merge into 24 vertices and 108 indices, 36 triangles in all.
            Assert.Equal(24, merged.vertexCount);
            Assert.Equal(36 * 3, merged.triangles.Length);
            Transform part = stack.transform.Find("Crate Stack Part 2");
            // Part 2's vertex 7, moved into the stack's local space, must sit at merged index 16 +
            // 7, since each earlier part adds 8 vertices.
            Near(stack.transform.InverseTransformPoint(part.TransformPoint(Scenes.FxCubeMesh().vertices[7])), merged.vertices[16 + 7], 1e-3f);
            // Part 2's indices start at 72 (36 per cube). Its 24th index, shifted by 16, reads 23.
            Assert.Equal(16 + 7, merged.triangles[36 * 2 + 23]);
            // The source parts stop rendering, and the combined renderer takes over with the crate
            // material.
            Assert.False(part.renderer.enabled);
            Assert.True(stack.renderer.enabled);
            Assert.Equal("crate", stack.renderer.sharedMaterial.name);

            var meshes = rack.GetComponentsInChildren<MeshFilter>().Where(f => f.name == "Combined mesh").ToArray();
            // The rack has one combined mesh per material, with 8 and 16 vertices. The rack object
            // itself has no MeshFilter.
            Assert.Equal(new[] { 8, 16 }, meshes.Select(f => f.sharedMesh.vertexCount).OrderBy(n => n));
            Assert.Null(rack.GetComponent<MeshFilter>());
        }

        [Fact]
        public void LightsSwitchByThePlayersDistanceAndQuality()
        {
            GameObject player = null;
            var (cull, toggle) = Build(level =>
            {
                player = Content.Obj("Player");
                player.tag = "Player";
                return Scenes.DistanceLights(level);
            });
            int mask = ~(1 << LayerMask.NameToLayer("PlayerMesh"));
            // Puts the player d units behind the light along -z, then steps once.
            void PlayerAt(Light l, float d) { player.transform.position = l.transform.position + Vector3.back * d; Host.Step(); }

            PlayerAt(cull.light, 8.1f);
            // A cullingMask of -1 covers every layer. Within 8 units the light drops the
            // PlayerMesh layer; Simple quality returns it to every layer.
            Assert.Equal(-1, cull.light.cullingMask);
            PlayerAt(cull.light, 7.9f);
            Assert.Equal(mask, cull.light.cullingMask);
            QualitySettings.currentLevel = QualityLevel.Simple;
            Host.Step();
            Assert.Equal(-1, cull.light.cullingMask);

            // The toggle light is off at 12.1 units and on at 11.9.
            PlayerAt(toggle.light, 12.1f);
            Assert.False(toggle.light.enabled);
            PlayerAt(toggle.light, 11.9f);
            Assert.True(toggle.light.enabled);
        }

        [Fact]
        public void MoversFollowTimeAndThePannerRestsBetweenRuns()
        {
            var (resize, rotation, panner) = Build(Scenes.Movers);
            Wait(0.8f);
            // Expected scale is 1.25 + 0.25·sin(2t): 1.5 at a peak, 1.0 at a trough.
            float s = 1 + 0.25f + 0.25f * Mathf.Sin(Time.time * 2);
            Near(Vector3.one * s, resize.transform.localScale, 1e-3f);
            // The rotation swings 15·sin(2t) degrees about z. DeltaAngle maps the euler angle to
            // within ±180 before comparing to 2 decimals.
            Assert.Equal(15 * Mathf.Sin(Time.time * 2), Mathf.DeltaAngle(0, rotation.transform.localEulerAngles.z), 2);

            Vector2 Offset() { return panner.renderer.material.GetTextureOffset("_MainTex"); }
            Wait(1.3f);
            float ran = Offset().y;
            // After the run, the offset's y is about 1 (one decimal). It is unchanged 0.8 s later
            // and grows by more than 0.4 in the second after that.
            Assert.Equal(1f, ran, 1);
            Wait(0.8f);
            Assert.Equal(ran, Offset().y);
            Wait(1f);
            Assert.True(Offset().y > ran + 0.4f);
            // Reading renderer.material gives an instance whose name has a suffix added, hence
            // StartsWith.
            Assert.StartsWith("conveyor", panner.renderer.material.name);
        }

        [Fact]
        public void TimedActivationWakesEveryDescendantAfterItsTime()
        {
            TimedActivation alarm = Build(Scenes.AlarmLights);
            Wait(1.95f);
            // Includes inactive objects so the count of 4 covers the hidden children. Only the
            // root is active at 1.95 s; all four are active 0.1 s later.
            Transform[] all = alarm.GetComponentsInChildren<Transform>(true);
            Assert.Equal(4, all.Length);
            Assert.DoesNotContain(all, t => t != alarm.transform && t.gameObject.active);
            Wait(0.1f);
            Assert.All(all, t => Assert.True(t.gameObject.active));
        }

        [Fact]
        public void IKArmsReachTheirMovingTargets()
        {
            var (chain, left) = Build(Scenes.IKArms);
            // Checked twice, 0.7 s apart. Each effector must match its moving target within 1e-3
            // in position and 0.1° in rotation, and the left arm's end stays 0.8 from its parent.
            for (int i = 0; i < 2; i++)
            {
                Wait(0.7f);
                Near(chain.target.position, chain.to.position, 1e-3f);
                Near(left.target.position, left.to.position, 1e-3f);
                Assert.True(Quaternion.Angle(chain.target.rotation, chain.to.rotation) < 0.1f);
                Assert.True(Quaternion.Angle(left.target.rotation, left.to.rotation) < 0.1f);
                Assert.Equal(0.8f, Vector3.Distance(left.to.position, left.to.parent.position), 3);
            }
        }

        [Fact]
        public void FirstCollisionPlaysItsSoundAndDustOnceAndTheDustDestroysItself()
        {
            RigidBodyEffectsEvent crate = Build(level =>
            {
                Content.Box("Floor", level, new Vector3(0, -0.5f, 24), new Vector3(16, 1, 52));
                Content.Box("Wall Left", level, new Vector3(-8.5f, 2, 24), new Vector3(1, 4, 52));
                return Scenes.FallingCrate(level);
            });
            // Waits for the landing dust and keeps its time, so the dust's lifetime can be
            // measured.
            RunUntil(() => GameObject.Find("Crate Dust(Clone)"), 2, "the dust");
            float landed = Time.time;
            GameObject dust = GameObject.Find("Crate Dust(Clone)");
            Host.Step();
            Assert.Equal(1, CrateSounds());
            Assert.Equal(12, dust.GetComponentInChildren<ParticleEmitter>().emitted);
            // The dust spawns at the crate's x, at floor height, within 0.6 of z 19.
            Near(new Vector3(crate.transform.position.x, 0, 19), dust.transform.position, 0.6f);

            RunUntil(() => !dust, 3, "the dust to go");
            // The dust removes itself 2 to 2.05 s after it appeared.
            Assert.InRange(Time.time - landed, 2f, 2.05f);
            // The crate later hits the left wall, yet the sound count stays at one and no emitter
            // is left behind.
            RunUntil(() => crate.transform.position.x < -7.49f, 6, "the crate to reach the wall");
            Wait(0.5f);
            Assert.Equal(1, CrateSounds());
            Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(CombinedParticleEmitters)));
        }

        [Fact]
        public void LaserBeamStretchesToWhatItsRayHits()
        {
            DummyLaserbeam beam = Build(Scenes.LaserBeam);
            GameObject post = null;
            Host.Build(() => post = Content.Box("Post", s_Level, new Vector3(0, 1, 30), Vector3.one));
            Host.Step();
            // With the post at z 30, the beam's z scale is 7.4.
            Assert.Equal(7.4f, beam.transform.localScale.z, 3);
            UnityEngine.Object.Destroy(post);
            // Unity defers Destroy to the end of the frame, so the post still exists during the
            // first step. The open beam's length is 20.
            Host.Step(); Host.Step();
            Assert.Equal(20f, beam.transform.localScale.z);
        }
    }
}
