/*
 * End-to-end tests of the game's flow that drive a running game through the TestHost helpers: they
 * start the game, load scenes, press keys, step frames and poll conditions under time limits, then
 * assert on the manager singletons, the loaded scene name, the player's position, the audio log
 * and the text on screen. Most tests reach a playable level through OpenLevel, which skips the
 * intro and then jumps through LevelManager to the wanted entry of its level sequence. MovePlayer
 * teleports the tagged player and steps frames so that triggers at the new spot react. The
 * assertions follow GameManager's states through Intro, Start, Running, Died and Outro.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameFlowTests : TestHost
    {
        /// <summary>
        /// Looked up on every access because death and level reloads replace the player object, so
        /// a cached reference would point at a destroyed object (the death test checks exactly
        /// that).
        /// </summary>
        static GameObject Player { get { return GameObject.FindWithTag("Player"); } }

        /// <summary>Plays into the level sequence from the intro (skipped), as a player does, and waits until the game runs.</summary>
        static void OpenLevel(string scene)
        {
            // The game is entered the way a player does it, from the intro, so the first level is
            // reached through the normal start-up path.
            StartGame();
            Host.LoadLevel("Intro");
            Wait(0.5f);
            Press("space"); Press("space");
            // LevelManager may only switch once the first level runs; Hub is what the skip loads.
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 6, "the first level to run");
            int index = System.Array.FindIndex(LevelManager.instance.levelSequence, l => l.levelName == scene);
            // Index 0 is the level the intro skip has already loaded, so nothing more is needed.
            if (index == 0) return;
            LevelManager.instance.LoadLevelIndex(index);
            // Both conditions are needed, because the state is already Running from the previous
            // level until the new scene takes over.
            RunUntil(() => Application.loadedLevelName == scene && GameManager.instance.CurrentState == GameManager.State.Running, 8, scene + " to run");
        }

        static void MovePlayer(Vector3 position)
        {
            Player.transform.position = position;
            // Two frames give triggers at the new position a chance to react before the caller
            // asserts.
            Host.Step(); Host.Step();
        }

        [Fact]
        public void IntroSkipsOnTwoSpacePressesCloseTogetherThenLoadsTheLastCheckpoint()
        {
            StartGame();
            Host.LoadLevel("Intro");
            Wait(0.5f);
            Assert.Equal(GameManager.State.Intro, GameManager.instance.CurrentState);
            Assert.True(OnScreen("Double-click SPACE to skip"));
            // Presses 0.6 s apart do not count as a double press, so the intro must still be
            // loaded afterwards.
            Press("space"); Wait(0.6f); Press("space");
            Wait(0.2f);
            Assert.Equal("Intro", Application.loadedLevelName);
            // This press comes about 0.2 s after the previous one, so together they form the
            // double press that skips.
            Press("space");
            // The skip must load Hub within 0.2 s of the second press.
            RunUntil(() => Application.loadedLevelName == "Hub", 0.2f, "the skip to load the level");
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 4, "the level to run");
            // (0, 1, 1) is where the first level's checkpoint puts the player; the same spot is
            // checked after the start, the death reload and the skip.
            Near(new Vector3(0, 1, 1), Player.transform.position, 1.2f);
            Assert.Equal(0, LevelManager.instance.lastReachedCheckpoint.levelIndex);
        }

        [Fact]
        public void LevelStartsAtItsCheckpointAndFadesInBeforeRunning()
        {
            StartGame();
            Host.LoadLevel("Hub");
            // The instance is checked first because it may not exist yet in the frames right after
            // the load.
            RunUntil(() => GameManager.instance && GameManager.instance.CurrentState == GameManager.State.Start, 1, "Start");
            Near(new Vector3(0, 1, 1), Player.transform.position, 1.2f);
            // Still in Start after a full second, so the fade-in takes longer than that; it must
            // end within three more seconds.
            Wait(1f);
            Assert.Equal(GameManager.State.Start, GameManager.instance.CurrentState);
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 3, "Running after the fade");
            Assert.True(GameManager.instance.IsInputAllowed());
        }

        [Fact]
        public void DeathFadesOutAndReloadsTheLevelAtTheLastCheckpoint()
        {
            OpenLevel("Hub");
            GameObject first = Player;
            // Moved far from the checkpoint so that the respawn at (0, 1, 1) proves a reload
            // rather than an unchanged player.
            MovePlayer(new Vector3(0, 1, 20));
            GameManager.instance.PlayerDied();
            Assert.Equal(GameManager.State.Died, GameManager.instance.CurrentState);
            // The Died state outlasts one second while the screen fades out.
            Wait(1f);
            Assert.Equal(GameManager.State.Died, GameManager.instance.CurrentState);
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 6, "the reset level to run");
            // Unity's bool conversion of an object is false once it is destroyed, so the reload
            // made a new player.
            Assert.False(first);
            Near(new Vector3(0, 1, 1), Player.transform.position, 1.2f);
            // The after-death voice line has to show up in the audio log within 3 s of the level
            // running again.
            RunUntil(() => AudioSource.Log.Any(l => l.Contains("barry_after_death")), 3, "Barry's after-death comment");
        }

        [Fact]
        public void StreamingLoadsTheNextLevelAtTheExitAndPurgesTheOldOneWhenItsDoorCloses()
        {
            OpenLevel("Hub");
            Door hubExit = GameObject.Find("Level Hub").transform.Find("Exit Door").GetComponent<Door>();
            // z 42 is the hub's exit area; the next level streams in additively, so the loaded
            // level name stays Hub.
            MovePlayer(new Vector3(0, 1, 42));
            RunUntil(() => GameObject.Find("Level Corridor"), 1, "the corridor to stream in");
            Assert.Equal("Hub", Application.loadedLevelName);
            // The streamed level's root is placed at (0, 0, 48), beyond the hub's exit.
            Near(new Vector3(0, 0, 48), GameObject.Find("Level Corridor").transform.position);
            RunUntil(() => hubExit.IsOpen, 3, "the exit door to open");

            // z 55 lies inside the corridor; crossing it closes the exit door behind, and that
            // close purges the hub's root object.
            MovePlayer(new Vector3(0, 1, 55));
            RunUntil(() => !GameObject.Find("Level Hub"), 3, "the hub to be purged");
            Assert.True(GameObject.Find("Level Corridor"));
        }

        [Fact]
        public void CheckpointRulesUnlockAndName()
        {
            OpenLevel("Hub");
            LevelManager lm = LevelManager.instance;
            // The expected names put the difficulty in the hundreds digit (Easy 1, Hard 3) and the
            // level index in the last digits; an index past the named levels gives an empty
            // string.
            Assert.Equal("L4-100 Boot Camp", lm.GetPrettyName(0, GameManager.Difficulty.Easy));
            Assert.Equal("L4-301 Long Hall", lm.GetPrettyName(1, GameManager.Difficulty.Hard));
            Assert.Equal("", lm.GetPrettyName(6, GameManager.Difficulty.Easy));
            // A fresh game has unlocked only (0, Easy).
            Assert.Equal(0, lm.lastUnlockedCheckpoint.levelIndex);
            // With (0, Easy) unlocked, only index 0 on Easy opens; a later index on the same
            // difficulty and any index on a higher difficulty stay locked.
            Assert.True(lm.IsLevelUnlocked(0, GameManager.Difficulty.Easy));
            Assert.False(lm.IsLevelUnlocked(1, GameManager.Difficulty.Easy));
            Assert.False(lm.IsLevelUnlocked(0, GameManager.Difficulty.Medium));
            // Raising the unlocked difficulty to Medium opens every level of the easier
            // difficulty, but index 6 stays locked since it is past the sequence.
            lm.lastUnlockedCheckpoint.difficulty = GameManager.Difficulty.Medium;
            Assert.True(lm.IsLevelUnlocked(1, GameManager.Difficulty.Easy));
            Assert.False(lm.IsLevelUnlocked(6, GameManager.Difficulty.Easy));
        }

        [Fact]
        public void PauseMenuListsTheMissionsAndPlayLoadsOne()
        {
            OpenLevel("Hub");
            // Tab pauses the game and the audio listener at once.
            Press("tab");
            Assert.True(GameManager.instance.Paused);
            Assert.True(AudioListener.pause);
            Assert.True(OnScreen("Training Day 1") && OnScreen("Training Day 3"));
            Assert.True(OnScreen("L4-100 Boot Camp") && OnScreen("L4-200 Boot Camp") && OnScreen("L4-300 Boot Camp"));
            // Only the one unlocked mission gets a Play button; the other 14 entries show Locked.
            Assert.Equal(1, GUI.Screen.Count(i => i.Kind == "button" && i.Text == "Play"));
            Assert.Equal(14, GUI.Screen.Count(i => i.Text == "Locked"));
            GUI.Click("Continue"); Host.Step();
            Assert.False(GameManager.instance.Paused);
            // Unlocking the cursor while running brings the menu up too.
            Screen.lockCursor = false; Host.Step();
            Assert.True(GameManager.instance.Paused);
            // Play loads the unlocked mission, which here is Hub again, and closes the menu.
            GUI.Click("Play");
            Host.Step();
            Assert.False(GameManager.instance.Paused);
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 6, "the chosen level to run");
            Assert.Equal("Hub", Application.loadedLevelName);
        }

        [Fact]
        public void SettingsAreAppliedAndKeptInPlayerPrefs()
        {
            OpenLevel("Hub");
            Press("p");
            GUI.Click("Settings"); Host.Step();
            // "<" moves the resolution choice back one entry; the second step lets the label show
            // the new choice.
            GUI.Click("<"); Host.Step(); Host.Step();
            Assert.True(OnScreen("1280 x 1024 @ 60hz"));
            // Apply switches to fullscreen at the chosen resolution; Exit Fullscreen then returns
            // to a 1920-wide window.
            GUI.Click("Apply"); Host.Step();
            Assert.True(Screen.fullScreen);
            Assert.Equal(1280, Screen.width);
            GUI.Click("Exit Fullscreen"); Host.Step();
            Assert.False(Screen.fullScreen);
            Assert.Equal(1920, Screen.width);
            Assert.Equal(QualityLevel.Good, QualitySettings.currentLevel);
            // A "#2" suffix clicks the second control with that label, here the quality arrows,
            // since the first pair belongs to the resolution.
            GUI.Click(">#2"); Host.Step();
            // One step up from Good is Beautiful, which lifts the shader LOD limit entirely; two
            // steps down reach Simple, capped at 350.
            Assert.Equal(QualityLevel.Beautiful, QualitySettings.currentLevel);
            Assert.Equal(int.MaxValue, Shader.globalMaximumLOD);
            GUI.Click("<#2"); Host.Step(); GUI.Click("<#2"); Host.Step();
            Assert.Equal(QualityLevel.Simple, QualitySettings.currentLevel);
            Assert.Equal(350, Shader.globalMaximumLOD);
            GUI.Click("Show frames per second (FPS)"); Host.Step(); Host.Step();
            Assert.True(OnScreen("Show frames per second (FPS) [x]"));
            // Sliders are picked by index; slider 0 is the audio volume, written straight to
            // PlayerPrefs.
            GUI.SetSlider(0, 0.3f); Host.Step();
            Assert.Equal(0.3f, PlayerPrefs.GetFloat("AudioVolume", 1f));
            // One slider value sets both axes of the mouse sensitivity, so 4 gives (4, 4).
            GUI.SetSlider(2, 4f); Host.Step();
            Assert.Equal(new Vector2(4, 4), UserManager.instance.MouseSensitivity);
            // The smoothing slider set to 12 stores 10, so the value is limited to 10.
            GUI.SetSlider(4, 12f); Host.Step();
            Assert.Equal(10, PlayerPrefs.GetInt("MouseSmoothing", 0));
            GUI.Click("Invert Mouse (Y-axis)"); Host.Step();
            Assert.Equal(1, PlayerPrefs.GetInt("MouseInvert", 0));
            // M mutes: the flag is saved and the listener volume drops to 0.
            Press("m");
            Assert.Equal(1, PlayerPrefs.GetInt("AudioMuted", 0));
            Assert.Equal(0f, AudioListener.volume);

            // Alt+Enter goes fullscreen; the settings are there again after a restart.
            Input.SetKey("left alt", true); Press("return"); Input.SetKey("left alt", false);
            Assert.True(Screen.fullScreen);
            // Reset and a new StartGame prove the values come back from PlayerPrefs, not from
            // objects still in memory.
            Host.Reset();
            StartGame();
            Assert.True(UserManager.instance.AudioMuted && UserManager.instance.InvertMouse);
            Assert.Equal(0.3f, UserManager.instance.AudioVolume);
            Assert.Equal(10, UserManager.instance.MouseSmoothing);
        }

        [Fact]
        public void ReachingACheckpointSavesProgressPlaysItsSoundAndShowsTheLevelName()
        {
            OpenLevel("Hub");
            MovePlayer(new Vector3(0, 1, 42));
            RunUntil(() => GameObject.Find("Level Corridor"), 2, "the corridor to stream in");
            // Streaming in the corridor does not move the reached checkpoint.
            Assert.Equal(0, LevelManager.instance.lastReachedCheckpoint.levelIndex);
            MovePlayer(new Vector3(0, 1, 55));
            MovePlayer(new Vector3(0, 1, 60));
            RunUntil(() => GameObject.Find("Level Tutorial"), 2, "the tutorial level to stream in");
            // The sound count is taken before the checkpoint so that exactly one new play can be
            // checked afterwards.
            int sounds = AudioSource.Log.Count(l => l.Contains("checkpoint_reached"));
            // z 79 is the tutorial level's checkpoint, level index 2; reaching it moves both the
            // reached and the unlocked checkpoint.
            MovePlayer(new Vector3(0, 1, 79));
            Assert.Equal(2, LevelManager.instance.lastReachedCheckpoint.levelIndex);
            Assert.Equal(2, LevelManager.instance.lastUnlockedCheckpoint.levelIndex);
            Assert.Equal(sounds + 1, AudioSource.Log.Count(l => l.Contains("checkpoint_reached")));
            // The level name shows one frame after the checkpoint is reached.
            Host.Step();
            Assert.True(OnScreen("L4-102 Kill Rooms"));

            // Going back to an earlier level keeps the unlocked progress.
            LevelManager.instance.LoadLevelIndex(0);
            Wait(0.1f);
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 8, "the hub to run");
            Assert.Equal(0, LevelManager.instance.lastReachedCheckpoint.levelIndex);
            Assert.Equal(2, LevelManager.instance.lastUnlockedCheckpoint.levelIndex);
        }

        [Fact]
        public void AfterTheSequenceLoopsAroundTheOutroPlaysAndTheNextDifficultyStartsFromTheFirstLevel()
        {
            // Capture is the level from which LoadNextLevel wraps the sequence around.
            OpenLevel("Capture");
            LevelManager.instance.LoadNextLevel();
            // After the wrap the hub streams in with a single IntroOutro object, which starts the
            // outro instead of a new round.
            RunUntil(() => LevelManager.instance.LoopedAround && GameObject.FindObjectsOfType(typeof(IntroOutro)).Length == 1, 2, "the hub to stream in");
            int reached = LevelManager.instance.lastReachedCheckpoint.levelIndex;
            Transform hub = ((IntroOutro)GameObject.FindObjectOfType(typeof(IntroOutro))).transform;
            // Stepping onto the outro trigger does not count as reaching a checkpoint.
            MovePlayer(hub.position);
            Assert.Equal(reached, LevelManager.instance.lastReachedCheckpoint.levelIndex);
            RunUntil(() => AudioSource.Log.Any(l => l.Contains("sara_outro_easy")), 1, "the outro voice");
            // On Easy the outro scene is OutroEasy; after it the game returns to Hub with the
            // difficulty raised to Medium.
            RunUntil(() => Application.loadedLevelName == "OutroEasy", 12, "the easy outro");
            Assert.Equal(GameManager.State.Outro, GameManager.instance.CurrentState);
            RunUntil(() => GameObject.Find("Cutscene Ship").animation.isPlaying, 3, "the cutscene animation");
            RunUntil(() => Application.loadedLevelName == "Hub", 12, "the next round");
            Assert.Equal(GameManager.Difficulty.Medium, GameManager.instance.CurDifficulty);
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 6, "the next round to run");
        }

        [Fact]
        public void CheatKeysActOnlyWhileCheatsAreOn()
        {
            OpenLevel("Hub");
            // F5 before cheats are enabled must leave the unlocked checkpoint untouched.
            Press("f5");
            Assert.Equal(0, LevelManager.instance.lastUnlockedCheckpoint.levelIndex);
            Press("f9");
            Assert.True(OnScreen("Cheats enabled: enabled") && OnScreen("God mode: off"));
            // F11 toggles god mode, so the F10 that follows leaves the player running instead of
            // dead.
            Press("f11");
            Assert.True(OnScreen("God mode: on"));
            Assert.True(CheatManager.instance.GodMode);
            Press("f10");
            Wait(0.5f);
            Assert.Equal(GameManager.State.Running, GameManager.instance.CurrentState);
            // F5 with cheats on unlocks the last level on Hard.
            Press("f5");
            Assert.Equal(GameManager.Difficulty.Hard, LevelManager.instance.lastUnlockedCheckpoint.difficulty);
            Assert.Equal(LevelManager.instance.levelSequence.Length - 1, LevelManager.instance.lastUnlockedCheckpoint.levelIndex);
            // God mode off, so F10 now kills the player within 2 s.
            Press("f11");
            Press("f10");
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Died, 2, "the player to die");
            // F9 again disables cheats, which also hides their status lines.
            Press("f9");
            Assert.False(OnScreen("God mode: off"));
        }

        [Fact]
        public void TimeKeysScaleTimeAndTheMenuListsEveryLevel()
        {
            OpenLevel("Hub");
            // Each press of keypad minus lowers the time scale by 0.1, so two presses give 0.8;
            // keypad star resets it to 1.
            Press("[-]"); Press("[-]");
            Assert.Equal(0.8f, Time.timeScale, 3);
            Press("[*]");
            Assert.Equal(1f, Time.timeScale);
            // Bullet time sets the scale to 0.4 and restores 1 within 2.6 s.
            TimeManager.instance.GoBulletTime();
            Assert.Equal(0.4f, Time.timeScale);
            Wait(2.6f);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(OnScreen("> Initiating training program ..."));

            Host.LoadLevel("MainMenu");
            // The main menu lists the levels by scene name and raises the quality over time: Good
            // after 5 s, Beautiful by 11 s, Fantastic within a further 17 s.
            Wait(5f);
            Assert.True(OnScreen("Hub") && OnScreen("Capture"));
            Assert.Equal(QualityLevel.Good, QualitySettings.currentLevel);
            Wait(6f);
            Assert.Equal(QualityLevel.Beautiful, QualitySettings.currentLevel);
            RunUntil(() => QualitySettings.currentLevel == QualityLevel.Fantastic, 17, "the next step up after a new stretch of frames");
            // Clicking a level name in the menu loads that scene.
            GUI.Click("Corridor");
            RunUntil(() => Application.loadedLevelName == "Corridor", 2, "the chosen level");

            Host.LoadLevel("OldSchool");
            Wait(0.1f);
            // OldSchool puts the player at (0, 1, 3) almost at once after loading.
            Near(new Vector3(0, 1, 3), Player.transform.position, 0.2f);
        }

        [Fact]
        public void DoorsAndTriggersOfTheHubAct()
        {
            OpenLevel("Hub");
            Transform hub = GameObject.Find("Level Hub").transform;
            GameObject lights = hub.Find("Hall Lights").gameObject;
            // The hall lights stay off until the player reaches z 14.
            Assert.False(lights.active);
            MovePlayer(new Vector3(0, 1, 14));
            Assert.True(lights.active);

            Animation popup = hub.Find("Popup Target").animation;
            // Stepping to (4, 1, 22) raises the popup target; going back to z 18 plays its
            // deactivate animation.
            MovePlayer(new Vector3(4, 1, 22));
            Assert.True(popup.IsPlaying("popup_up"));
            MovePlayer(new Vector3(0, 1, 18));
            Assert.True(popup.IsPlaying("deactivate"));

            Door storage = hub.Find("Storage Door").GetComponent<Door>();
            PlayerInsideTrigger presence = hub.Find("Storage Presence").GetComponent<PlayerInsideTrigger>();
            // Standing in the storage presence volume opens the door and hides its panel; leaving
            // closes it and shows the panel again.
            MovePlayer(new Vector3(-6, 1, 26));
            Assert.True(presence.PlayerInside);
            RunUntil(() => storage.IsOpen, 2, "the storage door to open");
            Assert.False(hub.Find("Storage Door/Storage Door Panel").gameObject.active);
            MovePlayer(new Vector3(0, 1, 20));
            Assert.False(presence.PlayerInside);
            RunUntil(() => storage.IsClosed, 2, "the storage door to close");
            Assert.True(hub.Find("Storage Door/Storage Door Panel").gameObject.active);

            MovePlayer(new Vector3(6, 1, 16));
            // Sent to x 6 at z 16, the player ends at x 0, so that spot does not keep the player.
            Near(new Vector3(0, 1, 16), Player.transform.position, 0.2f);

            // y −60 lies in the hub's kill volume, which must move the state to Died within 2 s.
            MovePlayer(new Vector3(0, -60, 20));
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Died, 2, "the kill volume to kill the player");
        }
    }
}
