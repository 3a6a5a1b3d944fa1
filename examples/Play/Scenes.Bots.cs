// The bots' part of the start: the bot prefabs (SwarmBot and its EMP kind, GunBot with its shot effect,
// the older bots), the BotDifficultyManager with its tables, and the "Arena" scene ("load Arena") where
// they meet the player, with a BotGroup, a SwarmManager and a SwarmFactory.
using System.Collections.Generic;
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        /// <summary>The bot prefabs (the missions place them too).</summary>
        public static GameObject SwarmBotPrefab, EmpBotPrefab, GunBotPrefab, OldSwarmBotPrefab, TestBotPrefab, ExplodingBotPrefab, OldGunBotPrefab;
        /// <summary>The difficulty tables: a scene with bots instantiates it when none is there (it stays across loads).</summary>
        public static GameObject BotDifficultyPrefab;

        static int EnemyLayer { get { return LayerMask.NameToLayer("Enemy"); } }

        static AudioEvent BotSnd(string name, float length = 0.5f, bool loop = false)
        {
            AudioEvent e = Sound(name, null, Clip(name, length));
            e.loop = loop;
            Host.MakePrefab(e.gameObject);
            return e;
        }

        /// <summary>An effect the bots spawn and tell to Emit (the older ones emit its own emitter), gone after a while.</summary>
        static GameObject BotFx(string name, float life = 2f)
        {
            GameObject fx = Obj(name);
            Add<ParticleEmitter>(fx);
            Add<CombinedParticleEmitters>(fx);
            Add<TimedDestruction>(fx, t => t.timeToDestroy = life);
            return Prefab(fx);
        }

        /// <summary>The clips the bot's code names; the additive attack and hit clips hold their last frame (their time runs on past 1), an attack clip calls AttackCB_A..D halfway through.</summary>
        static void BotClips(GameObject bot, params string[] names)
        {
            Animation a = bot.animation ? bot.animation : Add<Animation>(bot, x => x.playAutomatically = false);
            foreach (string n in names)
            {
                var clip = new AnimationClip { name = n, length = n.StartsWith("hit_") ? 0.5f : 1f };
                if (n.StartsWith("attack_") || n.StartsWith("hit_")) clip.wrapMode = WrapMode.ClampForever;
                if (n.StartsWith("attack_")) clip.AddEvent(new AnimationEvent { functionName = "AttackCB_" + char.ToUpper(n[7]), time = 0.5f });
                a.AddClip(clip, n);
            }
        }

        static readonly string[] AttackClips = { "attack_a_copy", "attack_b_copy", "attack_c_copy", "attack_d_copy" };

        /// <summary>The sounds of the bots' messages: death, EMP explosion, shutdown, the four attacks.</summary>
        static void BotVoice(GameObject bot, string kind)
        {
            Add<PlayBotAudio>(bot, p =>
            {
                p.sndDeathPrefab = BotSnd(kind + "_death", 1f);
                p.sndEMPExplodePrefab = BotSnd(kind + "_emp_explode", 1.5f);
                p.sndShutdownPrefab = BotSnd(kind + "_shutdown", 1f);
                p.sndAttackPrefabs = new[] { BotSnd(kind + "_attack_a"), BotSnd(kind + "_attack_b"), BotSnd(kind + "_attack_c"), BotSnd(kind + "_attack_d") };
            });
        }

        /// <summary>A ragdoll bone: a kinematic rigidbody, a joint to the given body, and a hitbox child on the hitboxes' layer (a sphere when size.y is 0).</summary>
        static Transform Bone(Transform parent, string name, Vector3 at, Rigidbody joint, Vector3 size, List<Collider> hitboxes)
        {
            GameObject bone = Obj(name, parent, at);
            Add<Rigidbody>(bone, r => r.isKinematic = true);
            if (joint) { Add<CharacterJoint>(bone, j => j.connectedBody = joint); Add<CharacterJointDetach>(bone); }
            GameObject box = Obj(name + " Hitbox", bone.transform);
            box.layer = s_HitboxLayer;
            hitboxes.Add(size.y > 0 ? (Collider)Add<BoxCollider>(box, b => b.size = size) : Add<SphereCollider>(box, s => s.radius = size.x));
            return bone.transform;
        }

        static int s_HitboxLayer;

        /// <summary>
        /// A BaseBot's body: the controller, a kinematic rigidbody (BaseBot turns the bot with it), the
        /// mesh, the main collider (Enemy layer), and the ragdoll bones the code names with their
        /// hitboxes (pelvis, spine, head, upper arms, thighs; on the Enemy layer unless told). The head
        /// comes off with a HeadshotEffect, the arms with a LocDmgDestroyEffect. Hitboxes: 0 pelvis,
        /// 1 spine, 2 head, 3-4 arms, 5-6 thighs.
        /// </summary>
        static GameObject BotBody(string name, int layer, out List<Collider> hitboxes, int hitboxLayer = -1)
        {
            s_HitboxLayer = hitboxLayer < 0 ? EnemyLayer : hitboxLayer;
            GameObject bot = Obj(name);
            bot.layer = layer;
            Transform root = bot.transform;
            Add<CharacterController>(bot, c => { c.center = new Vector3(0, 0.85f, 0); c.height = 1.7f; c.radius = 0.35f; });
            Add<Rigidbody>(bot, r => { r.isKinematic = true; r.useGravity = false; });
            Add<Seeker>(bot);
            Add<LegAnimator>(bot);
            Add<SkinnedMeshRenderer>(Obj(name + " Mesh", root));
            GameObject main = Obj("Main Collider", root, new Vector3(0, 0.85f, 0));
            main.layer = EnemyLayer;
            Add<CapsuleCollider>(main, c => { c.radius = 0.3f; c.height = 1.2f; });

            var hits = hitboxes = new List<Collider>();
            Transform pelvis = Bone(root, "Base HumanPelvis", new Vector3(0, 0.85f, 0), null, new Vector3(0.8f, 0.6f, 0.8f), hits);
            Transform spine = Bone(pelvis, "Base HumanSpine3", new Vector3(0, 0.5f, 0), pelvis.rigidbody, new Vector3(0.8f, 0.5f, 0.8f), hits);
            Transform neck = Obj("Base HumanNeck", spine, new Vector3(0, 0.25f, 0)).transform;
            Transform head = Bone(neck, "Base HumanHead", new Vector3(0, 0.18f, 0), spine.rigidbody, new Vector3(0.2f, 0, 0), hits);
            Add<HeadshotEffect>(head.gameObject, h => h.hitpoints = 5);
            foreach (float side in new[] { -1f, 1f })
                Add<LocDmgDestroyEffect>(Bone(spine, side < 0 ? "Base HumanLUpperarm" : "Base HumanRUpperarm", new Vector3(0.5f * side, 0.05f, 0), spine.rigidbody, new Vector3(0.2f, 0.5f, 0.2f), hits).gameObject, l => l.hitpoints = 10);
            foreach (float side in new[] { -1f, 1f })
                Bone(pelvis, side < 0 ? "Base HumanLThigh" : "Base HumanRThigh", new Vector3(0.2f * side, -0.45f, 0), pelvis.rigidbody, new Vector3(0.35f, 0.6f, 0.7f), hits);
            return bot;
        }

        /// <summary>The head hitbox counts 3 times and is a headshot, pelvis and spine once, the rest half.</summary>
        static BaseBot.HitModifier[] HitModifiers(List<Collider> hitboxes)
        {
            var mods = new List<BaseBot.HitModifier>();
            for (int i = 0; i < hitboxes.Count; i++)
                mods.Add(new BaseBot.HitModifier
                {
                    collider = hitboxes[i],
                    bodyPart = i == 2 ? BaseBot.HitModifier.BodyPart.Head : BaseBot.HitModifier.BodyPart.Body,
                    modifier = i == 2 ? 3f : i < 2 ? 1f : 0.5f,
                });
            return mods.ToArray();
        }

        /// <summary>
        /// A SwarmBot (or the EMP kind, with its EMP core). The root is on "Ignore Raycast", out of the
        /// weapon's rays: a shot lands on a hitbox, whose parent bone BaseBot's hit code reads.
        /// </summary>
        static GameObject SwarmBotBody(string name, BotDifficultyManager.UpgradeType type, bool emp)
        {
            GameObject bot = BotBody(name, LayerMask.NameToLayer("Ignore Raycast"), out List<Collider> hits);
            Transform spine = bot.transform.Find("Base HumanPelvis/Base HumanSpine3");
            Collider core = null;
            if (emp)
            {
                GameObject c = Obj("EMP Core", spine, new Vector3(0, 0, 0.45f));
                c.layer = EnemyLayer;
                hits.Add(core = Add<BoxCollider>(c, b => b.size = new Vector3(0.3f, 0.3f, 0.1f)));
            }
            BotClips(bot, AttackClips);
            BotClips(bot, "hit_reaction_a", "hit_reaction_b", "hit_reaction_c");
            Add<SwarmBot>(bot, s =>
            {
                s.botType = type;
                s.mainCollider = bot.transform.Find("Main Collider").collider;
                s.hitModifiers = HitModifiers(hits);
                s.botCenter = spine.gameObject;
                s.bEMPCharged = emp;
                s.empCollider = core;
                s.deathFXPrefab = BotFx("swarmbot_death_fx");
                s.deathColliderFXPrefab = BotFx("swarmbot_hit_fx", 1f);
                s.empFXPrefab = BotFx("swarmbot_emp_fx");
            });
            BotVoice(bot, emp ? "empbot" : "swarmbot");
            AddBotAudio(bot);
            return Prefab(bot);
        }

        /// <summary>Broken pieces that fly off and clean themselves up.</summary>
        static GameObject BrokenBits(string name)
        {
            GameObject bits = Obj(name);
            Add<TimedDestruction>(bits, t => t.timeToDestroy = 6);
            for (int i = 0; i < 3; i++)
            {
                GameObject piece = Obj(name + " Piece " + i, bits.transform, new Vector3(0.3f * (i - 1), 1, 0));
                Add<BoxCollider>(piece, b => b.size = Vector3.one * 0.2f);
                Add<MeshRenderer>(piece);
                Add<BrokenBotFX>(piece);
            }
            return Prefab(bits);
        }

        static GameObject GunBotBody()
        {
            // The root is on the Enemy layer and the hitboxes are not: GunBot advances when its own
            // transform is the Enemy-layer collider closest to the player.
            GameObject bot = BotBody("GunBot", EnemyLayer, out List<Collider> hits, 0);
            BotClips(bot);
            Transform gun = Obj("Gun", bot.transform.Find("Base HumanPelvis/Base HumanSpine3/Base HumanRUpperarm"), new Vector3(0, -0.2f, 0.4f)).transform;
            GameObject shot = Obj("GunBot Shot FX");
            GameObject tracer = Obj("Bullet Tracer");
            Add<ParticleEmitter>(tracer);
            Add<GunBotShotFX>(shot, f =>
            {
                f.bulletTracerPrefab = Prefab(tracer);
                f.muzzleFlashPrefab = BotFx("gunbot_muzzle_flash", float.PositiveInfinity);
                f.sndPrefab = BotSnd("gunbot_shot", 0.2f);
            });
            hits.Add(bot.collider);
            Add<GunBot>(bot, g =>
            {
                g.mainCollider = bot.transform.Find("Main Collider").collider;
                g.hitModifiers = HitModifiers(hits);
                g.ListenLayerBlock = (1 << 0) | (1 << PlayerPrefab.layer);
                g.stuckLocationTimeout = 6; // longer than a listen pause (listenDelay + listenDuration)
                g.gunBone = gun.gameObject;
                g.FXGunBotShotPrefab = Prefab(shot);
                g.deathExplosionPrefab = BotFx("gunbot_explosion");
                g.brokenBotsBitsPrefab = BrokenBits("GunBot Bits");
            });
            BotVoice(bot, "gunbot");
            AddBotAudio(bot);
            return Prefab(bot);
        }

        /// <summary>SwarmBot_old3 on BaseBot_old: its ragdoll parts carry their own rigidbody and collider.</summary>
        static GameObject OldSwarmBotBody()
        {
            GameObject bot = Obj("SwarmBot (old)");
            bot.layer = LayerMask.NameToLayer("Ignore Raycast");
            Add<CharacterController>(bot, c => { c.center = new Vector3(0, 0.85f, 0); c.height = 1.7f; c.radius = 0.35f; });
            Add<Seeker>(bot);
            Add<LegAnimator>(bot);
            Add<SkinnedMeshRenderer>(Obj("SwarmBot (old) Mesh", bot.transform));
            BotClips(bot, AttackClips);
            var parts = new List<GameObject>();
            Transform parent = bot.transform;
            foreach (var (n, at, size) in new[] { ("Base HumanPelvis", 0.85f, 0.6f), ("Base HumanSpine3", 0.5f, 0.5f), ("Base HumanHead", 0.45f, 0.35f) })
            {
                GameObject part = Obj(n, parent, new Vector3(0, at, 0));
                part.layer = EnemyLayer;
                Add<BoxCollider>(part, b => b.size = new Vector3(0.8f, size, 0.8f));
                Add<Rigidbody>(part);
                parts.Add(part);
                parent = part.transform;
            }
            Add<SwarmBot_old3>(bot, s =>
            {
                s.ragdollparts = parts.ToArray();
                s.hitModifiers = new[]
                {
                    new BaseBot_old.HitModifier { collider = parts[0].collider },
                    new BaseBot_old.HitModifier { collider = parts[1].collider },
                    new BaseBot_old.HitModifier { collider = parts[2].collider, bodyPart = BaseBot_old.HitModifier.BodyPart.Head, modifier = 3 },
                };
                s.health = 20;
                s.meleeDamage = 8;
                s.botCenter = parts[1];
                s.deathFXPrefab = BotFx("oldswarmbot_death_fx");
            });
            BotVoice(bot, "oldswarmbot");
            AddBotAudio(bot);
            return Prefab(bot);
        }

        /// <summary>Swarmbot_old ("TestBot") on BaseBot: charges and blows up beside the player.</summary>
        static GameObject TestBotBody()
        {
            GameObject bot = BotBody("TestBot", LayerMask.NameToLayer("Ignore Raycast"), out List<Collider> hits);
            BotClips(bot, "charge_a", "patrol", "attack");
            Add<Swarmbot_old>(bot, s =>
            {
                s.mainCollider = bot.transform.Find("Main Collider").collider;
                s.hitModifiers = HitModifiers(hits);
                s.sndNormalPrefab = BotSnd("testbot_hum", 2f, true);
                s.sndRagePrefab = BotSnd("testbot_rage", 2f, true);
                s.sndExplodePrefab = OneShot("testbot_explode", 1.5f);
                s.deathExplosionPrefab = BotFx("testbot_explosion");
                s.brokenBotsBitsPrefab = BrokenBits("TestBot Bits");
            });
            BotVoice(bot, "testbot");
            AddBotAudio(bot);
            return Prefab(bot);
        }

        /// <summary>A part of an older bot: a collider child, on the Enemy layer unless told.</summary>
        static Collider BotPart(GameObject bot, string name, Vector3 at, Vector3 size, int layer = -1)
        {
            GameObject part = Obj(name, bot.transform, at);
            part.layer = layer < 0 ? EnemyLayer : layer;
            return Add<BoxCollider>(part, b => b.size = size);
        }

        /// <summary>SwarmBot_old2: rages when near, explodes beside the player or when its pack is shot (taking its neighbours along).</summary>
        static GameObject ExplodingBotBody()
        {
            GameObject bot = Obj("ExplodingBot");
            bot.layer = EnemyLayer;
            Add<CharacterController>(bot, c => { c.center = new Vector3(0, 0.6f, 0); c.height = 1.2f; c.radius = 0.4f; });
            Add<Seeker>(bot);
            Collider charge = BotPart(bot, "Charge Core", new Vector3(0, 0.6f, 0.45f), new Vector3(0.3f, 0.3f, 0.1f));
            charge.gameObject.active = false;
            Collider head = BotPart(bot, "Head", new Vector3(0, 1.3f, 0), new Vector3(0.35f, 0.3f, 0.35f));
            Collider pack = BotPart(bot, "Explosive Pack", new Vector3(0, 0.8f, -0.45f), new Vector3(0.5f, 0.5f, 0.1f));
            Collider antenna = BotPart(bot, "Antenna", new Vector3(0.2f, 1.55f, 0), new Vector3(0.05f, 0.3f, 0.05f));
            Add<SwarmBot_old2>(bot, s =>
            {
                s.usePathfinding = true;
                s.chargeCollider = charge;
                s.headCollider = head;
                s.explosionCollider = pack;
                s.shootableColliders = new[] { antenna };
                s.explosionPrefab = BotFx("explodingbot_explosion");
                s.sndNormalPrefab = BotSnd("explodingbot_hum", 2f, true);
                s.sndRagePrefab = BotSnd("explodingbot_rage", 2f, true);
                s.sndExplodePrefab = OneShot("explodingbot_explode", 1.5f);
            });
            AddBotAudio(bot);
            return Prefab(bot);
        }

        /// <summary>
        /// GunBot_old: keeps its distance, strafes and fires at the player it can see; its core kills it
        /// at once. Its parts are on the Default layer: its TakeHitInfo reads the hit collider, which
        /// the newer bots' EMP (sent to Enemy-layer parts) does not carry.
        /// </summary>
        static GameObject OldGunBotBody()
        {
            GameObject bot = Obj("GunBot (old)");
            bot.layer = LayerMask.NameToLayer("Ignore Raycast");
            Add<CharacterController>(bot, c => { c.center = new Vector3(0, 0.8f, 0); c.height = 1.6f; c.radius = 0.4f; });
            Collider core = BotPart(bot, "Core", new Vector3(0, 0.9f, 0.45f), new Vector3(0.3f, 0.3f, 0.1f), 0);
            Collider head = BotPart(bot, "Head", new Vector3(0, 1.75f, 0), new Vector3(0.4f, 0.3f, 0.4f), 0);
            Add<LocDmgDestroyEffect>(head.gameObject, l => l.hitpoints = 10);
            Add<LocDmgDestroyEffect>(BotPart(bot, "Body Plate", new Vector3(0, 0.9f, 0), new Vector3(0.85f, 1.2f, 0.85f), 0).gameObject, l => l.hitpoints = 1000);
            GameObject muzzle = Obj("Muzzle", bot.transform, new Vector3(0.3f, 1.2f, 0.6f));
            ParticleEmitter tracer = Add<ParticleEmitter>(muzzle);
            Add<GunBot_old>(bot, g =>
            {
                g.chargeCollider = core;
                g.headCollider = head;
                g.bulletTracer = tracer;
                g.muzzleFlash = Add<MeshRenderer>(Obj("Muzzle Flash", muzzle.transform));
                g.explosionPrefab = BotFx("oldgunbot_explosion");
            });
            AddBotAudio(bot);
            return Prefab(bot);
        }

        /// <summary>Per difficulty: the SwarmBot's health, melee damage and speeds; the EMP bot's too, with its EMP damage and radius.</summary>
        static GameObject BotDifficulty()
        {
            GameObject go = Obj("BotDifficultyManager");
            Add<BotDifficultyManager>(go, m =>
            {
                var diffs = new[] { GameManager.Difficulty.Easy, GameManager.Difficulty.Medium, GameManager.Difficulty.Hard };
                m.difficultyUpgrade = new BotDifficultyManager.DifficultyUpgrade[3];
                for (int i = 0; i < 3; i++)
                    m.difficultyUpgrade[i] = new BotDifficultyManager.DifficultyUpgrade
                    {
                        difficulty = diffs[i],
                        botUpgrades = new[]
                        {
                            new BotDifficultyManager.BotUpgrade { botType = BotDifficultyManager.UpgradeType.SwarmBot, health = 10 + 5 * i, meleeDamage = 3 + 2 * i, normalSpeed = 1 + 0.5f * i, rageSpeed = 3 + i },
                            new BotDifficultyManager.BotUpgrade { botType = BotDifficultyManager.UpgradeType.EMPBot, health = 10 + 5 * i, meleeDamage = 3 + 2 * i, rageSpeed = 3 + i, empDamage = 20 + 10 * i, empRadius = 6 + 2 * i },
                            new BotDifficultyManager.BotUpgrade { botType = BotDifficultyManager.UpgradeType.TankBot, health = 40 + 20 * i, meleeDamage = 8 + 4 * i, normalSpeed = 0.8f, rageSpeed = 2 },
                            new BotDifficultyManager.BotUpgrade { botType = BotDifficultyManager.UpgradeType.RunBot, health = 8 + 4 * i, normalSpeed = 2, rageSpeed = 6 + i },
                        },
                    };
            });
            return Prefab(go);
        }

        static partial void BuildBots()
        {
            BotDifficultyPrefab = BotDifficulty();
            SwarmBotPrefab = SwarmBotBody("SwarmBot", BotDifficultyManager.UpgradeType.SwarmBot, false);
            EmpBotPrefab = SwarmBotBody("EMPBot", BotDifficultyManager.UpgradeType.EMPBot, true);
            GunBotPrefab = GunBotBody();
            OldSwarmBotPrefab = OldSwarmBotBody();
            TestBotPrefab = TestBotBody();
            ExplodingBotPrefab = ExplodingBotBody();
            OldGunBotPrefab = OldGunBotBody();
        }

        /// <summary>The BotDifficultyManager a scene with bots needs, if none is there yet.</summary>
        public static void EnsureBotDifficulty()
        {
            if (!BotDifficultyManager.instance) Object.Instantiate(BotDifficultyPrefab);
        }

        public static GameObject PlaceBot(GameObject prefab, Transform parent, Vector3 position, float yaw = 180f)
        {
            var bot = (GameObject)Object.Instantiate(prefab, parent ? parent.TransformPoint(position) : position, Quaternion.Euler(0, yaw, 0));
            if (parent) bot.transform.parent = parent;
            return bot;
        }

        /// <summary>
        /// The arena: a hall with pillars the bots path around. A GunBot idles by the entry and fires
        /// bursts at the player, SwarmBots and an EMP bot rush in, the older bots (two in a BotGroup)
        /// come on behind them, another GunBot idles at the far end; a SwarmManager spawns SwarmBots at
        /// the far spawn points and a SwarmFactory by the left wall spawns them until the player stands in it.
        /// </summary>
        static void Arena()
        {
            Segment s = LevelSegment("Arena", 60f);
            Transform l = s.root;
            EnsureBotDifficulty();
            Box("Pillar A", l, new Vector3(-3, 1.5f, 10), new Vector3(2, 3, 2));
            Box("Pillar B", l, new Vector3(3, 1.5f, 20), new Vector3(2, 3, 2));
            Box("Low Wall", l, new Vector3(0, 1, 34), new Vector3(8, 2, 1));

            foreach (Vector3 at in new[] { new Vector3(5, 0, 6), new Vector3(-5, 0, 44) })
            {
                GameObject area = Trigger("GunBot Idle Area", l, at, new Vector3(4, 2, 4));
                PlaceBot(GunBotPrefab, l, at).GetComponent<GunBot>().idleAreas = new[] { area };
            }
            PlaceBot(SwarmBotPrefab, l, new Vector3(-4, 0, 15));
            PlaceBot(SwarmBotPrefab, l, new Vector3(0, 0, 17));
            PlaceBot(EmpBotPrefab, l, new Vector3(4, 0, 22));

            GameObject group = Obj("BotGroup", l, new Vector3(0, 0, 24));
            Add<BotGroup>(group);
            PlaceBot(OldSwarmBotPrefab, group.transform, new Vector3(-2, 0, 0));
            PlaceBot(OldSwarmBotPrefab, group.transform, new Vector3(2, 0, 0));
            GameObject bounds = Trigger("TestBot Bounds", l, new Vector3(0, 0, 26), new Vector3(10, 2, 4));
            PlaceBot(TestBotPrefab, l, new Vector3(-6, 0, 27)).GetComponent<Swarmbot_old>().boundsObject = bounds;
            PlaceBot(ExplodingBotPrefab, l, new Vector3(6, 0, 28));
            PlaceBot(OldGunBotPrefab, l, new Vector3(0, 0, 30));

            foreach (float x in new[] { -6f, 6f })
                Add<SpawnPoint>(Obj("Spawn Point", l, new Vector3(x, 0, 56)));
            Add<SwarmManager>(Obj("SwarmManager", l), m => { m.spawnPrefab = SwarmBotPrefab; m.spawnFrequency = 8; m.spawnMaxFrequency = 5; });
            GameObject factory = Trigger("SwarmFactory", l, new Vector3(-6, 1, 13), new Vector3(3, 2, 3));
            Add<Light>(Obj("Factory Light", factory.transform, new Vector3(0, 2, 0)));
            Add<SwarmFactory>(factory, f => { f.spawnPrefab = SwarmBotPrefab; f.spawnDelay = 9; });
            // The start prints each placed bot's death and how it died.
            foreach (BaseBot b in l.GetComponentsInChildren<BaseBot>(true)) b.OnDeath += (bot, by, how) => Debug.Log(bot.name + " died: " + how);
            foreach (BaseBot_old b in l.GetComponentsInChildren<BaseBot_old>(true)) b.OnDeath += (bot, by, how) => Debug.Log(bot.name + " died: " + how);
        }

        static partial void RegisterBotScenes()
        {
            Host.RegisterScene("Arena", Arena);
        }
    }
}
