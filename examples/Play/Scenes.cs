// The scenes of the game, built in code with the game's own classes, as the engine would load them
// from the scene files (which are not in the repository).
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        /// <summary>The prefabs the scenes share, built once.</summary>
        public static GameObject ManagersPrefab, LevelManagersPrefab, LevelManagerPrefab, PlayerPrefab;

        /// <summary>The level sequence: scene name, pretty name, checkpoint, mood line.</summary>
        public static readonly (string scene, string pretty, bool checkpoint, bool mood)[] Sequence =
        {
            ("Hub", "Boot Camp", true, true),
            ("Corridor", "Long Hall", false, false),
            ("Tutorial", "Kill Rooms", true, false),
            ("Waypoints", "Patrol", true, true),
            ("Waves", "Holdout", true, false),
            ("Capture", "Take the Yard", true, true),
        };

        // Hooks that the other parts of the start fill (each in its own file Scenes.<Part>.cs).
        static partial void AddAudioManagers(GameObject managers);    // audio: AudioManager, MusicManager, SgtBarryManager, ...
        static partial void AddPlayerAudio(GameObject player);        // audio: the player's footsteps and sounds (called by BuildPlayer)
        static partial void AddBotAudio(GameObject bot);              // audio: a bot's footsteps and sounds (called by BuildBots)
        static partial void BuildPlayer(ref GameObject player);       // player: the player prefab GameManager spawns
        static partial void AddHud(GameObject player);                // HUD: HUDManager and its elements (called by BuildPlayer)
        static partial void BuildBots();                              // bots: the bot prefabs
        static partial void HubAudio(Transform level);                // audio: reverb volumes, room tone, ambient actors
        static partial void HubEffects(Transform level);              // effects: the small behaviours
        static partial void HubPlayerProps(Transform level);          // player/HUD: a target to shoot at, a waypoint chain
        static partial void RegisterPlayerScenes();
        static partial void RegisterBotScenes();

        public static void RegisterAll()
        {
            Host.Build(BuildPrefabs);
            Host.RegisterScene("PreGame", PreGame);
            Host.RegisterScene("Intro", Intro);
            Host.RegisterScene("Hub", Hub);
            Host.RegisterScene("Corridor", Corridor);
            Host.RegisterScene("Tutorial", Tutorial);
            Host.RegisterScene("Waypoints", Waypoints);
            Host.RegisterScene("Waves", Waves);
            Host.RegisterScene("Capture", Capture);
            Host.RegisterScene("MainMenu", MainMenu);
            foreach (GameManager.Difficulty d in new[] { GameManager.Difficulty.Easy, GameManager.Difficulty.Medium, GameManager.Difficulty.Hard })
                Host.RegisterScene("Outro" + d, Outro);
            RegisterPlayerScenes();
            RegisterBotScenes();
        }

        static void BuildPrefabs()
        {
            BuildPlayer(ref PlayerPrefab);
            BuildBots();

            // the effects the player's shots instantiate later, warmed up once as each level starts
            GameObject preCache = Prefab(Obj("PreCache"));
            ImpactEffectManager impacts = PlayerPrefab.GetComponentInChildren<ImpactEffectManager>();
            Add<PreCacheManager>(preCache, p => p.objects = new[]
            {
                PlayerPrefab.GetComponent<IMController>().casingPrefab, impacts.defaultImpactEffect.combinedParticleEmittersPrefab.gameObject,
                impacts.impactEffects[0].impactEffect.combinedParticleEmittersPrefab.gameObject,
            });

            ManagersPrefab = Managers(true, preCache);
            LevelManagersPrefab = Managers(false, preCache);

            LevelManagerPrefab = Prefab(Obj("LevelManager"));
            Add<LevelManager>(LevelManagerPrefab, lm =>
            {
                lm.levelSequence = new LevelDefinition[Sequence.Length];
                for (int i = 0; i < Sequence.Length; i++)
                    lm.levelSequence[i] = new LevelDefinition
                    {
                        levelName = Sequence[i].scene, prettyName = Sequence[i].pretty, isCheckpoint = Sequence[i].checkpoint,
                        playMoodSound = Sequence[i].mood, description = "Training ground " + (i + 1), thumbnail = Tex("thumb_" + Sequence[i].scene, 64, 48),
                    };
                lm.soundCheckpointReached = OneShot("checkpoint_reached");
            });
        }

        /// <summary>The managers that live across scenes: with the intro (the Intro scene's) or without (a level opened directly).</summary>
        static GameObject Managers(bool intro, GameObject preCache)
        {
            GameObject managers = Prefab(Obj(intro ? "Managers" : "Managers (level)"));
            Add<DontDestroyOnLoad>(managers);
            Add<GameManager>(managers, gm =>
            {
                gm.introOnAwake = intro;
                gm.guiSkin = Skin("GameSkin");
                gm.playerPrefab = PlayerPrefab;
                gm.soundIntro = OneShot("intro_voice", 6f);
                gm.soundEasyOutro = OneShot("outro_easy", 5f);
                gm.soundMediumOutro = OneShot("outro_medium", 5f);
                gm.soundHardOutro = OneShot("outro_hard", 5f);
                gm.registeredAccessPrefab = OneShot("sara_register_for_access", 3f);
                gm.payingAccessPrefab = OneShot("sara_buy_for_access", 3f);
                gm.texRegisteredAccess = Tex("access_registered", 512, 256);
                gm.texPayingAccess = Tex("access_paying", 512, 256);
                gm.preCachePrefab = preCache;
                gm.delayCutsceneAnimation = 1f;
            });
            Add<CheatManager>(managers);
            Add<TimeManager>(managers);
            Add<GUIConsole>(managers, c => { c.guiSkin = Skin("ConsoleSkin"); c.display = true; });
            AddWaypointManager(managers);
            AddAudioManagers(managers);
            return managers;
        }

        static GameObject Camera(string tag = "MainCamera")
        {
            GameObject cam = Obj("Main Camera", null, new Vector3(0, 1, -10));
            cam.tag = tag;
            Add<Camera>(cam);
            Add<AudioListener>(cam);
            return cam;
        }

        /// <summary>The loader: streams the main bundle with a progress bar, tips and the sound and fullscreen icons.</summary>
        static void PreGame()
        {
            Camera();
            // The level manager is there before the user data arrives (UserManager restores progress into it).
            Add<GlobalManager>(Obj("GlobalManager"), g => { g.levelManagerPrefab = LevelManagerPrefab; g.spawnManagers = false; });
            Add<UserManager>(Obj("UserManager"));
            Add<StreamAdditiveSceneManager>(Obj("StreamAdditiveSceneManager"));

            GameObject soundscape = Obj("Soundscape");
            foreach (string name in new[] { "ambience_wind", "ambience_hum" })
            {
                AudioEvent e = Sound(name, soundscape.transform, Clip(name, 8f));
                e.playOnAwake = true; e.loop = true; e.volumeStartZero = true; e.fadeInTime = 2f;
            }
            AudioEvent music = Sound("Music", null, Clip("loader_music", 30f));
            music.playOnAwake = true; music.loop = true; music.fadeOutTime = 2f;

            GameObject center = Obj("Loader Center");
            Add<ActivateChildrenOnMessage>(center);
            Add<MeshRenderer>(Obj("Loader Click To Start", center.transform));

            GameObject bar = Obj("Loader Progress Bar", null, new Vector3(0, -2, 0));
            Add<MeshRenderer>(bar);
            Add<ResizeChildrenOnMessage>(bar);

            GameObject loader = Obj("PreGame");
            Add<PreGame>(loader, p =>
            {
                p.guiSkin = Skin("LoaderSkin");
                p.progressbarForeground = Tex("progressbar_foreground", 256, 16);
                p.progressbarBackground = Tex("progressbar_background", 256, 16);
                p.soundOn = Tex("icon_sound_on", 64, 64);
                p.soundOff = Tex("icon_sound_off", 64, 64);
                p.fullscreenOn = Tex("icon_fullscreen_on", 64, 64);
                p.fullscreenOff = Tex("icon_fullscreen_off", 64, 64);
                p.fadeTexture = Tex("fade_black", 4, 4);
                p.soundScapeRoot = soundscape;
                p.music = music;
            });
            Add<PreGameTooltip>(loader, t =>
            {
                t.tips = new[]
                {
                    "Move with W A S D, look with the mouse.",
                    "Hold SHIFT to sprint, C to crouch.",
                    "Press R to reload, keep an eye on your magazine.",
                    "Press TAB or P for the menu.",
                };
                t.mandetoryCount = 1;
                t.interval = 4f;
                t.guiSkin = Skin("LoaderSkin");
            });
        }

        /// <summary>The intro: the managers (spawned by GlobalManager) play the intro, then load the last reached checkpoint.</summary>
        static void Intro()
        {
            GameObject cam = Camera();
            Add<PostEffectFade>(cam, f => f.FadeShader = Shader.Find("Hidden/Fade"));
            Spawner(ManagersPrefab);
        }

        static void Spawner(GameObject managers)
        {
            Add<GlobalManager>(Obj("GlobalManager"), g =>
            {
                g.managersPrefab = managers;
                g.levelManagerPrefab = LevelManagerPrefab;
            });
        }

        /// <summary>A menu with one button per level of the sequence; the quality follows the frame rate.</summary>
        static void MainMenu()
        {
            Camera();
            Add<AutoQuality>(Obj("AutoQuality"));
            Add<MainMenu>(Obj("MainMenu"), m => m.levelManagerPrefab = LevelManagerPrefab.GetComponent<LevelManager>());
        }

        /// <summary>An ending scene: the cutscene objects the outro animates.</summary>
        static void Outro()
        {
            GameObject cam = Camera();
            Add<PostEffectFade>(cam, f => f.FadeShader = Shader.Find("Hidden/Fade"));
            GameObject cutscene = Obj("Cutscene Ship", null, new Vector3(0, 0, 20));
            cutscene.tag = "CutsceneAnimation";
            var clip = new AnimationClip { name = "ship_departs", length = 4f };
            Add<Animation>(cutscene, a => { a.AddClip(clip, clip.name); a.clip = clip; a.playAutomatically = false; });
        }
    }
}
