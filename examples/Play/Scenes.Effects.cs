// The start's effects part: the small behaviours placed in the Hub beside the player's path (x = 0).
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        static partial void HubEffects(Transform level)
        {
            CombinedProps(level);
            DistanceLights(level);
            Movers(level);
            AlarmLights(level);
            IKArms(level);
            FallingCrate(level);
            LaserBeam(level);
        }

        /// <summary>A crate stack (one material: merged into the stack's own mesh) and a pipe rack (two: a merged mesh each).</summary>
        public static (CombineChildren, CombineChildren) CombinedProps(Transform level)
        {
            Material crate = FxMaterial("crate"), metal = FxMaterial("metal");
            return (CombineGroup("Crate Stack", level, new Vector3(-6, 0, 5), (new Vector3(-0.6f, 0.5f, 0), crate), (new Vector3(0.6f, 0.5f, 0), crate), (new Vector3(0, 1.5f, 0), crate)),
                CombineGroup("Pipe Rack", level, new Vector3(6, 0, 6), (new Vector3(0, 0.5f, -0.6f), metal), (new Vector3(0, 0.5f, 0.6f), metal), (new Vector3(0, 1.5f, 0), crate)));
        }

        /// <summary>A robot arm (IKChain) and a mannequin's arm (LeftHandIK) reaching for their swinging targets.</summary>
        public static (IKChain, LeftHandIK) IKArms(Transform level)
        {
            IKChain chain = Add<IKChain>(IKArm("Robot Arm", level, new Vector3(6, 0, 38), out Transform shoulder, out Transform hand, out Transform target), ik => { ik.from = shoulder; ik.to = hand; ik.target = target; });
            return (chain, Add<LeftHandIK>(IKArm("Mannequin Arm", level, new Vector3(-6, 0, 30), out shoulder, out hand, out target), ik => { ik.from = shoulder; ik.to = hand; ik.target = target; }));
        }

        public static Material FxMaterial(string name) { return new Material(Shader.Find("Diffuse")) { name = name }; }

        static Mesh s_FxCube;
        /// <summary>A unit cube mesh (8 corners, 12 triangles), shared as a mesh asset is.</summary>
        public static Mesh FxCubeMesh()
        {
            if (s_FxCube != null) return s_FxCube;
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            s_FxCube = new Mesh { name = "cube", vertices = v };
            s_FxCube.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return s_FxCube;
        }

        /// <summary>A cube that renders with the material (a mesh filter and a renderer, no collider).</summary>
        public static GameObject FxCube(string name, Transform parent, Vector3 position, Material material)
        {
            GameObject go = Obj(name, parent, position);
            Add<MeshFilter>(go, f => f.sharedMesh = FxCubeMesh());
            Add<MeshRenderer>(go, r => r.sharedMaterial = material);
            return go;
        }

        /// <summary>A light that changes its culling mask within 8 of the player, one that is on only within 12.</summary>
        public static (SetLightCullingMask, ToggleLightDistance) DistanceLights(Transform level)
        {
            SetLightCullingMask cull = Add<SetLightCullingMask>(FxLight("Culling Light", level, new Vector3(-6, 3, 18)), l =>
            {
                l.distance = 8f; l.qualityLevel = QualityLevel.Good; l.cullingMask = ~(1 << LayerMask.NameToLayer("PlayerMesh"));
            });
            return (cull, Add<ToggleLightDistance>(FxLight("Far Light", level, new Vector3(6, 3, 30)), t => t.distance = 12f));
        }

        /// <summary>A beacon that pulses, a sign that swings, a conveyor that pans 2 s and rests 1 s.</summary>
        public static (SinusodialResize, SinusodialRotation, UVPanner) Movers(Transform level)
        {
            Material crate = FxMaterial("crate"), metal = FxMaterial("metal");
            return (Add<SinusodialResize>(FxCube("Pulsing Beacon", level, new Vector3(-6, 2, 21), crate), r => { r.amplitude = 0.25f; r.offset = 0.25f; r.timeScale = 2f; }),
                Add<SinusodialRotation>(FxCube("Swinging Sign", level, new Vector3(-7, 3, 10), metal), r => { r.amplitude = new Vector3(0, 0, 15); r.timeScale = new Vector3(0, 0, 2); }),
                Add<UVPanner>(FxCube("Conveyor", level, new Vector3(-6, 0.01f, 40), FxMaterial("conveyor")), p => { p.speed = new Vector2(0, 0.5f); p.timeUntilDelay = 2f; p.timeDelay = 1f; }));
        }

        /// <summary>Lamps (one with a glow under it) that switch on 2 s after the level starts.</summary>
        public static TimedActivation AlarmLights(Transform level)
        {
            GameObject alarm = Obj("Alarm Lights", level, new Vector3(6, 3, 3));
            FxLight("Alarm Lamp A", alarm.transform, new Vector3(0, 0, -1)).active = false;
            GameObject lampB = FxLight("Alarm Lamp B", alarm.transform, new Vector3(0, 0, 1));
            lampB.active = false;
            FxLight("Alarm Glow", lampB.transform, Vector3.zero).active = false;
            return Add<TimedActivation>(alarm, a => a.time = 2f);
        }

        static GameObject FxLight(string name, Transform parent, Vector3 position)
        {
            GameObject go = Obj(name, parent, position);
            Add<Light>(go);
            return go;
        }

        /// <summary>A group whose cubes CombineChildren merges, one mesh per material.</summary>
        static CombineChildren CombineGroup(string name, Transform parent, Vector3 position, params (Vector3 at, Material material)[] parts)
        {
            GameObject go = Obj(name, parent, position);
            go.transform.localRotation = Quaternion.Euler(0, 30, 0);
            for (int i = 0; i < parts.Length; i++)
                FxCube(name + " Part " + i, go.transform, parts[i].at, parts[i].material).transform.localRotation = Quaternion.Euler(0, 15 * i, 0);
            return Add<CombineChildren>(go);
        }

        /// <summary>An arm (base, shoulder, elbow, hand; bones 0.8 long) whose target swings about the shoulder's height.</summary>
        static GameObject IKArm(string name, Transform parent, Vector3 position, out Transform shoulder, out Transform hand, out Transform target)
        {
            GameObject arm = Obj(name, parent, position);
            Add<BoneDebug>(arm);
            shoulder = Obj("Shoulder", arm.transform, new Vector3(0, 1, 0)).transform;
            Transform elbow = Obj("Elbow", shoulder, new Vector3(0, 0.8f, 0)).transform;
            hand = Obj("Hand", elbow, new Vector3(0, 0.8f, 0)).transform;
            Add<CoordSys>(hand.gameObject);
            GameObject pivot = Obj("Target Pivot", arm.transform, new Vector3(0, 1.5f, 0));
            Add<SinusodialRotation>(pivot, r => { r.amplitude = new Vector3(0, 60, 0); r.timeScale = new Vector3(0, 1, 0); });
            target = Obj("Target", pivot.transform, new Vector3(0.9f, 0, 0.4f)).transform;
            return arm;
        }

        /// <summary>A crate pushed off in the air: its first collision plays a sound and a dust puff that destroys itself.</summary>
        public static RigidBodyEffectsEvent FallingCrate(Transform level)
        {
            GameObject dust = Obj("Crate Dust");
            Add<ParticleEmitter>(Obj("Dust Emitter", dust.transform), e => { e.minEmission = e.maxEmission = 12f; e.emit = false; });
            Add<CombinedParticleEmitters>(dust);
            Add<TimedDestruction>(dust, t => t.timeToDestroy = 2f);
            Prefab(dust);

            GameObject go = FxCube("Falling Crate", level, new Vector3(-5, 4, 19), FxMaterial("crate"));
            Add<BoxCollider>(go);
            Add<Rigidbody>(go, rb => { rb.velocity = new Vector3(-1.5f, 0, 0); rb.drag = 0.5f; });
            return Add<RigidBodyEffectsEvent>(go, e =>
            {
                e.collisionLayer = 1 << LayerMask.NameToLayer("Default");
                e.fallEventSoundPrefab = OneShot("crate_fall");
                e.particlePrefab = dust;
            });
        }

        /// <summary>A beam (no collider) across the hall from the right wall, 20 long at most.</summary>
        public static DummyLaserbeam LaserBeam(Transform level)
        {
            GameObject go = FxCube("Laser Beam", level, new Vector3(7.9f, 1, 30), FxMaterial("laser"));
            go.transform.localRotation = Quaternion.Euler(0, -90, 0);
            return Add<DummyLaserbeam>(go, l => l.distance = 20f);
        }
    }
}
