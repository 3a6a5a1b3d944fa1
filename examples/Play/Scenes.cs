// The scenes of the game, built in code with the game's own classes, as the engine would load them
// from the scene files (which are not in the repository).
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        /// <summary>The prefabs the scenes share, built once.</summary>
        public static GameObject ManagersPrefab, LevelManagerPrefab;

        public static void RegisterAll()
        {
            Host.Build(BuildPrefabs);
            Host.RegisterScene("PreGame", PreGame);
            Host.RegisterScene("Intro", Intro);
        }

        static void BuildPrefabs()
        {
            GameObject preCache = Prefab(Obj("PreCache"));
            Add<PreCacheManager>(preCache);

            ManagersPrefab = Prefab(Obj("Managers"));
            Add<DontDestroyOnLoad>(ManagersPrefab);
            Add<GameManager>(ManagersPrefab, gm =>
            {
                gm.introOnAwake = true;
                gm.guiSkin = Skin("GameSkin");
                gm.soundIntro = OneShot("intro_voice", 6f);
                gm.preCachePrefab = preCache;
            });

            LevelManagerPrefab = Prefab(Obj("LevelManager"));
            Add<LevelManager>(LevelManagerPrefab, lm =>
            {
                lm.levelSequence = new LevelDefinition[0];
                lm.soundCheckpointReached = OneShot("checkpoint_reached");
            });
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
            Add<GlobalManager>(Obj("GlobalManager"), g =>
            {
                g.managersPrefab = ManagersPrefab;
                g.levelManagerPrefab = LevelManagerPrefab;
            });
        }
    }
}
