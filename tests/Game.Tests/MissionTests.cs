/*
 * Plays each mission kind from the Intro into its level and checks doors, waypoints, spoken lines
 * in AudioSource.Log, HUD progress and bot counts as the mission advances. OpenMission brings the
 * player into a running level with the f9 and f11 cheats pressed. Walk moves the player in a
 * transform's local space, and Shoot and KillAll deliver hits the way the weapon's ray would, by
 * sending TakeHitInfo upwards from a bot's collider. RunsToItsEnd holds the shared ending checks.
 * One test also starts a local user data server and checks the statistics requests it receives.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Each mission kind played to its end in its level of the sequence, the bots killed as the weapon kills them.</summary>
    public class MissionTests : TestHost
    {
        /// <summary>
        /// Only the statistics test creates a server, and Dispose releases it, when present, before
        /// the base teardown.
        /// </summary>
        UserDataServer.Server server;

        public override void Dispose()
        {
            server?.Dispose();
            base.Dispose();
        }

        static GameObject Player { get { return GameObject.FindWithTag("Player"); } }

        /// <summary>Plays from the intro into the level (as its checkpoint is reached through the menu), god mode on.</summary>
        static Transform OpenMission(string scene)
        {
            Host.LoadLevel("Intro");
            Wait(0.5f);
            Press("space"); Press("space");
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 8, "the hub");
            // The level is loaded by its position in levelSequence, found by name; a name missing
            // from the sequence yields an index of -1.
            LevelManager.instance.LoadLevelIndex(System.Array.FindIndex(LevelManager.instance.levelSequence, l => l.levelName == scene));
            RunUntil(() => Application.loadedLevelName == scene && GameManager.instance.CurrentState == GameManager.State.Running, 8, scene);
            // The same f9 then f11 pair turns CheatManager.GodMode on in the player tests.
            Press("f9"); Press("f11");
            return GameObject.Find("Level " + scene).transform;
        }

        static void Walk(Transform level, Vector3 local)
        {
            // The local point is converted to world space, so the same offset can be used inside
            // the level or inside an area. Two steps then run before the caller asserts.
            Player.transform.position = level.TransformPoint(local);
            Host.Step(); Host.Step();
        }

        static BaseBot[] LiveBots() { return Host.Behaviours<BaseBot>().Where(b => b.health > 0).ToArray(); }

        /// <summary>A shot at the bot's part, as the weapon casts it: TakeHitInfo upwards from what the ray hits.</summary>
        static void Shoot(BaseBot bot, bool head = false)
        {
            // This picks a collider with a positive modifier. The ordering key puts head parts
            // first when head is true and non-head parts first otherwise. First throws if no part
            // qualifies.
            Collider part = bot.hitModifiers.Where(h => h.modifier > 0).OrderBy(h => head == (h.bodyPart == BaseBot.HitModifier.BodyPart.Head) ? 0 : 1).First().collider;
            // The ray starts 1.5 units along the bot's forward axis and points back at the part's
            // centre, so the raycast within 5 units must hit that same collider.
            Vector3 at = part.bounds.center, from = at + bot.transform.forward * 1.5f;
            Assert.True(part.Raycast(new Ray(from, at - from), out RaycastHit hit, 5f));
            part.SendMessageUpwards("TakeHitInfo", new HitInfo(hit, at - from, 10f, 1000f, Player), SendMessageOptions.DontRequireReceiver);
        }

        static void KillAll(bool head = false)
        {
            // The live bots are copied to an array before the loop, so bots killed by these shots
            // do not alter what is iterated; one step follows the volley.
            foreach (BaseBot b in LiveBots()) Shoot(b, head);
            Host.Step();
        }

        static void RunsToItsEnd(Transform level, string next)
        {
            // The next level counts as present only once its root object named "Level " plus the
            // name exists in the scene.
            RunUntil(() => GameObject.Find("Level " + next), 30, "the next level to stream in");
            Door exit = level.Find("Exit Door").GetComponent<Door>();
            RunUntil(() => exit.IsOpen, 3, "the exit door to open");
            Assert.Contains(exit.transform, WaypointManager.instance.waypoints);
            Assert.Contains(AudioSource.Log, l => l.Contains("barry_debrief"));
            Assert.Contains(AudioSource.Log, l => l.Contains("sara_goto_exit_door"));
        }

        class StartCounter : MonoBehaviour
        {
            public int count;
            /// <summary>
            /// Counts the StartMission messages the level root receives.
            /// </summary>
            void StartMission() { count++; }
        }

        [Fact]
        public void C9_KillRoomsOneAfterAnotherThenTheLastDoorAtTheEnd()
        {
            StartGame();
            Transform level = OpenMission("Tutorial");
            StartCounter starts = level.gameObject.AddComponent<StartCounter>();
            Walk(level, new Vector3(0, 0, 5));
            Assert.Contains(AudioSource.Log, l => l.Contains("sara_start_mission"));
            // Walking to z 5, back to 3 and on to 5 again must leave the start count at 1, so the
            // mission starts only the first time.
            Walk(level, new Vector3(0, 0, 3));
            Walk(level, new Vector3(0, 0, 5));
            Assert.Equal(1, starts.count);
            for (int room = 1; room <= 3; room++)
            {
                Door door = level.Find("Kill Room " + room + " Door").GetComponent<Door>();
                Assert.Contains(level.Find("Kill Room " + room + " Waypoint"), WaypointManager.instance.waypoints);
                // Each room is entered at z = 9 + 10 × (room − 1), so at 9, 19 and 29. No bot may
                // exist 1.4 seconds later, and then room 1 must hold one bot and rooms 2 and 3 two
                // each.
                Walk(level, new Vector3(0, 0, 9 + 10 * (room - 1)));
                Wait(1.4f);
                Assert.Empty(LiveBots());
                RunUntil(() => LiveBots().Length == (room == 1 ? 1 : 2), 4, "room " + room + "'s bots");
                Assert.Contains(AudioSource.Log, l => l.Contains("sara_kill_room_" + room));
                // Each room's door must be closed while its bots live. Rooms 1 and 2 must open
                // after the kill, but room 3's door is checked open only after the level's ending.
                Assert.True(door.IsClosed, "room " + room + " door closed");
                KillAll();
                if (room < 3) RunUntil(() => door.IsOpen, 5, "room " + room + "'s door");
            }
            RunsToItsEnd(level, "Waypoints");
            RunUntil(() => level.Find("Kill Room 3 Door").GetComponent<Door>().IsOpen, 2, "the last room's door");
        }

        [Fact]
        public void C5_C7_WavesCountKillsCommentHeadshotsAndEndWithTheDebriefAndTheNextLevel()
        {
            // Binding port 0 makes the listener take a free loopback port, which is read back and
            // released so the user data server can be started on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new UserDataServer.Server(port, TextWriter.Null);
            // The page url points the game at the local server. The m after & matches the second
            // field of the GameStat requests checked at the end.
            Application.SetWebPage("http://127.0.0.1:" + port + "/game/runningman.unity3d?127.0.0.1:" + port + "&m");
            StartGame();
            RunUntil(() => GameObject.Find("Loader Click To Start"), 5, "the bundle");
            Transform level = OpenMission("Waves");
            Door exit = level.Find("Exit Door").GetComponent<Door>();
            Walk(level, new Vector3(0, 0, 5));
            // No bot may exist 4.5 seconds after the start, and the one-bot first wave must appear
            // within the following second.
            Wait(4.5f);
            Assert.Empty(LiveBots());
            RunUntil(() => LiveBots().Length == 1, 1, "the first wave");
            Assert.Contains(AudioSource.Log, l => l.Contains("music_combat"));
            KillAll(true);
            RunUntil(() => AudioSource.Log.Any(l => l.Contains("sara_next_wave")), 6, "the next wave line");
            Assert.Contains(AudioSource.Log, l => l.Contains("barry_comment"));
            Wait(3.5f);
            Assert.Empty(LiveBots());
            RunUntil(() => LiveBots().Length == 2, 1, "the second wave");
            KillAll();
            RunUntil(() => AudioSource.Log.Any(l => l.Contains("sara_final_wave")), 6, "the final wave line");
            RunUntil(() => LiveBots().Length == 1, 6, "the final wave");
            Assert.IsType<GunBot>(LiveBots()[0]);
            KillAll();
            Assert.True(exit.IsClosed);
            RunsToItsEnd(level, "Capture");
            // The kills are one headshot in the first wave, two body shots in the second and one
            // body shot on the final GunBot. That gives one HeadShot request and three Shot
            // requests.
            Assert.Contains("GameStat,m,botkill,HeadShot", server.Requests);
            Assert.Equal(3, server.Requests.Count(r => r == "GameStat,m,botkill,Shot"));
        }

        [Fact]
        public void AKillSpreeOfHeadshotsIsCommentedRightAfterTheHeadshotComment()
        {
            StartGame();
            Transform level = OpenMission("Waves");
            // A spree of 2 kills within 60 seconds makes the two headshots of the second wave a
            // spree.
            foreach (Mission m in level.GetComponents<Mission>()) { m.killSpreeCount = 2; m.killSpreeTimeWindow = 60f; }
            Walk(level, new Vector3(0, 0, 5));
            RunUntil(() => LiveBots().Length == 1, 6, "the first wave");
            KillAll(true);
            // Even with at least 60 seconds required between comments, the last assertion demands
            // a further barry_comment within 4 seconds of the second volley.
            SgtBarryManager.instance.minTimeBetweenComments = 60f;
            RunUntil(() => LiveBots().Length == 2, 15, "the second wave");
            int comments = AudioSource.Log.Count(l => l.Contains("barry_comment"));
            Assert.NotEqual(0, comments);
            KillAll(true);
            RunUntil(() => AudioSource.Log.Count(l => l.Contains("barry_comment")) > comments, 4, "the kill spree comment");
        }

        [Fact]
        public void C6_WaypointsAreVisitedTheWavesUnlockAndKilledBotsRespawn()
        {
            StartGame();
            Transform level = OpenMission("Waypoints");
            HUDManager hud = Player.GetComponent<HUDManager>();
            Walk(level, new Vector3(0, 0, 5));
            Host.Step();
            Assert.True(hud.hudMissionProgress.enabled);
            RunUntil(() => LiveBots().Length == 1, 1, "the first bot");
            // The newest entry in WaypointManager.waypoints is taken as the point to reach next.
            Transform first = WaypointManager.instance.waypoints.Last();
            Assert.StartsWith("Patrol Point", first.name);
            Assert.Equal(0f, hud.hudMissionProgress.progress);

            KillAll();
            Wait(3.5f);
            Assert.Empty(LiveBots());
            // A killed bot is replaced: none may be alive 3.5 seconds after the kill, and one must
            // appear within the next second.
            RunUntil(() => LiveBots().Length == 1, 1, "the respawn after the kill");

            Transform last = first;
            for (int cleared = 1; cleared <= 3; cleared++)
            {
                Walk(last, Vector3.zero);
                Transform next = WaypointManager.instance.waypoints.Last();
                Assert.NotSame(last, next);
                // Each waypoint reached adds a quarter to progress, giving 0.25, 0.5 and 0.75.
                // Each new waypoint except the one after the third must lie at least 15 units from
                // the last.
                Assert.True(Vector3.Distance(last.position, next.position) >= 15f || cleared == 3, "the next waypoint is far away");
                Assert.Equal(cleared / 4f, hud.hudMissionProgress.progress, 3);
                last = next;
            }
            Assert.Contains(AudioSource.Log, l => l.Contains("sara_waypoint_final"));
            // Two waypoints cleared: the next kill brings the second wave's two bots.
            KillAll();
            Wait(4.2f);
            Assert.Equal(2, LiveBots().Length);
            Walk(last, Vector3.zero);
            RunsToItsEnd(level, "Waves");
        }

        [Fact]
        public void C8_AreasAreCapturedStandingInThemWhileBotsAndBotGroupsCome()
        {
            StartGame();
            Transform level = OpenMission("Capture");
            HUDManager hud = Player.GetComponent<HUDManager>();
            Transform area1 = level.Find("Area 1"), area2 = level.Find("Area 2");
            Walk(level, new Vector3(0, 0, 5));
            Host.Step();
            // At the start the Area 1 waypoint is the only one whose name begins with Area, and
            // standing in Area 2 must not turn the capture bar on.
            Assert.Equal(new[] { level.Find("Area 1 Waypoint") }, WaypointManager.instance.waypoints.Where(w => w.name.StartsWith("Area")).ToArray());
            Walk(area2, Vector3.zero);
            Wait(1f);
            Assert.False(hud.hudMissionProgress.enabled);

            Walk(area1, Vector3.zero);
            Assert.Contains(AudioSource.Log, l => l.Contains("sara_defend_this_area"));
            Wait(4f);
            float inside = hud.hudMissionProgress.progress;
            // Four seconds inside give about 0.4, roughly 0.1 a second. Two seconds outside must
            // then take off about 0.1, roughly 0.05 a second.
            Assert.InRange(inside, 0.38f, 0.42f);
            Assert.True(LiveBots().Length > 0);
            Walk(level, new Vector3(0, 0, 30));
            Wait(2f);
            Assert.InRange(hud.hudMissionProgress.progress, inside - 0.12f, inside - 0.08f);
            // After nine more seconds away the return line must have played. Back in Area 1, the
            // area must be secured within 12 seconds, followed by the choose-next line and Area
            // 2's waypoint.
            Wait(9f);
            Assert.Contains(AudioSource.Log, l => l.Contains("sara_return_to_area"));
            Walk(area1, Vector3.zero);
            RunUntil(() => AudioSource.Log.Any(l => l.Contains("sara_area_secured")), 12, "area 1 to be secured");
            RunUntil(() => AudioSource.Log.Any(l => l.Contains("sara_choose_next_area")), 5, "the choose-next line");
            Assert.Contains(level.Find("Area 2 Waypoint"), WaypointManager.instance.waypoints);

            KillAll();
            Walk(area2, Vector3.zero);
            RunUntil(() => Host.Behaviours<BotGroup>().Any(), 5, "a bot group");
            RunsToItsEnd(level, "Hub");
        }

        [Fact]
        public void C8_WithoutTheAreaSecuredLineTheNextAreaCanStillBeTaken()
        {
            StartGame();
            Transform level = OpenMission("Capture");
            // With the secured line set to null, the capture bar switching off is the only sign
            // that Area 1 is taken, and Area 2 must still begin its capture.
            foreach (CaptureMission m in level.GetComponents<CaptureMission>()) m.saraAreaSecured = null;
            HUDManager hud = Player.GetComponent<HUDManager>();
            Walk(level, new Vector3(0, 0, 5));
            Walk(level.Find("Area 1"), Vector3.zero);
            Assert.True(hud.hudMissionProgress.enabled);
            RunUntil(() => !hud.hudMissionProgress.enabled, 12, "area 1 to be captured");
            Walk(level.Find("Area 2"), Vector3.zero);
            RunUntil(() => hud.hudMissionProgress.enabled, 2, "area 2's capture to start");
        }

        [Fact]
        public void EndingShutsTheBotsDownStaggeredAndOnlyOnce()
        {
            StartGame();
            Transform level = OpenMission("Waves");
            Walk(level, new Vector3(0, 0, 5));
            RunUntil(() => LiveBots().Length == 1, 6, "the first wave");
            KillAll();
            RunUntil(() => LiveBots().Length == 2, 12, "the second wave");
            var deaths = new System.Collections.Generic.List<(BaseBot.DeathType type, float time)>();
            foreach (BaseBot b in LiveBots()) b.OnDeath += (bot, by, type) => deaths.Add((type, Time.time));
            // f12 is pressed twice. Both live bots must still die only once each, with
            // DeathType.Other and 0.28 to 0.32 seconds apart, and sara_end_mission must be logged
            // exactly once.
            Press("f12");
            Press("f12");
            RunUntil(() => deaths.Count == 2, 2, "the shutdown");
            Assert.All(deaths, d => Assert.Equal(BaseBot.DeathType.Other, d.type));
            Assert.InRange(deaths[1].time - deaths[0].time, 0.28f, 0.32f);
            RunsToItsEnd(level, "Capture");
            Assert.Equal(1, AudioSource.Log.Count(l => l.Contains("sara_end_mission")));
        }

        [Fact]
        public void SpawnPointsAreRatedByDistanceAndSight()
        {
            StartGame();
            Transform level = OpenMission("Waves");
            var mission = level.GetComponents<WaveMission>().First(m => m.enabled);
            // The rating method is non-public, so it is reached by reflection under its name
            // exactly as written and called with 8 and 25 as its two float arguments.
            var rate = typeof(Mission).GetMethod("GetRatedpawnPoints", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Walk(level, new Vector3(0, 0, 5));
            var rated = (SpawnPoint[])rate.Invoke(mission, new object[] { 8f, 25f });
            Assert.Equal(4, rated.Length);
            // From the start the far points (25 away) are past the middle of 8..25; the near ones (13 to 14 away) rate best.
            Assert.True(rated[0].transform.localPosition.z == 18f && rated[1].transform.localPosition.z == 18f);
        }
    }
}
