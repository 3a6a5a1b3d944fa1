// The level scenes of the sequence. Each level is a segment along its local z axis: it is entered
// through its entry door at z = 0 and left through its exit door at z = length, where the next level
// is streamed in and aligned.
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        /// <summary>The parts every level segment has.</summary>
        public sealed class Segment
        {
            public Transform root;
            public Level level;
            public Door entry, exit;
        }

        static AudioEvent s_DoorOpen, s_DoorClose;

        /// <summary>A door that opens by playing its clip forward and closes by playing it backward; its panel blocks the way while closed.</summary>
        public static Door Door(string name, Transform parent, Vector3 position, bool open, float width = 6f)
        {
            if (s_DoorOpen == null) { s_DoorOpen = OneShot("door_open"); s_DoorClose = OneShot("door_close"); }
            GameObject go = Obj(name, parent, position);
            var clip = new AnimationClip { name = "door_open", length = 1f };
            Animation anim = Add<Animation>(go, a => { a.AddClip(clip, clip.name); a.clip = clip; });
            GameObject panel = Box(name + " Panel", go.transform, new Vector3(0, 2, 0), new Vector3(width, 4, 0.5f));
            return Add<Door>(go, d =>
            {
                d.doorAnimation = anim; d.doorCollider = panel.collider; d.animName = clip.name; d.defaultOpen = open;
                d.doorOpenPrefab = s_DoorOpen; d.doorClosePrefab = s_DoorClose;
            });
        }

        /// <summary>
        /// A level's root with its floor, its checkpoint, the entry door (open, it closes behind the
        /// player and the levels before are purged then) and the closed exit door.
        /// </summary>
        public static Segment LevelSegment(string name, float length = 40f, bool checkpoint = true)
        {
            Spawner(LevelManagersPrefab);
            var s = new Segment();
            GameObject root = Obj("Level " + name);
            s.root = root.transform;
            s.level = Add<Level>(root, l =>
            {
                l.onEnterAlignment = Obj("Enter", root.transform).transform;
                l.onExitAlignment = Obj("Exit", root.transform, new Vector3(0, 0, length)).transform;
                l.KillVolumeSize = new Vector3(200, 50, 200);
            });
            Box("Floor", s.root, new Vector3(0, -0.5f, length / 2), new Vector3(16, 1, length + 4));
            Box("Wall Left", s.root, new Vector3(-8.5f, 2, length / 2), new Vector3(1, 4, length + 4));
            Box("Wall Right", s.root, new Vector3(8.5f, 2, length / 2), new Vector3(1, 4, length + 4));
            if (checkpoint) Add<PlayerCheckpoint>(Obj("Checkpoint", s.root, new Vector3(0, 1, 1)));

            s.entry = Door("Entry Door", s.root, Vector3.zero, true, 16f);
            s.exit = Door("Exit Door", s.root, new Vector3(0, 0, length), false, 16f);
            Add<OnTriggerCloseDoor>(Trigger("Close Entry", s.root, new Vector3(0, 1, 7), new Vector3(16, 3, 1)), t => t.door = s.entry);
            Add<OnDoorClosedPurgeLevels>(s.entry.gameObject, p => p.door = s.entry);
            return s;
        }

        static string NextScene(string scene)
        {
            int i = System.Array.FindIndex(Sequence, l => l.scene == scene);
            return Sequence[(i + 1) % Sequence.Length].scene;
        }

        /// <summary>The trigger before the exit door that streams in the next level, then opens the door.</summary>
        static void StreamNext(Segment s, float z)
        {
            Add<OnTriggerLoadLevel>(Trigger("Load Next Level", s.root, new Vector3(0, 1, z), new Vector3(16, 3, 1)), t => t.exitDoor = s.exit);
        }

        /// <summary>
        /// The first level: the intro room (IntroOutro opens its door, or plays the outro once the
        /// sequence has looped around), doors and triggers, the access gates in the side rooms, and
        /// the props of the other parts.
        /// </summary>
        static void Hub()
        {
            Segment s = LevelSegment("Hub", 48f);
            Door introDoor = Door("Intro Room Door", s.root, new Vector3(0, 0, 12), false, 15f);
            Add<IntroOutro>(Trigger("Intro Outro", s.root, new Vector3(0, 1, 9), new Vector3(14, 3, 1)), io =>
            {
                io.exitDoor = introDoor;
                io.easyIntroSound = OneShot("sara_intro_easy", 3f);
                io.mediumIntroSound = OneShot("sara_intro_medium", 3f);
                io.hardIntroSound = OneShot("sara_intro_hard", 3f);
                io.easyOutroSound = OneShot("sara_outro_easy", 3f);
                io.mediumOutroSound = OneShot("sara_outro_medium", 3f);
                io.hardOutroSound = OneShot("sara_outro_hard", 3f);
            });

            // Lights that switch on when the player walks in, a target that pops up while the player stands by it.
            GameObject lights = Obj("Hall Lights", s.root, new Vector3(0, 3.5f, 20));
            Add<Light>(lights);
            Add<OnTriggerActivateObject>(Trigger("Switch Lights On", s.root, new Vector3(0, 1, 14), new Vector3(14, 3, 1)), t => t.activateGameObject = lights);
            GameObject popup = Obj("Popup Target", s.root, new Vector3(5, 0, 24));
            var up = new AnimationClip { name = "popup_up", length = 0.5f };
            Add<Animation>(popup, a => { a.AddClip(up, up.name); a.clip = up; a.playAutomatically = false; });
            Add<OnActivatePlayAnim>(popup, p => p.deactivateAnim = new AnimationClip { name = "popup_down", length = 0.5f });
            Add<OnTriggerActivateTarget>(Trigger("Popup Zone", s.root, new Vector3(4, 1, 22), new Vector3(6, 3, 4)), t => t.targets = new[] { popup });

            // A storage room whose door opens while the player stands in front of it.
            Door storage = Door("Storage Door", s.root, new Vector3(-7.5f, 0, 26), false, 3f);
            Add<OnTriggerOpenDoor>(Trigger("Storage Door Zone", s.root, new Vector3(-6, 1, 26), new Vector3(3, 3, 3)), t => t.door = storage);
            Add<PlayerInsideTrigger>(Trigger("Storage Presence", s.root, new Vector3(-6, 1, 26), new Vector3(3, 3, 3)));

            // The access gates: side doors only registered or paying users get through.
            Gate(s, "Registered", UserManager.EUserType.Registered, new Vector3(-6, 1, 34));
            Gate(s, "Paying", UserManager.EUserType.Paying, new Vector3(6, 1, 34));

            // A teleporter pad that puts the player back at the intro room.
            GameObject back = Obj("Teleporter Destination", s.root, new Vector3(0, 1, 16));
            Add<TeleporterScript>(Trigger("Teleporter Pad", s.root, new Vector3(6, 1, 16), new Vector3(2, 3, 2)), t => t.destination = back.transform);

            StreamNext(s, 42f);
            HubWaypoints(s.root);
            HubAudio(s.root);
            HubEffects(s.root);
            HubPlayerProps(s.root);
        }

        static void Gate(Segment s, string kind, UserManager.EUserType access, Vector3 position)
        {
            Door door = Door(kind + " Access Door", s.root, position + new Vector3(position.x > 0 ? 2f : -2f, -1, 0), false, 3f);
            Add<OnTriggerCheckAccessRestriction>(Trigger(kind + " Access Check", s.root, position, new Vector3(3, 3, 3)), g =>
            {
                g.accessDoor = door;
                g.accessType = access;
                g.sndCheckingAccess = OneShot("sara_checking_access", 2f);
                g.sndAccessGranted = OneShot("sara_access_granted", 1.5f);
            });
        }

        /// <summary>A hall between checkpoints: once its entry door has closed, the exit opens when the next level has loaded.</summary>
        static void Corridor()
        {
            Segment s = LevelSegment("Corridor", 30f, false);
            Add<OnDoorClosedLoadLevel>(Obj("Open Exit When Loaded", s.root), o =>
            {
                o.enterDoor = s.entry; o.exitDoor = s.exit;
                o.levelName = NextScene("Corridor");
            });
            StreamNext(s, 12f);
        }
    }
}
