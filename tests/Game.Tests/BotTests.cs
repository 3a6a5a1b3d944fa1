/*
 * Exercises the bots end to end in a hosted scene. Most tests start the game, build a small level
 * through Place with a tagged player carrying a Target, place bots, then drive time with Wait,
 * RunUntil or Host.Step. Assertions read three records: what Target logged, the death types Deaths
 * collects from OnDeath, and the entries Sounds counts in AudioSource.Log. Shoot and Blow deliver
 * TakeHitInfo by message: Shoot through a camera raycast that skips the PlayerMesh layer, Blow
 * with an empty hit. s_Player is static and is reassigned on every Place, so a test must build its
 * level before reading it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BotTests : TestHost
    {
        /// <summary>A plain player's receivers: what the bots send it.</summary>
        public class Target : MonoBehaviour
        {
            /// <summary>
            /// Each TakePain appends the time and the damage, so tests can check both the amount of
            /// a hit and the spacing between hits, as the GunBot burst test does.
            /// </summary>
            public readonly List<(float time, float damage)> pains = new List<(float, float)>();
            public int whiz, focus, shakes;
            /// <summary>
            /// Total damage over every recorded hit; 0 before any.
            /// </summary>
            public float Pain { get { return pains.Sum(p => p.damage); } }
            /// <summary>
            /// These private receivers are found by Unity's SendMessage through their names, so
            /// each name must match the message a bot sends. OnLevelInfo takes its text and does
            /// nothing with it.
            /// </summary>
            void TakePain(float d) { pains.Add((Time.time, d)); }
            void PlayBulletWhiz() { whiz++; }
            void LockedFocus() { focus++; }
            void EMPShake() { shakes++; }
            void OnLevelInfo(string text) { }
        }

        /// <summary>
        /// Set by the scene builder in Place and read by Shoot (as the hit's source) and by the
        /// tests.
        /// </summary>
        static Target s_Player;

        /// <summary>
        /// A level (the start's level segment, 60 long, with its managers) holding the
        /// plain player (tagged Player, a controller, a camera) at `player` facing +z, and the bots
        /// placed in the level facing -z. The start is started first (it builds the prefabs).
        /// </summary>
        static GameObject[] Place(Vector3 player, Action<Transform> extra, params (GameObject prefab, Vector3 at)[] bots)
        {
            // Filled from inside the scene builder below, not here, and handed back once the level
            // has loaded and stepped.
            var made = new GameObject[bots.Length];
            Host.RegisterScene("BotTest", () =>
            {
                Transform level = Scenes.LevelSegment("BotTest", 60f).root;
                GameObject p = Content.Obj("Player", null, player);
                p.tag = "Player";
                // Raises the controller's centre 1 unit above the player's pivot at floor height.
                Content.Add<CharacterController>(p, c => c.center = new Vector3(0, 1, 0));
                s_Player = Content.Add<Target>(p);
                // Camera.main finds this camera by its MainCamera tag, and Shoot starts its rays
                // from it, 1.7 above the player.
                GameObject cam = Content.Obj("Camera", p.transform, new Vector3(0, 1.7f, 0));
                cam.tag = "MainCamera";
                Content.Add<Camera>(cam);
                // Runs after the player exists and before any bot is placed, so walls, triggers
                // and managers are already in the level when the bots start.
                extra?.Invoke(level);
                for (int i = 0; i < bots.Length; i++) made[i] = Scenes.PlaceBot(bots[i].prefab, level, bots[i].at);
            });
            // Loading the registered name runs the builder above; the single Step follows before
            // the placed bots are returned.
            Host.LoadLevel("BotTest");
            Host.Step();
            return made;
        }

        /// <summary>A shot as the player's weapon fires it: a ray from the camera, TakeHitInfo sent up from the collider hit.</summary>
        static Collider Shoot(Vector3 at, float damage = 5f)
        {
            Vector3 from = Camera.main.transform.position;
            // The mask clears the PlayerMesh bit from the default layers, so the ray passes the
            // player's own mesh. The assertion fails the test if nothing lies within 100 units.
            Assert.True(Physics.Raycast(from, at - from, out RaycastHit hit, 100f, Physics.DefaultRaycastLayers & ~(1 << LayerMask.NameToLayer("PlayerMesh"))));
            // SendMessageUpwards lets a hitbox on a child bone reach the bot component on an
            // ancestor. The player is passed as the hit's source.
            hit.collider.SendMessageUpwards("TakeHitInfo", new HitInfo(hit, at - from, 10f, damage, s_Player.gameObject), SendMessageOptions.DontRequireReceiver);
            // The struck collider is returned so tests can check by name which hitbox took the
            // shot.
            return hit.collider;
        }

        /// <summary>A blow with no collider (as the EMP deals it): full damage.</summary>
        static void Blow(GameObject bot, float damage)
        {
            // Sent to the bot object itself rather than upwards from a collider. The default
            // RaycastHit has no collider, and the damage fills both numeric arguments.
            bot.SendMessage("TakeHitInfo", new HitInfo(new RaycastHit(), Vector3.forward, damage, damage, null), SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Returns a live list. Only deaths after this call are added, one entry per OnDeath
        /// invocation, so a second death would appear as a second entry.
        /// </summary>
        static List<BaseBot.DeathType> Deaths(GameObject bot)
        {
            var deaths = new List<BaseBot.DeathType>();
            bot.GetComponent<BaseBot>().OnDeath += (b, by, t) => deaths.Add(t);
            return deaths;
        }

        /// <summary>
        /// A substring match. A prefix such as swarmbot_attack_ counts every entry containing it,
        /// and a short name such as explode also counts any longer name that contains it.
        /// </summary>
        static int Sounds(string name) { return AudioSource.Log.Count(l => l.Contains(name)); }
        /// <summary>
        /// Horizontal distance with height dropped: points (3, 2, 4) and (0, 0, 0) give 5.
        /// </summary>
        static float Flat(Transform a, Transform b) { Vector3 d = a.position - b.position; d.y = 0; return d.magnitude; }
        /// <summary>
        /// Paths are relative to the rig's pelvis. Transform.Find returns null for a missing path.
        /// </summary>
        static Transform Part(GameObject bot, string path) { return bot.transform.Find("Base HumanPelvis/" + path); }

        [Fact]
        public void C1_SwarmBotPathsAroundAWallMeleesAndDiesToShots()
        {
            StartGame();
            // The wall is 6 wide and centred on x 0 at z 16, between the player at z 10 and the
            // bot at z 22. Its ends are at x -3 and 3.
            GameObject bot = Place(new Vector3(0, 0, 10), l => Content.Box("Wall", l, new Vector3(0, 1.5f, 16), new Vector3(6, 3, 1)), (Scenes.SwarmBotPrefab, new Vector3(0, 0, 22)))[0];
            Transform p = s_Player.transform;
            float widest = 0;
            // Tracks the largest sideways offset the bot reaches before it comes within 3 flat
            // units of the player. The 15 is RunUntil's limit.
            RunUntil(() => { widest = Mathf.Max(widest, Mathf.Abs(bot.transform.position.x)); return Flat(bot.transform, p) < 3; }, 15, "the bot to reach the player");
            // A widest value above 3.3 shows the bot got past the wall's half-width of 3 rather
            // than pushing straight into it.
            Assert.True(widest > 3.3f, "went round the wall's end, widest " + widest);

            RunUntil(() => s_Player.pains.Count > 0, 5, "a melee hit");
            Assert.Equal(5f, s_Player.pains[0].damage);
            Assert.True(s_Player.shakes > 0 && Sounds("swarmbot_attack_") > 0);
            Assert.True(s_Player.focus > 0, "the focus lock warns of the bot in front");

            var deaths = Deaths(bot);
            // Three shots, each required to land on the spine hitbox, with a Step after each so
            // every hit is handled before the next. The single Shot death below shows the third
            // one killed.
            for (int i = 0; i < 3; i++) { Assert.Equal("Base HumanSpine3 Hitbox", Shoot(Part(bot, "Base HumanSpine3").position).name); Host.Step(); }
            Assert.Equal(new[] { BaseBot.DeathType.Shot }, deaths);
            Assert.Equal(1, Sounds("swarmbot_death"));
            // Half a second after death the bot has become a ragdoll: the controller is gone and
            // the spine's rigidbody is dynamic under gravity.
            Wait(0.5f);
            Assert.Null(bot.GetComponent<CharacterController>());
            Assert.False(Part(bot, "Base HumanSpine3").rigidbody.isKinematic);
            Assert.True(Part(bot, "Base HumanSpine3").rigidbody.useGravity);
            // A dead bot must deal no more damage over the following second.
            int pains = s_Player.pains.Count;
            Wait(1);
            Assert.Equal(pains, s_Player.pains.Count);

            s_Player.tag = "Untagged";   // a bot that starts with no player about idles without one
            // Placed with no parent and no player tagged. Only an empty Host.Errors is checked.
            Scenes.PlaceBot(Scenes.SwarmBotPrefab, null, new Vector3(0, 0, 40));
            Wait(2);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void HitModifiersTellHeadFromBodyAndTheBotDiesOnce()
        {
            StartGame();
            GameObject[] bots = Place(new Vector3(0, 0, 10), null, (Scenes.SwarmBotPrefab, new Vector3(-1, 0, 16)), (Scenes.SwarmBotPrefab, new Vector3(1.5f, 0, 16)));
            // Both bots have their behaviour disabled, so they stay put and only their hit
            // handling is exercised.
            foreach (GameObject b in bots) b.GetComponent<SwarmBot>().enabled = false;
            SwarmBot body = bots[1].GetComponent<SwarmBot>();
            var deaths = Deaths(bots[0]);

            // After one 5-damage spine shot the bot's health reads 10.
            Shoot(Part(bots[1], "Base HumanSpine3").position);
            Assert.Equal(10f, body.health);
            Transform arm = Part(bots[1], "Base HumanSpine3/Base HumanRUpperarm");
            // Two arm shots take 5 more in all, and the arm is deactivated.
            Shoot(arm.position); Shoot(arm.position);
            Assert.Equal(5f, body.health);
            Assert.False(arm.gameObject.active);
            RaycastHit unlisted;
            // The ray starts at (0, 1, 10) and aims at the main collider's centre, so unlisted is
            // a hit on that collider itself.
            Assert.True(body.mainCollider.Raycast(new Ray(new Vector3(0, 1, 10), body.mainCollider.bounds.center - new Vector3(0, 1, 10)), out unlisted, 100f));
            // A 50-damage hit on the main collider leaves health at 5, so that collider deals no
            // damage to the bot.
            body.SendMessage("TakeHitInfo", new HitInfo(unlisted, Vector3.forward, 1, 50, null));
            Assert.Equal(5f, body.health);

            Transform head = Part(bots[0], "Base HumanSpine3/Base HumanNeck/Base HumanHead");
            // One headshot kills this bot. It is reported as HeadShot, and both the head and its
            // parent neck are deactivated.
            Assert.Equal("Base HumanHead Hitbox", Shoot(head.position).name);
            Assert.Equal(new[] { BaseBot.DeathType.HeadShot }, deaths);
            Assert.False(head.gameObject.active);
            Assert.False(head.parent.gameObject.active);

            // After death, a shutdown message and a 50-damage blow add no second death and play no
            // shutdown sound.
            bots[0].SendMessage("OnShutdown", 0f);
            Blow(bots[0], 50);
            Wait(0.5f);
            Assert.Single(deaths);
            Assert.Equal(0, Sounds("swarmbot_shutdown"));

            Transform leg = Part(bots[0], "Base HumanLThigh");
            // A joint break on the thigh moves the limb from the pelvis to the bot's root.
            leg.SendMessage("OnJointBreak", 10f);
            Assert.Equal(bots[0].transform, leg.parent);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void EmpBotSelfDestructsDamagingWhatIsInItsRadius()
        {
            StartGame();
            // The EMP bot is 2 units in front of the player. One swarm bot is 2.5 units to the
            // EMP's side; the other is 43 units further down the level.
            GameObject[] bots = Place(new Vector3(0, 0, 10), null, (Scenes.EmpBotPrefab, new Vector3(0, 0, 12)), (Scenes.SwarmBotPrefab, new Vector3(2.5f, 0, 12)), (Scenes.SwarmBotPrefab, new Vector3(0, 0, 55)));
            var emp = Deaths(bots[0]);
            bots[0].GetComponent<SwarmBot>().botCenter = null;   // optional: the effects fall back to the bot's own position
            SwarmBot near = bots[1].GetComponent<SwarmBot>(), far = bots[2].GetComponent<SwarmBot>();
            // Raised to 100 so the near bot survives the pulse and its loss can be read: 100 down
            // to 60 is 40 damage.
            near.health = 100;
            RunUntil(() => emp.Count > 0, 6, "the EMP");
            // One more step after the death so the pulse's damage has been applied before it is
            // read.
            Host.Step();
            Assert.Equal(new[] { BaseBot.DeathType.Exploded }, emp);
            Assert.Equal(60f, near.health);
            // The far bot, 43 units away, ends at 15.
            Assert.Equal(15f, far.health);
            Assert.Contains(s_Player.pains, p => p.damage == 20f);
            // Exactly two entries of 20 damage reach the player.
            Assert.Equal(2, s_Player.pains.Count(p => p.damage == 20f));
            Assert.Equal(1, Sounds("empbot_emp_explode"));
            // The near bot drifts less than 0.1 over 1.5 seconds after the pulse.
            Vector3 stunned = near.transform.position;
            Wait(1.5f);
            Assert.True(Vector3.Distance(stunned, near.transform.position) < 0.1f, "stunned");
        }

        [Fact]
        public void ASwarmBotGivenThePlayerLeavesItOnceItIsDead()
        {
            StartGame();
            Host.LoadLevel("Hub");
            // Waits for the Hub's GameManager to exist and allow input before looking for the
            // player controller.
            RunUntil(() => GameManager.instance && GameManager.instance.IsInputAllowed(), 6, "the level to run");
            var p = (IMController)UnityEngine.Object.FindObjectOfType(typeof(IMController));
            // Placed 2.5 units straight ahead of the player so it starts its melee quickly.
            GameObject bot = Scenes.PlaceBot(Scenes.SwarmBotPrefab, null, p.transform.position + p.transform.forward * 2.5f);
            bot.GetComponent<SwarmBot>().player = p.transform;   // assigned as in the inspector, not found by tag
            RunUntil(() => Sounds("swarmbot_attack_") > 0, 5, "a melee attack");
            // 1000 damage kills the player. The attack count is read only afterwards, so strikes
            // before death do not matter.
            p.SendMessage("TakePain", 1000f);
            int attacks = Sounds("swarmbot_attack_");
            Wait(1.5f);
            Assert.Equal(attacks, Sounds("swarmbot_attack_"));
        }

        [Fact]
        public void C2_GunBotFiresAimedBurstsAndBreaksUp()
        {
            StartGame();
            // Floor behind the level's start too: a bot strafing off its end would fall into the kill volume.
            GameObject bot = Place(Vector3.zero, l => Content.Box("Back Floor", l, new Vector3(0, -0.5f, -20), new Vector3(16, 1, 40)), (Scenes.GunBotPrefab, new Vector3(0, 0, 5)))[0];
            bot.GetComponent<GunBot>().stuckLocationTimeout = 60;   // firing from one spot is not being stuck here
            var deaths = Deaths(bot);
            // 25 seconds of fire at a player 5 units away. No death may occur, since the stuck
            // timeout was raised above.
            Wait(25);
            Assert.Empty(deaths);
            List<float> shots = s_Player.pains.Select(p => p.time).ToList();
            // Every shot must hit. Each hit also brings one focus lock, so the focus count equals
            // the shot count.
            Assert.Equal(0, s_Player.whiz);
            Assert.True(shots.Count >= 8, shots.Count + " shots");
            Assert.Equal(shots.Count, s_Player.focus);
            // Splits the hit times into bursts. A gap over 1 s starts a new burst and must exceed
            // 2.5 s; gaps within a burst lie between 0.5 and 0.55 s. For example, times 0, 0.5,
            // 1.0, 1.5, 4.2 give the bursts [0, 0.5, 1.0, 1.5] and [4.2].
            var bursts = new List<List<float>> { new List<float> { shots[0] } };
            for (int i = 1; i < shots.Count; i++)
            {
                if (shots[i] - shots[i - 1] > 1f) { Assert.True(shots[i] - shots[i - 1] > 2.5f, "pause " + (shots[i] - shots[i - 1])); bursts.Add(new List<float>()); }
                else Assert.InRange(shots[i] - shots[i - 1], 0.5f, 0.55f);
                bursts.Last().Add(shots[i]);
            }
            Assert.True(bursts.Count >= 2);
            // Every burst but the last must hold 4 shots; the last one may be cut short by the end
            // of the 25-second wait.
            Assert.All(bursts.Take(bursts.Count - 1), b => Assert.Equal(4, b.Count));
            Host.Step();   // a shot's sound starts in the frame after it (the voice plays in its Start)
            Assert.True(Sounds("gunbot_shot") >= shots.Count);

            // A blow of 100 must kill the bot with a Shot death. On failure the message adds its
            // health and the logged errors.
            Blow(bot, 100);
            Host.Step();
            Assert.True(deaths.SequenceEqual(new[] { BaseBot.DeathType.Shot }), "DEATHS " + string.Join(",", deaths) + " health " + bot.GetComponent<GunBot>().health + " errors " + string.Join("|", Host.Errors));
            // Breaking up leaves three BrokenBotFX pieces.
            GameObject[] bits = UnityEngine.Object.FindObjectsOfType(typeof(BrokenBotFX)).Select(b => ((BrokenBotFX)b).gameObject).ToArray();
            Assert.Equal(3, bits.Length);
            Wait(0.2f);
            // By 0.2 s later each piece is unparented and has a rigidbody and a TimedDestruction.
            Assert.All(bits, b => Assert.True(b.transform.parent == null && b.rigidbody && b.GetComponent<TimedDestruction>()));
            Assert.Equal(1, Sounds("explode"));
            Wait(6);
            // Six seconds later the first piece has been destroyed.
            Assert.False(GameObject.Find("GunBot Bits Piece 0"));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void OnlyTheGunBotClosestToThePlayerAdvancesTheOtherIdlesInItsArea()
        {
            StartGame();
            GameObject[] areas = new GameObject[2];
            GameObject[] bots = Place(new Vector3(0, 0, 10), l =>
            {
                // Two 4 by 2 by 4 idle triggers, at z 25 and z 40, one on each bot's spot. The
                // next line gives each bot its own area.
                for (int i = 0; i < 2; i++) areas[i] = Content.Trigger("Idle Area", l, new Vector3(0, 0, 25 + 15 * i), new Vector3(4, 2, 4));
            }, (Scenes.GunBotPrefab, new Vector3(0, 0, 25)), (Scenes.GunBotPrefab, new Vector3(0, 0, 40)));
            for (int i = 0; i < 2; i++) bots[i].GetComponent<GunBot>().idleAreas = new[] { areas[i] };
            Vector3 start = bots[1].transform.position;
            float moved = 0;
            // 960 steps. Each one checks that the far bot stays within 3.5 units of its area's
            // centre on x and on z.
            for (int f = 0; f < 16 * 60; f++)
            {
                Host.Step();
                moved = Mathf.Max(moved, Vector3.Distance(start, bots[1].transform.position));
                Assert.True(Mathf.Abs(bots[1].transform.position.z - 40) < 3.5f && Mathf.Abs(bots[1].transform.position.x) < 3.5f, "idling in its area");
            }
            // Idling still moves: the far bot must stray more than 0.5 from its start at some
            // point.
            Assert.True(moved > 0.5f, "idle moves");
            // The near bot left z 25 and came below z 19, toward the player at z 10.
            Assert.True(bots[0].transform.position.z < 19, "the closest advanced to " + bots[0].transform.position);
        }

        [Fact]
        public void GunBotMissesWhileItsAimLagsFarBehind()
        {
            StartGame();
            Place(new Vector3(0, 0, 40), null, (Scenes.GunBotPrefab, new Vector3(0, 0, 45)));
            // Four results are enough for one burst. At least three of them must be misses, which
            // reach the player as whiz sounds.
            RunUntil(() => s_Player.whiz + s_Player.pains.Count >= 4, 12, "a burst");
            Assert.True(s_Player.whiz >= 3, s_Player.whiz + " misses");
        }

        [Fact]
        public void AStuckBotShutsDownAfterTwoTriesToGetFree()
        {
            StartGame();
            GameObject bot = Place(new Vector3(0, 0, 10), l =>
            {
                // Four boxes around the bot at (0, 0, 30). The two with x 0 run 6 along x, at z
                // 27.5 and 32.5. The two at x ±2.5 run 6 along z.
                foreach (Vector3 at in new[] { new Vector3(0, 1, 27.5f), new Vector3(0, 1, 32.5f), new Vector3(-2.5f, 1, 30), new Vector3(2.5f, 1, 30) })
                    Content.Box("Cage", l, at, at.x == 0 ? new Vector3(6, 2, 1) : new Vector3(1, 2, 6));
            }, (Scenes.SwarmBotPrefab, new Vector3(0, 0, 30)))[0];
            var deaths = Deaths(bot);
            // The caged bot is still alive at 11 s and has shut down by 13.5 s. That counts as an
            // Other death, with a shutdown sound and no death sound.
            Wait(11);
            Assert.Empty(deaths);
            Wait(2.5f);
            Assert.Equal(new[] { BaseBot.DeathType.Other }, deaths);
            Assert.Equal(1, Sounds("swarmbot_shutdown"));
            Assert.Equal(0, Sounds("swarmbot_death"));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void C3_OlderBotsRunWhenPlaced()
        {
            GameObject group = null;
            StartGame();
            GameObject[] bots = Place(new Vector3(0, 0, 10), l =>
            {
                group = Content.Obj("BotGroup", l, new Vector3(0, 0, 17));
                Content.Add<BotGroup>(group);
                ImpactEffects(l);
            }, (Scenes.TestBotPrefab, new Vector3(-1, 0, 19)), (Scenes.ExplodingBotPrefab, new Vector3(6, 0, 16)), (Scenes.OldGunBotPrefab, new Vector3(-6, 0, 16)));
            // Two older swarm bots placed 2 units either side of the group's centre and parented
            // to it, so the group tracks them.
            GameObject[] old = { Scenes.PlaceBot(Scenes.OldSwarmBotPrefab, group.transform, new Vector3(-2, 0, 0)), Scenes.PlaceBot(Scenes.OldSwarmBotPrefab, group.transform, new Vector3(2, 0, 0)) };
            int groupDeaths = 0;
            group.GetComponent<BotGroup>().OnDeath += g => groupDeaths++;

            var test = Deaths(bots[0]);
            // Waits up to 20 s for two hits of 10, one of 8 and one of 1. These damage amounts are
            // how the test tells the older bots' strikes apart.
            RunUntil(() => s_Player.pains.Count(p => p.damage == 10f) == 2 && s_Player.pains.Any(p => p.damage == 8f) && s_Player.pains.Any(p => p.damage == 1f), 20, "every older bot to strike");
            Assert.Equal(new[] { BaseBot.DeathType.Exploded }, test);
            Assert.True(Sounds("oldswarmbot_attack_") > 0);
            Assert.True(s_Player.focus > 0);
            // The exploding bot has removed itself from the scene.
            Assert.False(GameObject.Find("ExplodingBot(Clone)"));

            // Both group members are killed. After two steps the group has raised OnDeath once and
            // has been destroyed.
            foreach (GameObject o in old) Blow(o, 100);
            Host.Step(); Host.Step();
            Assert.Equal(1, groupDeaths);
            Assert.False(group);
            Assert.Equal(2, Sounds("oldswarmbot_death"));
            Collider core = bots[2].transform.Find("Core").collider;
            // The ray starts 2 units in front of the core and points back at it, giving a hit on
            // the core's collider.
            Assert.True(core.Raycast(new Ray(core.bounds.center + core.transform.forward * 2, -core.transform.forward), out RaycastHit onCore, 5f));
            // A 5-damage shot on the core destroys the older GunBot within one step.
            core.SendMessageUpwards("TakeHitInfo", new HitInfo(onCore, -core.transform.forward, 10f, 5f, s_Player.gameObject));
            Host.Step();
            Assert.False(bots[2]);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void C3_OlderBotsWithUnsetPartsStillFightDieAndStrafe()
        {
            StartGame();
            // the older GunBot, placed inside its attack band (radius 5 ± 1), strafes there: a good part of its
            // moves goes sideways (closing in on the player it would move along its facing)
            Transform gun = Place(new Vector3(0, 0, 10), null, (Scenes.OldGunBotPrefab, new Vector3(-5, 0, 8)))[0].transform;
            Vector3 last = gun.position;
            float sideways = 0, travel = 0;
            for (int i = 0; i < 6 * 60; i++)
            {
                Host.Step();
                // Each step's movement is split. The part along the bot's right vector is added to
                // sideways, the full distance to travel.
                sideways += Mathf.Abs(Vector3.Dot(gun.position - last, gun.right));
                travel += Vector3.Distance(last, gun.position);
                last = gun.position;
            }
            Assert.True(travel > 1 && sideways > travel / 3, "moved " + travel + ", sideways " + sideways);

            // Clears the test bot's sound prefabs on the prefab itself, before placing, so the
            // placed copy runs with those parts unset.
            var testBot = Scenes.TestBotPrefab.GetComponent<Swarmbot_old>();
            testBot.sndNormalPrefab = testBot.sndRagePrefab = testBot.sndExplodePrefab = null;
            GameObject[] bots = Place(new Vector3(0, 0, 10), ImpactEffects,
                (Scenes.TestBotPrefab, new Vector3(-3, 0, 14)), (Scenes.OldSwarmBotPrefab, new Vector3(3, 0, 13)), (Scenes.OldSwarmBotPrefab, new Vector3(0, 0, 40)),
                (Scenes.ExplodingBotPrefab, new Vector3(0, 0, 25)));
            var charged = bots[1].GetComponent<SwarmBot_old3>();
            // Starts this older swarm bot already charged and with no botCenter.
            charged.bEMPCharged = true;
            charged.botCenter = null;
            var test = Deaths(bots[0]);
            var old = new List<BaseBot_old.DeathType>();
            // Collects the older death types for bots 1 and 2 in the order they die. The shot one
            // comes first, the charged one second.
            foreach (int i in new[] { 1, 2 }) bots[i].GetComponent<BaseBot_old>().OnDeath += (b, by, t) => old.Add(t);

            // a shot head comes off and flies
            Shoot(bots[3].transform.Find("Head").collider.bounds.center);
            // The shot leaves a separate Head(Clone) object, which must move more than 0.2 in the
            // next second.
            GameObject head = GameObject.Find("Head(Clone)");
            Assert.True(head);
            Vector3 from = head.transform.position;
            Wait(1);
            Assert.True(Vector3.Distance(from, head.transform.position) > 0.2f, "head from " + from + " at " + head.transform.position);

            // a killing hit on the controller of a bot placed in the level
            CharacterController cc = bots[2].GetComponent<CharacterController>();
            // The ray starts 2 units behind the controller's centre and points along +z, so onRoot
            // lies on the controller itself.
            Assert.True(cc.Raycast(new Ray(cc.bounds.center - Vector3.forward * 2, Vector3.forward), out RaycastHit onRoot, 5f));
            bots[2].SendMessage("TakeHitInfo", new HitInfo(onRoot, Vector3.forward, 10f, 100f, s_Player.gameObject));
            Assert.Equal(new[] { BaseBot_old.DeathType.Shot }, old);

            // Waits for the charged bot's death. Its pulse also takes the nearby test bot, which
            // dies as Exploded.
            RunUntil(() => old.Count == 2, 10, "the charged bot to pulse");
            Assert.Equal(new[] { BaseBot.DeathType.Exploded }, test);
            Assert.Equal(BaseBot_old.DeathType.Exploded, old[1]);
            // The player takes exactly one hit of 10 and one of 90 over the whole test.
            Assert.Equal(1, s_Player.pains.Count(p => p.damage == 10f));
            Assert.Equal(1, s_Player.pains.Count(p => p.damage == 90f));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void C3_AnOlderBotGivenThePlayerLeavesItAloneWhenDead()
        {
            StartGame();
            Application.LoadLevel("Arena");
            Host.Step();
            GameObject player = GameObject.FindWithTag("Player");
            // Placed 1.5 units from the Arena's tagged player along +z.
            SwarmBot_old3 given = Scenes.PlaceBot(Scenes.OldSwarmBotPrefab, null, player.transform.position + new Vector3(0, 0, 1.5f)).GetComponent<SwarmBot_old3>();
            given.player = player.transform;
            // The strike count is taken after the killing damage, so only strikes on a dead player
            // would change it.
            player.SendMessage("TakePain", 1000f);
            int strikes = Sounds("oldswarmbot_attack_");
            Wait(3);
            Assert.Equal(strikes, Sounds("oldswarmbot_attack_"));
            Assert.Empty(Host.Errors);
        }

        /// <summary>The impact effects the older bots' explosions take their particles from.</summary>
        static void ImpactEffects(Transform level)
        {
            GameObject fx = Content.Obj("Impact");
            Content.Add<CombinedParticleEmitters>(fx);
            // Registers a default impact effect whose particles come from a prefab of fx and whose
            // sound is a one-shot named impact.
            Content.Add<ImpactEffectManager>(Content.Obj("Impact Effects", level), m => m.defaultImpactEffect = new ImpactEffectManager.ImpactEffect
            {
                combinedParticleEmittersPrefab = Content.Prefab(fx).GetComponent<CombinedParticleEmitters>(), audioEventPrefab = Content.OneShot("impact"),
            });
        }

        [Fact]
        public void C4_SwarmManagerAndFactorySpawnUntilTheFactoryIsRepaired()
        {
            SwarmFactory factory = null;
            StartGame();
            Place(new Vector3(0, 0, 10), l =>
            {
                // Two spawn points: at z 13, 3 units from the player, and at z 50.
                foreach (float z in new[] { 13f, 50f }) Content.Add<SpawnPoint>(Content.Obj("Spawn Point", l, new Vector3(0, 0, z)));
                Content.Add<SwarmManager>(Content.Obj("SwarmManager", l), m => { m.spawnPrefab = Scenes.SwarmBotPrefab; m.spawnFrequency = 4; m.spawnMaxFrequency = 4; });
                // The factory is a 3 by 2 by 3 trigger at (-6, 1, 20). Its child light is what the
                // repair check reads, and the factory spawns older GunBots.
                GameObject f = Content.Trigger("SwarmFactory", l, new Vector3(-6, 1, 20), new Vector3(3, 2, 3));
                Content.Add<Light>(Content.Obj("Factory Light", f.transform));
                factory = Content.Add<SwarmFactory>(f, s => { s.spawnPrefab = Scenes.OldGunBotPrefab; s.spawnDelay = 3; s.breachSpeed = 10; s.regainSpeed = 20; });
            });
            // Counts live objects by exact name. PlayerTo moves the player, then waits.
            int Spawned(string name) { return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name == name); }
            void PlayerTo(float x, float z, float wait) { s_Player.transform.position = new Vector3(x, 0, z); Wait(wait); }
            Wait(4.5f);
            Assert.Equal(1, Spawned("SwarmBot(Clone)"));
            // The one spawned swarm bot stands at the z 50 point, not the one at z 13.
            Assert.True(GameObject.Find("SwarmBot(Clone)").transform.position.z > 45);
            Assert.Equal(1, Spawned("GunBot (old)(Clone)"));

            PlayerTo(-6, 20, 2);      // repairing: no spawn
            PlayerTo(0, 10, 4);       // left early: the breach decays to the breach point, then spawning resumes
            // Four seconds after leaving, there is still only one GunBot; 2.5 s later there is a
            // second.
            Assert.Equal(1, Spawned("GunBot (old)(Clone)"));
            Wait(2.5f);
            Assert.Equal(2, Spawned("GunBot (old)(Clone)"));

            PlayerTo(-6, 20, 6);      // repaired in full: idle for good
            // A full repair turns the factory's light green. No further GunBot appears over the
            // next 8 s with the player away.
            Assert.Equal(Color.green, factory.GetComponentInChildren<Light>().color);
            PlayerTo(0, 10, 8);
            Assert.Equal(2, Spawned("GunBot (old)(Clone)"));
        }

        [Fact]
        public void UpgradesFollowTheDifficultyAndCorpsesAreCulled()
        {
            StartGame();
            Application.LoadLevel("Arena");
            Host.Step();
            var made = new List<SwarmBot>();
            // Sets the difficulty before each placement, because the bot takes its upgrades when
            // placed. Bots are put in a row at z 59: the first at x -7, then -5, then -3.
            SwarmBot Spawn(GameObject prefab, GameManager.Difficulty d)
            {
                GameManager.instance.CurDifficulty = d;
                SwarmBot s = Scenes.PlaceBot(prefab, null, new Vector3(-7 + 2 * made.Count, 0, 59)).GetComponent<SwarmBot>();
                made.Add(s);
                return s;
            }
            SwarmBot easy = Spawn(Scenes.SwarmBotPrefab, GameManager.Difficulty.Easy), hard = Spawn(Scenes.SwarmBotPrefab, GameManager.Difficulty.Hard);
            SwarmBot emp = Spawn(Scenes.EmpBotPrefab, GameManager.Difficulty.Hard);
            // Easy, Hard and EMP-on-Hard values for health, melee damage and speeds, plus the EMP
            // bot's damage and radius.
            Assert.Equal((10f, 3f, 1f, 3f), (easy.health, easy.meleeDamage, easy.normalSpeed, easy.rageSpeed));
            Assert.Equal((20f, 7f, 2f, 5f), (hard.health, hard.meleeDamage, hard.normalSpeed, hard.rageSpeed));
            Assert.Equal((40f, 10f, 1f), (emp.EMPDamage, emp.empRadius, emp.normalSpeed));

            // Lowers the corpse limit to 1 in every quality setting, whatever the current one is.
            foreach (GameManager.GMQualitySetting q in GameManager.instance.quality) q.MaxBotCorpses = 1;
            // Kills the bots one per step, in creation order.
            foreach (SwarmBot s in made) { Blow(s.gameObject, 100); Host.Step(); }
            // Destroyed bots compare false. The wait ends when one corpse is left, and that must
            // be the EMP bot, the last killed.
            RunUntil(() => made.Count(s => s) == 1, 30, "the corpses to be culled");
            Assert.True(emp);
        }
    }
}
