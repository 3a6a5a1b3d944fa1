// The mission levels of the sequence: each level's Level root holds its mission, one for each
// difficulty (only the one of the current difficulty runs). The mission's exit door is the level's
// exit door: the start trigger closes it (if open), the mission runs, and when it has ended the next
// level streams in and the door opens.
using System;
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        static readonly GameManager.Difficulty[] s_Difficulties = { GameManager.Difficulty.Easy, GameManager.Difficulty.Medium, GameManager.Difficulty.Hard };
        static AudioEvent s_SaraStart, s_SaraEnd, s_SaraExit;

        /// <summary>A mission level: the segment, its start trigger and spawn points, and the mission of each difficulty.</summary>
        static Segment MissionLevel<T>(string name, float startZ, Vector3[] spawnPoints, Action<T, int> set) where T : Mission
        {
            Segment s = LevelSegment(name, 40f);
            EnsureBotDifficulty();
            if (s_SaraStart == null)
            {
                s_SaraStart = OneShot("sara_start_mission", 2f);
                s_SaraEnd = OneShot("sara_end_mission", 2f);
                s_SaraExit = OneShot("sara_goto_exit_door", 1.5f);
            }
            Add<OnTriggerStartMission>(Trigger("Start Mission", s.root, new Vector3(0, 1, startZ), new Vector3(16, 3, 1)));
            foreach (Vector3 p in spawnPoints) Add<SpawnPoint>(Obj("Spawn Point", s.root, p));
            for (int i = 0; i < s_Difficulties.Length; i++)
            {
                int level = i;
                Add<T>(s.root.gameObject, m =>
                {
                    m.difficulty = s_Difficulties[level];
                    m.exitDoor = s.exit;
                    m.saraStartMissionPrefab = s_SaraStart;
                    m.saraEndMissionPrefab = s_SaraEnd;
                    m.saraGotoExitDoorPrefab = s_SaraExit;
                    set(m, level);
                });
            }
            return s;
        }

        static PlayerInsideTrigger Zone(string name, Transform parent, Vector3 position, Vector3 size)
        {
            return Add<PlayerInsideTrigger>(Trigger(name, parent, position, size));
        }

        static GameObject[] Bots(params GameObject[] prefabs) { return prefabs; }

        /// <summary>Kill rooms one after another: entering a room spawns its bots, clearing it opens its door.</summary>
        static void Tutorial()
        {
            Transform root = null;
            var rooms = new TutorialMission.KillRoom[3];
            Segment s = MissionLevel<TutorialMission>("Tutorial", 5f, new[] { new Vector3(-5, 0, 15), new Vector3(5, 0, 25), new Vector3(0, 0, 34) }, (m, level) =>
            {
                m.killRooms = rooms;
                m.pauseBetweenWaves = 3;
            });
            root = s.root;
            GameObject[][] bots =
            {
                Bots(SwarmBotPrefab),
                Bots(SwarmBotPrefab, SwarmBotPrefab),
                Bots(SwarmBotPrefab, EmpBotPrefab),
            };
            for (int i = 0; i < rooms.Length; i++)
            {
                float z = 9 + 10 * i;
                rooms[i] = new TutorialMission.KillRoom
                {
                    startTrigger = Zone("Kill Room " + (i + 1), root, new Vector3(0, 1, z), new Vector3(16, 3, 2)),
                    waypoint = Obj("Kill Room " + (i + 1) + " Waypoint", root, new Vector3(0, 1, z)).transform,
                    soundBeforeSpawn = OneShot("sara_kill_room_" + (i + 1), 1.5f),
                    soundAfterSpawn = OneShot("sara_room_cleared", 1.5f),
                    exitDoor = Door("Kill Room " + (i + 1) + " Door", root, new Vector3(0, 0, z + 8), false, 10f),
                    bots = bots[i],
                };
            }
        }

        /// <summary>Patrol: reach the waypoints in the order the mission picks, bots respawning as they are killed.</summary>
        static void Waypoints()
        {
            Transform root = null;
            var points = new PlayerInsideTrigger[4];
            Segment s = MissionLevel<WaypointMission>("Waypoints", 5f, new[] { new Vector3(-6, 0, 20), new Vector3(6, 0, 20), new Vector3(0, 0, 36) }, (m, level) =>
            {
                m.waypoints = points;
                m.minDistToNextWaypoint = 15f;
                m.minTimeBeforeNextSpawn = 4f;
                m.waves = new[]
                {
                    new WaypointMission.WaveDef { prefabs = Bots(SwarmBotPrefab), numWaypointsCleared = 0 },
                    new WaypointMission.WaveDef { prefabs = level == 0 ? Bots(SwarmBotPrefab, SwarmBotPrefab) : Bots(SwarmBotPrefab, EmpBotPrefab, SwarmBotPrefab), numWaypointsCleared = 2 },
                };
                m.saraWayPointReachedProceedNext = OneShot("sara_waypoint_next", 1.5f);
                m.saraWayPointReachedProceedFinal = OneShot("sara_waypoint_final", 1.5f);
            });
            root = s.root;
            Vector3[] at = { new Vector3(-5, 1, 12), new Vector3(5, 1, 30), new Vector3(-5, 1, 33), new Vector3(5, 1, 14) };
            for (int i = 0; i < points.Length; i++) points[i] = Zone("Patrol Point " + (i + 1), root, at[i], new Vector3(3, 3, 3));
        }

        /// <summary>Holdout: waves of bots at the spawn points rated by distance, a pause and Sara's line between waves.</summary>
        static void Waves()
        {
            Transform[] patrol = null;
            Segment s = MissionLevel<WaveMission>("Waves", 5f, new[] { new Vector3(-6, 0, 30), new Vector3(6, 0, 30), new Vector3(-6, 0, 18), new Vector3(6, 0, 18) }, (m, level) =>
            {
                m.waves = new[]
                {
                    new WaveMission.Wave { bots = Bots(SwarmBotPrefab), minSpawnDistance = 8, maxSpawnDistance = 25 },
                    new WaveMission.Wave { bots = Bots(SwarmBotPrefab, SwarmBotPrefab), minSpawnDistance = 8, maxSpawnDistance = 25 },
                    new WaveMission.Wave { bots = level == 0 ? Bots(GunBotPrefab) : Bots(GunBotPrefab, EmpBotPrefab), minSpawnDistance = 8, maxSpawnDistance = 25 },
                };
                m.patrolPositions = patrol;
                m.pauseBetweenWaves = 4;
                m.saraNextWavePrefab = OneShot("sara_next_wave", 1.5f);
                m.saraFinalWavePrefab = OneShot("sara_final_wave", 1.5f);
            });
            patrol = new[] { Obj("Patrol A", s.root, new Vector3(-3, 0, 15)).transform, Obj("Patrol B", s.root, new Vector3(3, 0, 15)).transform };
            foreach (WaveMission m in s.root.GetComponents<WaveMission>()) m.patrolPositions = patrol;
        }

        /// <summary>Take the yard: stand in each area until it is captured, while bots and bot groups come for the player.</summary>
        static void Capture()
        {
            var areas = new CaptureMission.CaptureArea[2];
            GameObject group = Obj("BotGroup");
            Add<BotGroup>(group);
            PlaceBot(OldSwarmBotPrefab, group.transform, new Vector3(-1, 0, 0));
            PlaceBot(OldSwarmBotPrefab, group.transform, new Vector3(1, 0, 0));
            GameObject groupPrefab = Prefab(group);
            Segment s = MissionLevel<CaptureMission>("Capture", 5f, new[] { new Vector3(-6, 0, 34), new Vector3(6, 0, 34), new Vector3(0, 0, 8) }, (m, level) =>
            {
                m.captureAreas = areas;
                m.captureTime = 10f;
                m.botWaves = new[]
                {
                    new CaptureMission.BotWave { bots = Bots(SwarmBotPrefab), maxBotsAlive = 2, firstWaveTime = 2, waveFrequency = 6, maxSpawnDistance = 30 },
                    new CaptureMission.BotWave { bots = Bots(groupPrefab), maxBotsAlive = 2 + level, firstWaveTime = 2, waveFrequency = 6, maxSpawnDistance = 30 },
                };
                m.saraAreaSecured = OneShot("sara_area_secured", 1.5f);
                m.saraChooseNextArea = OneShot("sara_choose_next_area", 1.5f);
                m.saraReturnToArea = OneShot("sara_return_to_area", 1.5f);
            });
            // past the exit door, where the sequence wraps around to the Hub: the outro over the radio
            Add<OnTriggerPlayOutro>(Trigger("Play Outro", s.root, new Vector3(0, 1, 41), new Vector3(16, 3, 1)), t => t.outroPrefab = OneShot("outro_radio", 3f));
            Vector3[] at = { new Vector3(-4, 1, 16), new Vector3(4, 1, 28) };
            for (int i = 0; i < areas.Length; i++)
                areas[i] = new CaptureMission.CaptureArea
                {
                    startTrigger = Zone("Area " + (i + 1) + " Start", s.root, at[i], new Vector3(2, 3, 2)),
                    captureTrigger = Zone("Area " + (i + 1), s.root, at[i], new Vector3(6, 3, 6)),
                    waypoint = Obj("Area " + (i + 1) + " Waypoint", s.root, at[i]).transform,
                };
        }
    }
}
