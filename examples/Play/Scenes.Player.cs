// The player's part of the start: the player prefab GameManager spawns (IMController with its motor,
// animation clips, bones, camera chain and weapon), a target in the Hub, the older player path in its
// own scene "OldSchool" (with an older GunBot) and the small test controller IMC in "IMCTest".
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        /// <summary>
        /// Spells the same bone names BuildPlayer creates with Chain (root_dummy/hip_bone, then
        /// spine01 to spine03), so ArmPath ends at the spine03 transform.
        /// </summary>
        public const string ArmPath = "root_dummy/hip_bone/spine01/spine02/spine03";
        /// <summary>
        /// Continues ArmPath down the right arm to smg_root, the transform Chain returns as gun in
        /// BuildPlayer.
        /// </summary>
        public const string GunPath = ArmPath + "/right_shoulder/right_upper_arm/right_lower_arm/right_hand/right_hand_attach/wp_smg_rig/smg_root";
        /// <summary>
        /// Matches the camera_attach, CameraFix, CameraFix2 and Main Camera objects BuildPlayer
        /// makes.
        /// </summary>
        public const string CameraPath = "camera_attach/CameraFix/CameraFix2/Main Camera";

        /// <summary>The surface of the shooting targets, with its own impact effect.</summary>
        public static PhysicMaterial TargetMaterial;
        /// <summary>
        /// Set by the build step that RegisterPlayerScenes registers, and instantiated by the
        /// OldSchool scene.
        /// </summary>
        public static GameObject OldSchoolPlayerPrefab;

        /// <summary>An AudioEvent prefab that plays its clip when told to.</summary>
        static AudioEvent Snd(string name, float length = 0.3f)
        {
            AudioEvent e = Sound(name, null, Clip(name, length));
            // Unlike HudSound in the HUD part, this leaves the one-shot flag as it is.
            Host.MakePrefab(e.gameObject);
            return e;
        }

        static void Clips(Animation a, float length, params string[] names)
        {
            // Each name gets its own empty clip of the shared length, stored under that same name.
            foreach (string n in names) a.AddClip(new AnimationClip { name = n, length = length }, n);
        }

        /// <summary>A clip calling the function (MagToSMG, equipCB) at the given time, as the clip's animation event.</summary>
        static void EventClip(Animation a, string name, float length, string function, float at)
        {
            var clip = new AnimationClip { name = name, length = length };
            // For example, upright_hip_reload_full_copy is 2.6 long and calls MagToSMG at 1.8.
            clip.AddEvent(new AnimationEvent { functionName = function, time = at });
            a.AddClip(clip, name);
        }

        /// <summary>A chain of children along the slash path; returns the last.</summary>
        static Transform Chain(Transform root, string path, Vector3 step = default(Vector3))
        {
            Transform t = root;
            // Reuses any child that already exists and creates only the missing ones, each passed
            // step. So Chain(spine, "right_shoulder", ...) followed by a longer path through
            // right_shoulder keeps the shoulder's first offset and gives step only to the new arm,
            // forearm and hand.
            foreach (string n in path.Split('/'))
                t = t.Find(n) ?? Obj(n, t, step).transform;
            return t;
        }

        static GameObject RagdollPart(Transform t, Vector3 size)
        {
            // PlayerMesh is the layer that IMWeapon's mask leaves out, so the weapon's raycasts
            // skip these colliders.
            t.gameObject.layer = LayerMask.NameToLayer("PlayerMesh");
            Add<BoxCollider>(t.gameObject, b => b.size = size);
            // The body is kinematic and has no gravity, so physics does not move the part while it
            // stays in this state.
            Add<Rigidbody>(t.gameObject, r => { r.isKinematic = true; r.useGravity = false; });
            return t.gameObject;
        }

        /// <summary>The impact effects by surface: the targets' own, concrete otherwise.</summary>
        static void ImpactEffects(Transform parent)
        {
            ImpactEffectManager.ImpactEffect Effect(string name)
            {
                // Each effect is an object with CombinedParticleEmitters and a child
                // ParticleEmitter named with a sparks suffix. The returned container points at the
                // prefab's component and pairs it with a 0.4 sound of the same name.
                GameObject fx = Obj(name);
                Add<CombinedParticleEmitters>(fx);
                Add<ParticleEmitter>(Obj(name + " sparks", fx.transform));
                return new ImpactEffectManager.ImpactEffect { combinedParticleEmittersPrefab = Prefab(fx).GetComponent<CombinedParticleEmitters>(), audioEventPrefab = Snd(name, 0.4f) };
            }
            // The material is created on first use and then kept, so every ImpactEffects call and
            // every ShootingTarget share one material. ShootingTarget does not create it, so it
            // depends on an ImpactEffects call having run first.
            if (TargetMaterial == null) TargetMaterial = new PhysicMaterial("Target");
            Add<ImpactEffectManager>(Obj("Impact Effects", parent), m =>
            {
                // Only the targets' material has its own effect; any other surface gets
                // impact_concrete.
                m.impactEffects = new[] { new ImpactEffectManager.ImpactEffectContainer { physicMaterial = TargetMaterial, impactEffect = Effect("impact_target") } };
                m.defaultImpactEffect = Effect("impact_concrete");
            });
        }

        /// <summary>
        /// Scenes.cs calls this with ref PlayerPrefab. BuildPrefabs then reads the IMController's
        /// casingPrefab and the ImpactEffectManager from the result, so both must be set here.
        /// </summary>
        static partial void BuildPlayer(ref GameObject player)
        {
            player = Prefab(Obj("Player"));
            player.tag = "Player";
            player.layer = LayerMask.NameToLayer("Player");
            Transform root = player.transform;
            // With centre 0.98 and height 1.8, the capsule spans 0.08 to 1.88 above the player's
            // origin, with radius 0.4.
            Add<CharacterController>(player, c => { c.center = new Vector3(0, 0.98f, 0); c.height = 1.8f; c.radius = 0.4f; });

            // bones: the ragdoll parts, the arms and the gun with its attachments
            Transform hip = Chain(root, "root_dummy/hip_bone", new Vector3(0, 0.5f, 0));
            RagdollPart(hip, new Vector3(0.35f, 0.3f, 0.25f));
            Transform spine = Chain(hip, "spine01/spine02/spine03", new Vector3(0, 0.2f, 0));
            RagdollPart(spine, new Vector3(0.4f, 0.3f, 0.25f));
            // The head is kept for IMController's RagHead below.
            GameObject head = RagdollPart(Chain(spine, "neck/head", new Vector3(0, 0.12f, 0)), new Vector3(0.22f, 0.25f, 0.25f));
            // The shoulders are made first with their sideways offsets of 0.2 and -0.2; the arm
            // chains below find them and add only the links after them.
            Chain(spine, "right_shoulder", new Vector3(0.2f, 0, 0));
            Chain(spine, "left_shoulder", new Vector3(-0.2f, 0, 0));
            Transform rightHand = Chain(spine, "right_shoulder/right_upper_arm/right_lower_arm/right_hand", new Vector3(0, -0.1f, 0.25f));
            Chain(spine, "left_shoulder/left_upper_arm/left_lower_arm/left_hand", new Vector3(0, -0.1f, 0.25f));
            // No step is given, so every link down to smg_root, and each attachment chain below,
            // gets the default zero vector.
            Transform gun = Chain(rightHand, "right_hand_attach/wp_smg_rig/smg_root");
            foreach (string part in new[]
            {
                "smg_silencer_attach/wp_silencer_rig/silencer_bone", "smg_buttstuck_attach/wp_buttstuck_rig/buttstuck_bone",
                "smg_ironsiteback_attach/wp_ironsiteback_rig/ironsiteback_bone", "smg_ironsitefront_attach/wp_ironsitefront_rig/ironsitefront_bone",
                "smg_reddot_attach/wp_reddotscope_rig/reddot_bone", "smg_effectiverange_attach/wp_effectiverange_rig/effectiverange_bone",
                "smg_casings_attach/casingsExaust/casingsExaust",
            })
                Chain(gun, part);
            Obj("smg_lefthand_attach", gun, new Vector3(-0.15f, 0, -0.1f));
            Transform flashlights = Chain(gun, "smg_flashlight");
            foreach (string n in new[] { "Flashlight", "Flashlight_Ambience" })
            {
                GameObject light = Obj(n, flashlights);
                Add<Light>(light);
                light.active = false;
            }

            // the camera chain: the shaking cameras, the weapon camera for clipping and the fade
            Transform cameraAttach = Obj("camera_attach", root, new Vector3(0, 1.65f, 0.1f)).transform;
            Transform cameraFix2 = Chain(cameraAttach, "CameraFix/CameraFix2");
            // Shake is split over two levels: EMPCameraShake sits on CameraFix2 and CameraShake on
            // the Main Camera under it.
            Add<EMPCameraShake>(cameraFix2.gameObject);
            GameObject cam = Obj("Main Camera", cameraFix2);
            cam.tag = "MainCamera";
            Add<Camera>(cam);
            Add<AudioListener>(cam);
            Add<CameraShake>(cam);
            Add<PostEffectFade>(cam, f => f.FadeShader = Shader.Find("Hidden/Fade"));
            GameObject weaponCam = Obj("Weapon Camera", cam.transform);
            Add<Camera>(weaponCam);
            Add<CopyMainCamera>(weaponCam);
            // HandleClipping gets a mask of only the Default layer bit, plus the main camera it
            // works with.
            Add<HandleClipping>(weaponCam, h => { h.mask = 1 << LayerMask.NameToLayer("Default"); h.mainCam = cam.camera; });
            GameObject minimap = Obj("Minimap Camera", root, new Vector3(0, 30, 0));
            // The minimap camera starts 30 above the root, pitched 90 degrees to look straight
            // down, and FollowTransform tracks cameraAttach with x and z set.
            minimap.transform.localRotation = Quaternion.Euler(90, 0, 0);
            Add<Camera>(minimap);
            Add<FollowTransform>(minimap, f => { f.follow = cameraAttach; f.x = true; f.z = true; });

            GameObject casing = Prefab(Obj("Casing"));
            // The casing is on the Ignore Raycast layer, so raycasts using the default layers pass
            // through spent casings.
            casing.layer = LayerMask.NameToLayer("Ignore Raycast");
            Add<BoxCollider>(casing, b => b.size = new Vector3(0.01f, 0.01f, 0.03f));
            Add<Rigidbody>(casing);
            // Each spawned casing has a TimedDestruction with timeToDestroy 3; BuildPrefabs also
            // lists this prefab for PreCacheManager.
            Add<TimedDestruction>(casing, t => t.timeToDestroy = 3);

            Add<IMController>(player, c =>
            {
                c.casingPrefab = casing;
                c.casingDir = new Vector3(1.5f, 1f, 0);
                c.casingRand = 0.3f;
                c.CameraAttach = cameraAttach.gameObject;
                // CameraFix is found by name, so this must come after Chain created it under
                // cameraAttach above.
                c.CameraFix = cameraAttach.Find("CameraFix").gameObject;
                c.RagHead = head;
                // Both hand fixes hang from cameraAttach: the hip one at (0.15, -0.3, 0.35) and
                // the aim one at (0, -0.15, 0.3).
                c.HandFix_hip = Obj("HandFix_hip", cameraAttach, new Vector3(0.15f, -0.3f, 0.35f)).transform;
                c.HandFix_aim = Obj("HandFix_aim", cameraAttach, new Vector3(0, -0.15f, 0.3f)).transform;
            });
            Add<CharacterMotor>(player);
            Add<LegAnimator>(player);
            Animation anim = Add<Animation>(player, a => a.playAutomatically = false);
            // Five stances by two directions give ten look clips, such as upright_hip_look_up.
            foreach (string stance in new[] { "upright_hip", "upright_aim", "crouched_hip", "crouched_aim", "upright_sprint" })
                Clips(anim, 1f, stance + "_look_up", stance + "_look_down");
            Clips(anim, 1f, "upright_hip", "upright_aim", "crouched_hip", "crouched_aim", "sprint",
                "sway_up", "sway_down", "sway_left", "sway_right", "shoulder_left", "shoulder_right");
            Clips(anim, 0.8f, "upright_hip_jump");
            Clips(anim, 0.5f, "upright_hip_to_aim");
            Clips(anim, 0.2f, "upright_hip_fire");
            // The reload and equip clip lengths match the sounds IMWeapon gets below: full 2.6,
            // reuse 2.2, empty 2.8 and equip 1.
            EventClip(anim, "upright_hip_reload_full_copy", 2.6f, "MagToSMG", 1.8f);
            EventClip(anim, "upright_hip_reload_reuse_copy", 2.2f, "MagToSMG", 1.5f);
            EventClip(anim, "upright_hip_reload_empty_copy", 2.8f, "MagToSMG", 2f);
            EventClip(anim, "upright_hip_reload_empty_in_zoom_copy", 2.8f, "MagToSMG", 2f);
            EventClip(anim, "upright_hip_equip_copy", 1f, "equipCB", 0.5f);
            EventClip(anim, "upright_hip_flashlight_copy", 0.6f, "equipCB", 0.3f);

            Add<IMWeapon>(player, w =>
            {
                // Starts from the default raycast layers and clears the PlayerMesh bit, so shots
                // ignore the ragdoll parts on the player's own body.
                w.mask = Physics.DefaultRaycastLayers & ~(1 << LayerMask.NameToLayer("PlayerMesh"));
                w.fireSoundPrefab = Snd("smg_fire", 0.2f);
                w.fireSilencerSoundPrefab = Snd("smg_fire_silenced", 0.2f);
                w.fireDrySoundPrefab = Snd("smg_fire_dry", 0.1f);
                w.magazineWarningSoundPrefab = Snd("smg_magazine_warning");
                w.reloadEmptySoundPrefab = Snd("smg_reload_empty", 2.8f);
                w.reloadFullSoundPrefab = Snd("smg_reload_full", 2.6f);
                w.reloadReuseSoundPrefab = Snd("smg_reload_reuse", 2.2f);
                w.equipSoundPrefab = Snd("smg_equip", 1f);
                w.flashlightSoundPrefab = Snd("flashlight_switch", 0.2f);
                w.aimSoundPrefab = Snd("foley_goto_aim");
                w.hipSoundPrefab = Snd("foley_goto_hip");
                w.painSoundPrefab = Snd("player_pain", 0.5f);
                w.fallSoundPrefab = Snd("player_fall", 1f);
                w.bulletWhizSoundPrefab = Snd("bullet_whiz", 0.4f);
            });
            // The effects object is made a child of the root, where BuildPrefabs finds it with
            // GetComponentInChildren.
            ImpactEffects(root);

            AddPlayerAudio(player);
            // The audio and HUD hooks come last; AddHud is filled by Hud in the HUD part.
            AddHud(player);
        }

        /// <summary>A target beside the path, by the checkpoint: a shot there reaches TakeHitInfo and the hit is confirmed on the HUD.</summary>
        static GameObject ShootingTarget(Transform level, Vector3 position)
        {
            GameObject target = Box("Shooting Target", level, position, new Vector3(1.2f, 1.2f, 0.2f));
            // The Enemy layer stays in IMWeapon's mask, and the material is the one ImpactEffects
            // maps to impact_target.
            target.layer = LayerMask.NameToLayer("Enemy");
            target.collider.sharedMaterial = TargetMaterial;
            return target;
        }

        static partial void HubPlayerProps(Transform level)
        {
            // Places one target at x -4, 1.6 up and z 10.
            ShootingTarget(level, new Vector3(-4, 1.6f, 10));
        }

        static partial void RegisterPlayerScenes()
        {
            // The old player is built once in a build step and kept as a prefab; the OldSchool
            // scene only instantiates it.
            Host.Build(() => OldSchoolPlayerPrefab = Prefab(OldSchoolPlayer()));
            Host.RegisterScene("OldSchool", OldSchool);
            Host.RegisterScene("IMCTest", ImcTest);
        }

        /// <summary>
        /// The older player path: FPSWalkerEnhanced with Puppet, MouseLook and SMG. Its transform is the
        /// centre of its controller (as FPSWalkerEnhanced's ground ray and GunBot_old's sight expect), 1 m
        /// above its feet; the eyes 1.7 m above them. The HUD takes the bots' LockedFocus.
        /// </summary>
        static GameObject OldSchoolPlayer()
        {
            GameObject player = Obj("Old School Player");
            player.tag = "Player";
            Add<CharacterController>(player);
            Animation anim = Add<Animation>(player, a => a.playAutomatically = false);
            Clips(anim, 1f, "upright_hip", "upright_aim", "crouch_hip", "crouch_aim", "ch_upright_hip_jump");
            foreach (string stance in new[] { "upright_hip", "upright_aim", "crouch_hip", "crouch_aim" })
                Clips(anim, 1f, "ch_" + stance + "_look_up", "ch_" + stance + "_look_down");
            Add<Puppet>(player);
            // Yaw comes from the body's MouseLook on MouseX, and pitch from the camera's MouseLook
            // on MouseY below.
            Add<MouseLook>(player, m => m.axes = MouseLook.RotationAxes.MouseX);
            // The camera sits 0.7 above the transform, which is 1 m above the feet, so the eyes
            // are at 1.7.
            GameObject cam = Obj("Main Camera", player.transform, new Vector3(0, 0.7f, 0));
            cam.tag = "MainCamera";
            Add<Camera>(cam);
            Add<AudioListener>(cam);
            Add<PostEffectFade>(cam, f => f.FadeShader = Shader.Find("Hidden/Fade"));
            Add<MouseLook>(cam, m => m.axes = MouseLook.RotationAxes.MouseY);
            Add<SMG>(Obj("SMG", cam.transform, new Vector3(0.2f, -0.2f, 0.4f)), s => s.sndPrefab = Snd("smg_fire_old", 0.2f));
            GameObject flashlight = Obj("Flashlight", cam.transform);
            Add<Light>(flashlight);
            Add<FPSWalkerEnhanced>(player, w =>
            {
                w.guiSkin = Skin("GameSkin");
                w.toggleFlashlight = flashlight;
                w.bodyElectroImpactPrefab = Snd("body_electro_impact", 0.5f);
                w.bulletWhizPrefab = Snd("bullet_whiz", 0.4f);
            });
            // TargetMaterial is reused if another ImpactEffects call already made it, so this
            // player's shots map targets the same way.
            ImpactEffects(player.transform);
            // Hud is called directly, since this path does not go through BuildPlayer's AddHud
            // hook.
            Hud(player);
            return player;
        }

        /// <summary>A range with the older player path, opened with "load OldSchool"; an older GunBot strafes on its right and fires at the player.</summary>
        static void OldSchool()
        {
            // Builds a segment 24 long; the checkpoint, the target at z 12 and the bot at x 5.5
            // turned -90 all hang from its root.
            Segment s = LevelSegment("OldSchool", 24f, false);
            // Needs OldSchoolPlayerPrefab from the build step, and instantiates a fresh copy each
            // time the scene is built.
            Object.Instantiate(OldSchoolPlayerPrefab);
            Add<EriksPlayerCheckpoint>(Obj("Erik's Checkpoint", s.root, new Vector3(0, 1, 3)));
            ShootingTarget(s.root, new Vector3(0, 1.7f, 12));
            PlaceBot(OldGunBotPrefab, s.root, new Vector3(5.5f, 0, 3), -90f);
        }

        /// <summary>IMC, the small test controller, on a floor: it walks with the arrow keys and 1 toggles its ragdoll.</summary>
        static void ImcTest()
        {
            Camera();
            // The floor box is 1 thick and centred at -0.5, so its top is at y 0 and the IMC
            // starts 0.1 above it.
            Box("Floor", null, new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
            GameObject imc = Obj("IMC", null, new Vector3(0, 0.1f, 0));
            imc.tag = "Player";
            Add<CharacterController>(imc, c => c.center = new Vector3(0, 1, 0));
            Add<Animation>(imc, a => a.playAutomatically = false);
            Add<LegAnimator>(imc);
            Add<CharacterMotor>(imc);
            // In this test rig, only the hip bone gets a ragdoll part.
            RagdollPart(Chain(imc.transform, "root_dummy/hip_bone", new Vector3(0, 0.9f, 0)), new Vector3(0.35f, 0.3f, 0.25f));
            Add<IMC>(imc);
        }
    }
}
