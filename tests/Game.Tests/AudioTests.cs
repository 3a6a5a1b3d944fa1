/*
 * Plays the game's audio in the Hub level and checks it in two ways: through the log the
 * AudioSource keeps, and through the volumes of the sources that are still alive. Most tests call
 * OpenHub first, which starts the game, loads the Hub and waits for the Running state. Make then
 * builds an AudioEvent from generated clips and steps once so that it is awake. Heard and Line
 * read AudioSource.Log, whose lines give the clip name as their second word, so the strings passed
 * to them are clip-name prefixes. Time moves only through Wait, RunUntil and Host.Step, and each
 * check relies on the delays and fades those calls have passed.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play.Content;

namespace Game.Tests
{
    public class AudioTests : TestHost
    {
        /// <summary>
        /// Looked up by tag on each use rather than stored, so it gives whichever tagged object
        /// exists when called.
        /// </summary>
        static GameObject Player { get { return GameObject.FindWithTag("Player"); } }

        static void OpenHub()
        {
            StartGame();
            Play.Program.Run("load Hub");
            // Managers and the player are used right after this, so the tests wait for the Running
            // state rather than just issuing the load.
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 6, "the Hub to run");
        }

        /// <summary>The music manager's voice playing that clip, or null.</summary>
        static AudioSource Track(string clip)
        {
            // SingleOrDefault gives null once no voice holds the clip, which is how the music
            // checks see a fade end. It throws if two voices hold the same clip. The `s.clip &&`
            // test uses the engine's object truth so voices without a clip are skipped.
            return MusicManager.instance.GetComponentsInChildren<AudioSource>().SingleOrDefault(s => s.clip && s.clip.name == clip);
        }

        /// <summary>The clips heard since the last reset whose names start with the prefix.</summary>
        static string[] Heard(string prefix)
        {
            // Each line is split on spaces and its second word, the clip name, is kept. The prefix
            // matches the start of that name, so Heard("knock_") also picks up knock_tail.
            return AudioSource.Log.Where(l => l.StartsWith("audio: " + prefix)).Select(l => l.Split(' ')[1]).ToArray();
        }

        /// <summary>
        /// The trailing space makes the match exact on the clip name, so "shot_1" would not match a
        /// "shot_10" line. Last throws if the clip never played.
        /// </summary>
        static string Line(string clip) { return AudioSource.Log.Last(l => l.StartsWith("audio: " + clip + " ")); }

        /// <summary>
        /// Single throws unless the event has exactly one AudioSource under it, so this is used
        /// only on one-voice events.
        /// </summary>
        static float Volume(AudioEvent e) { return e.GetComponentsInChildren<AudioSource>().Single().volume; }

        /// <summary>An event in the level, awoken after its fields are set as a scene's are.</summary>
        static AudioEvent Make(string name, int clips, float length, Action<AudioEvent> set)
        {
            AudioEvent e = null;
            Host.Build(() =>
            {
                // Clips are named after the event with a suffix counting from 1, so Make("shot",
                // 1, ...) gives the single clip shot_1 that the checks look for.
                e = Sound(name, null, Enumerable.Range(1, clips).Select(i => Clip(name + "_" + i, length)).ToArray());
                set(e);
            });
            // One step after the build lets the event run its start before the caller plays it.
            Host.Step();
            return e;
        }

        static void MovePlayer(float x, float z)
        {
            Player.transform.position = new Vector3(x, 1, z);
            // Two steps give the scene's scripts a frame after the move before the caller's checks
            // run.
            Host.Step(); Host.Step();
        }

        [Fact]
        public void D1_EventPlaysDirectAndReverbVoicesAndOneShotsCleanUp()
        {
            OpenHub();
            AudioEvent e = Make("shot", 1, 0.5f, x =>
            {
                x.shortReverbSoundClips = new[] { Clip("shot_tail", 1f) };
                x.reverbShortActive = true; x.reverbVolume = 0.5f; x.maxNumberOfVoices = 2; x.initialDelay = 0.2f;
            });
            e.Play();
            // With initialDelay 0.2, one step is not enough for anything to be heard, so the log
            // is still empty.
            Host.Step();
            Assert.Empty(Heard("shot"));
            Wait(0.25f);
            // Direct and short-tail voices start together once the delay ends, and the tail is
            // logged at reverbVolume 0.5.
            Assert.Equal(new[] { "shot_1", "shot_tail" }, Heard("shot"));
            Assert.Contains("vol 0.50", Line("shot_tail"));
            // At 0.85 s the 0.5 s clip has ended, but the 1 s tail that began at 0.2 s lasts until
            // 1.2 s, so the event still plays. At 1.45 s it has stopped, and its AudioSourceEx
            // voices are gone.
            Wait(0.6f);
            Assert.True(e.IsPlaying());
            Wait(0.6f);
            Assert.False(e.IsPlaying());
            Assert.Empty(e.GetComponentsInChildren<AudioSourceEx>());

            e.PlayClipAtPosition(new Vector3(3, 0, 9));
            Wait(0.25f);
            Assert.Contains("at (3.0, 0.0, 9.0)", Line("shot_1"));

            AudioEvent oneShot = (AudioEvent)UnityEngine.Object.Instantiate(OneShot("bang", 0.5f));
            // The position is set after Instantiate, and the sound is expected to be logged there,
            // not at the prefab's place.
            oneShot.transform.position = new Vector3(2, 0, 5);
            Wait(0.2f);
            Assert.Contains("at (2.0, 0.0, 5.0)", Line("bang"));
            Wait(0.5f);
            // The bool conversion of an engine object is false once it is destroyed, so this
            // checks that the one-shot removed itself after its 0.5 s clip.
            Assert.False(oneShot);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void RandomClipsDoNotRepeatUntilAllHavePlayed()
        {
            OpenHub();
            AudioEvent e = Make("step", 3, 0.1f, x => { x.randomAudioClip = true; x.maxNumberOfVoices = 9; x.randomPitch = true; });
            for (int i = 0; i < 9; i++) { e.Play(); Host.Step(); }
            string[] heard = Heard("step");
            Assert.Equal(9, heard.Length);
            // Nine plays of three clips: each run of three must hold all three names, and at 2/3
            // and 5/6 the first clip of a new round must differ from the last of the old.
            for (int pass = 0; pass < 3; pass++)
                Assert.Equal(3, heard.Skip(pass * 3).Take(3).Distinct().Count());
            Assert.NotEqual(heard[2], heard[3]);
            Assert.NotEqual(heard[5], heard[6]);
            foreach (string l in AudioSource.Log.Where(l => l.StartsWith("audio: step")))
                Assert.InRange(float.Parse(l.Split(" pitch ")[1].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 0.95f, 1.05f);

            AudioEvent knock = Make("knock", 3, 0.1f, x => { x.randomAudioClip = true; x.maxNumberOfVoices = 6; x.reverbShortActive = true; x.shortReverbSoundClips = new[] { Clip("knock_tail", 0.5f) }; });
            for (int i = 0; i < 3; i++) { knock.Play(); Host.Step(); }
            Assert.Equal(3, Heard("knock_tail").Length);
            // knock_1, knock_2, knock_3 and knock_tail make four distinct names, because the
            // prefix also matches the tail.
            Assert.Equal(4, Heard("knock_").Distinct().Count());
        }

        [Fact]
        public void SequentialEventPlaysInOrderWithReverbAndFadesTheNextClipIn()
        {
            OpenHub();
            AudioEvent e = Make("count", 3, 1f, x =>
            {
                x.playSequential = true; x.crossfade = true; x.crossfadeTime = 0.2f; x.maxNumberOfVoices = 2;
                x.mediumReverbSoundClips = new[] { Clip("count_tail_1", 1f), Clip("count_tail_2", 1f), Clip("count_tail_3", 1f) };
                x.reverbMediumActive = true;
                x.shortReverbSoundClips = new[] { Clip("count_short_1", 1f), Clip("count_short_2", 1f), Clip("count_short_3", 1f) };
            });
            e.Play();
            Wait(0.1f);
            // The exact match shows that only the medium tails play: short clips are set, but only
            // reverbMediumActive is turned on.
            Assert.Equal(new[] { "count_1", "count_tail_1" }, Heard("count"));
            // With 1 s clips and a 0.2 s crossfade, the next clip is expected at 0.8 s. So at 0.7
            // s only the first pair has played, and by 0.85 s count_2 has begun.
            Wait(0.6f);
            Assert.Equal(2, Heard("count").Length);
            Wait(0.15f);
            Assert.Equal(new[] { "count_1", "count_tail_1", "count_2", "count_tail_2" }, Heard("count"));
            AudioSource next = e.GetComponentsInChildren<AudioSource>().First(s => s.clip.name == "count_2");
            // Halfway through the 0.2 s fade-in, the new clip sits between silence and full
            // volume. 0.2 s later it has reached 1.
            Assert.InRange(next.volume, 0.01f, 0.9f);
            Wait(0.2f);
            Assert.Equal(1f, next.volume);
            Wait(0.6f);
            // count_3 starts 0.8 s after count_2, at 1.6 s. Its clip and tail both end by 2.6 s,
            // so at 2.65 s the event is done.
            Assert.Equal(new[] { "count_3", "count_tail_3" }, Heard("count").Skip(4));
            Wait(1f);
            Assert.False(e.IsPlaying());
        }

        [Fact]
        public void VoiceLimitStopsTheOldestVoice()
        {
            OpenHub();
            AudioEvent e = Make("burst", 1, 2f, x => x.maxNumberOfVoices = 2);
            for (int i = 0; i < 3; i++) { e.Play(); Host.Step(); }
            Assert.Equal(3, Heard("burst").Length);
            // All three plays are logged, but with maxNumberOfVoices 2 only two voices remain: the
            // 2 s clips overlap, and one voice is stopped.
            Assert.Equal(2, e.GetComponentsInChildren<AudioSourceEx>().Length);
        }

        [Fact]
        public void FadesReachTheirVolumeAndFadeOutAndStopEndsTheEvent()
        {
            OpenHub();
            AudioEvent e = Make("hum", 1, 5f, x => { x.loop = true; x.volume = 0.8f; x.fadeInTime = 1f; x.fadeOutTime = 0.5f; });
            e.Play();
            Wait(0.5f);
            // Fading in to 0.8 over 1 s, half a second gives about 0.4, so the range 0.3 to 0.5 is
            // allowed.
            Assert.InRange(Volume(e), 0.3f, 0.5f);
            Wait(0.6f);
            Assert.Equal(0.8f, Volume(e));
            e.EventFadeOutAndStop();
            Wait(0.3f);
            // 0.3 s into a 0.5 s fade-out from 0.8 gives about 0.32. By 0.6 s the event has
            // stopped.
            Assert.InRange(Volume(e), 0.1f, 0.5f);
            Wait(0.3f);
            Assert.False(e.IsPlaying());

            AudioEvent quiet = Make("drone", 1, 5f, x => { x.loop = true; x.volumeStartZero = true; x.fadeInTime = 0.5f; });
            quiet.Play();
            Wait(1f);
            // With volumeStartZero, the fade-in time alone does not raise the volume. It stays at
            // 0 until EventFadeIn, then reaches the default 1.
            Assert.Equal(0f, Volume(quiet));
            quiet.EventFadeIn();
            Wait(0.6f);
            Assert.Equal(1f, Volume(quiet));
        }

        [Fact]
        public void EventsPauseWhileTheGameIsPausedAndResumeAfter()
        {
            OpenHub();
            AudioEvent e = Make("talk", 1, 2f, x => { });
            e.Play();
            Wait(1f);
            Press("tab");
            Assert.True(GameManager.instance.Paused);
            AudioSource s = e.GetComponentInChildren<AudioSource>();
            Assert.False(s.isPlaying);
            float at = s.time;
            // While paused, the source stops advancing, so its time is unchanged after 3 s, yet
            // the event still counts as playing.
            Wait(3f);
            Assert.True(e.IsPlaying());
            Assert.Equal(at, s.time);
            Press("tab");
            Assert.False(GameManager.instance.Paused);
            Assert.True(s.isPlaying);
            // About 1 s of the 2 s clip was left at the pause, so 1.1 s after resuming it has
            // ended.
            Wait(1.1f);
            Assert.False(e.IsPlaying());
        }

        [Fact]
        public void D2_SaraDucksTheMusicAndTheHeartbeatFadesInFromDeathToTheRestart()
        {
            OpenHub();
            AudioSource music = MusicManager.instance.GetComponentsInChildren<AudioSource>().Single(s => s.clip.name == "music_idle");
            Assert.Equal(0.4f, music.volume, 3);
            AudioManager.instance.PlaySaraDefendThisArea(35);
            AudioManager.instance.PlaySaraDefendThisArea(45);
            Wait(0.6f);
            Assert.Equal(new[] { "sara_defend_this_area_35", "sara_defend_this_area" }, Heard("sara_"));
            // 0.4 × 0.3 = 0.12: the music is expected at three tenths of its level while Sara
            // speaks, and back at 0.4 three seconds later, checked to three decimals.
            Assert.Equal(0.4f * 0.3f, music.volume, 3);
            Wait(3f);
            Assert.Equal(0.4f, music.volume, 3);

            AudioSource heart = AudioManager.instance.GetComponentsInChildren<AudioSource>().Single(s => s.clip.name == "heartbeat");
            Assert.Equal(0f, heart.volume);
            // The distance is expected to be measured from the main camera, which stands for the
            // listener here.
            Assert.Equal(Vector3.Distance(Camera.main.transform.position, new Vector3(0, 1, 20)), AudioManager.instance.DistanceToAudioListener(new Vector3(0, 1, 20)));
            GameManager.instance.PlayerDied();
            Wait(1.1f);
            Assert.Equal(1f, heart.volume);
            // The heartbeat is checked twice: it rises to 1 within 1.1 s of the death, and it
            // returns to 0 within 1.1 s once the level reaches Start again.
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Start, 6, "the level to start again");
            Wait(1.1f);
            Assert.Equal(0f, heart.volume);
        }

        [Fact]
        public void MusicCrossFadesToCombatAndBackFollowsTheSettingAndStopsOnDeath()
        {
            OpenHub();
            MusicManager mm = MusicManager.instance;
            mm.PlayCombatMusic();
            Wait(0.5f);
            // Half a second into the crossfade, both tracks are above zero and neither is at the
            // full 0.4.
            Assert.InRange(Track("music_idle").volume, 0.05f, 0.39f);
            Assert.InRange(Track("music_combat").volume, 0.01f, 0.39f);
            Wait(8f);
            Assert.Null(Track("music_idle"));
            Assert.Equal(0.4f, Track("music_combat").volume, 3);
            mm.StopCombatMusic();
            Wait(9f);
            Assert.Null(Track("music_combat"));
            UserManager.instance.MusicVolume = 0.7f;
            Wait(0.1f);
            Assert.Equal(0.7f, Track("music_idle").volume, 3);
            // The idle track is logged a second time, so returning from combat starts it again
            // rather than reusing the old voice.
            Assert.Equal(new[] { "music_idle", "music_combat", "music_idle" }, Heard("music_"));

            GameManager.instance.PlayerDied();
            Host.Step();
            // A single step after the death is enough for the idle music to be gone, so death
            // stops it at once rather than fading.
            Assert.Null(Track("music_idle"));
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.Running, 8, "the level to run again");
            Assert.NotNull(Track("music_idle"));
            MovePlayer(6, 34);
            // Moving to (6, 34) is expected to trigger the access restriction, which also stops
            // the idle music.
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.AccessRestricted, 5, "the access restriction");
            Assert.Null(Track("music_idle"));
        }

        [Fact]
        public void MusicFadesCutShortByCombatItsEndOrADeathEndOnTheRightTrack()
        {
            OpenHub();
            MusicManager mm = MusicManager.instance;
            mm.PlayCombatMusic();
            Wait(5f);
            mm.StopCombatMusic();
            Wait(0.5f);
            // Combat is started again half a second into the fade back to idle. The music must
            // still settle on combat at 0.4 with no idle voice left.
            mm.PlayCombatMusic();
            Wait(9f);
            Assert.Null(Track("music_idle"));
            Assert.Equal(0.4f, Track("music_combat").volume, 3);

            mm.StopCombatMusic();
            Wait(9f);
            mm.PlayCombatMusic();
            Host.Step();
            // The volume changes one frame into the crossfade. The idle track that comes back
            // later must use the new level, 1, not the 0.4 it had.
            UserManager.instance.MusicVolume = 1f;
            Wait(4.5f);
            Assert.Null(Track("music_idle"));
            mm.StopCombatMusic();
            Wait(10f);
            Assert.Null(Track("music_combat"));
            Assert.Equal(1f, Track("music_idle").volume, 3);

            mm.PlayCombatMusic();
            Wait(0.5f);
            GameManager.instance.PlayerDied();
            Wait(0.5f);
            Assert.Null(Track("music_combat"));
            Assert.Null(Track("music_idle"));
            // A death 0.5 s into a crossfade must leave neither track. Idle returns at the current
            // setting, 0.7, once Barry has finished his line.
            RunUntil(() => Heard("barry_after_death").Any() && !SgtBarryManager.instance.Talking, 15, "Barry's line after the death");
            UserManager.instance.MusicVolume = 0.7f;
            Wait(3f);
            Assert.Null(Track("music_combat"));
            Assert.Equal(0.7f, Track("music_idle").volume, 3);
        }

        [Fact]
        public void D4_FootstepsFollowTheLegCyclesAndTheGaitWeights()
        {
            OpenHub();
            Wait(1f);
            AudioSource.Log.Clear();
            Wait(1f);
            Assert.Empty(Heard("fs_"));
            Input.SetKey("w", true);
            Wait(2f);
            string[] steps = Heard("fs_walk_").Where(c => !c.Contains("_short")).ToArray();
            Assert.InRange(steps.Length, 4, 8);
            for (int i = 1; i < steps.Length; i++)
                Assert.NotEqual(steps[i - 1].Substring(0, 9), steps[i].Substring(0, 9));
            // Each step is expected to bring exactly one "_short" tail, so the two counts match.
            Assert.Equal(steps.Length, Heard("fs_walk_").Count(c => c.Contains("_short")));

            Input.SetKey("left shift", true);
            AudioSource.Log.Clear();
            Wait(1f);
            Assert.NotEmpty(Heard("fs_sprint_l").Concat(Heard("fs_sprint_r")));
            Assert.NotEmpty(Heard("fs_sprint_clothes"));
            Assert.Empty(Heard("fs_walk_"));
            Input.SetKey("w", false);
            Input.SetKey("left shift", false);
            Wait(1f);
            // Raising the player one unit puts them in the air, so the fall ends in a landing. One
            // fs_jump, named exactly that, must also be heard.
            Player.transform.position += Vector3.up;
            RunUntil(() => Heard("fs_land_sprint").Any(), 2, "the landing");
            Assert.Single(Heard("fs_jump"), "fs_jump");

            GameObject bot = (GameObject)UnityEngine.Object.Instantiate(Play.Scenes.GunBotPrefab, new Vector3(6, 0, 40), Quaternion.identity);
            Wait(0.5f);
            AudioSource.Log.Clear();
            // 60 steps of 0.03 move the bot 1.8 units; the next loop's 0.06 moves it 3.6, twice
            // the speed. That is expected to switch walk steps to run steps, two to four of each.
            for (int i = 0; i < 60; i++) { bot.transform.position += new Vector3(0, 0, -0.03f); Host.Step(); }
            Assert.InRange(Heard("bot_step_walk").Length, 2, 4);
            for (int i = 0; i < 60; i++) { bot.transform.position += new Vector3(0, 0, 0.06f); Host.Step(); }
            Assert.InRange(Heard("bot_step_run").Length, 2, 4);
        }

        [Fact]
        public void D3_RadioRoomToneSoundStageAndSpawnedSoundFollowThePlayer()
        {
            OpenHub();
            Assert.Equal(new[] { "radio_transmission", "radio_static" }, Heard("radio_"));
            // The radio object is expected to remove itself within 2 s of its two clips, leaving
            // no static clone behind.
            RunUntil(() => !GameObject.Find("Radio Transmission"), 2, "the radio to clean up");
            Assert.False(GameObject.Find("radio_static(Clone)"));

            MovePlayer(0, 20);
            AudioEvent tone = GameObject.Find("roomtone_hall(Clone)").GetComponent<AudioEvent>();
            Assert.InRange(Volume(tone), 0f, 0.05f);
            Wait(2.1f);
            // Entering at (0, 20), the room tone starts near silence and reaches 0.4 by 2.1 s.
            Assert.Equal(0.4f, Volume(tone), 3);

            MovePlayer(0, 34);
            AudioEvent machinery = GameObject.Find("gate_machinery").GetComponent<AudioEvent>();
            Wait(1.1f);
            Assert.Equal(new[] { "gate_machinery", "gate_beeps" }, Heard("gate_"));
            Assert.Equal(1f, Volume(machinery));
            MovePlayer(4, 44);
            Wait(0.5f);
            // After leaving the gate area, the machinery fades from 1 and stops, and the radio
            // music is heard once near (4, 44).
            Assert.InRange(Volume(machinery), 0.2f, 0.9f);
            Wait(1.1f);
            Assert.False(machinery.IsPlaying());
            Assert.Equal(new[] { "radio_music" }, Heard("radio_m"));
            Assert.InRange(Volume(GameObject.Find("radio_music(Clone)").GetComponent<AudioEvent>()), 0.2f, 0.6f);

            MovePlayer(0, 6);
            // The object is still found, but its AudioEvent and every AudioSource under it are
            // gone, so leaving removes the components and keeps the object.
            Assert.False(GameObject.Find("radio_music(Clone)").GetComponent<AudioEvent>());
            Assert.Empty(GameObject.Find("radio_music(Clone)").GetComponentsInChildren<AudioSource>());
            Wait(2.1f);
            Assert.False(tone.IsPlaying());
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void ReverbVolumesAreFoundByPositionAndSetThePlayersAndEventsTails()
        {
            OpenHub();
            ReverbManager rm = ReverbManager.instance;
            Assert.Equal("Reverb Hall", rm.getMyReverbVolume(new Vector3(0, 1, 30)).name);
            Assert.Equal("Reverb Intro Room", rm.getMyReverbVolume(new Vector3(0, 1, 6)).name);
            // A point outside every reverb volume gives null.
            Assert.Null(rm.getMyReverbVolume(new Vector3(14, 0, 20)));
            AudioEvent step = Player.GetComponentsInChildren<AudioEvent>().First(e => e.name == "fs_walk_l(Clone)");
            Assert.True(step.getShortReverbState());
            MovePlayer(0, 30);
            Assert.True(step.getLongReverbState());
            Assert.False(step.getShortReverbState());

            AudioEvent clang = Make("clang", 1, 0.5f, x =>
            {
                x.useReverbManager = true; x.maxNumberOfVoices = 4;
                x.shortReverbSoundClips = new[] { Clip("clang_short", 1f) };
                x.mediumReverbSoundClips = new[] { Clip("clang_medium", 1f) };
                x.longReverbSoundClips = new[] { Clip("clang_long", 1f) };
            });
            clang.transform.position = new Vector3(0, 1, 6);
            clang.Play();
            Host.Step();
            // In the intro room the manager is expected to choose the long tail. Outside every
            // volume, the medium tail is used, as the next play shows.
            Assert.Equal(new[] { "clang_1", "clang_long" }, Heard("clang"));
            clang.transform.position = new Vector3(14, 0, 20);
            clang.Play();
            Host.Step();
            // Skip(2) drops the two names from the first play.
            Assert.Equal(new[] { "clang_1", "clang_medium" }, Heard("clang").Skip(2));
        }

        [Fact]
        public void C10_BarryCommentsOnADeathAndDebriefsOverTheRadio()
        {
            OpenHub();
            SgtBarryManager barry = SgtBarryManager.instance;
            GameManager.instance.PlayerDied();
            RunUntil(() => Heard("barry_after_death").Any(), 10, "Barry after the death");
            Assert.True(barry.Talking);
            RunUntil(() => !barry.Talking, 5, "Barry to end");
            string[] radio = AudioSource.Log.Select(l => l.Split(' ')[1]).Where(c => c.StartsWith("barry_") || c.StartsWith("radio_static_") || c == "radio_background_noise").ToArray();
            // TrimEnd strips any trailing run of underscores and the digits 1 to 3, so numbered
            // variants compare by their base name. Only the last four radio clips, one
            // transmission's order, are checked.
            Assert.Equal(new[] { "radio_background_noise", "radio_static_start", "barry_after_death", "radio_static_end" }, radio.Skip(radio.Length - 4).Select(c => c.TrimEnd('_', '1', '2', '3')));

            bool ended = false;
            barry.OnDebriefEnded += () => ended = true;
            barry.PlayDebrief(SgtBarryManager.MeterChange.Up);
            RunUntil(() => ended, 6, "the debrief to end");
            Assert.Equal(new[] { "barry_debrief_good" }, Heard("barry_debrief"));
            // One static end comes from the after-death line and one from the debrief, since the
            // log is not cleared between them.
            Assert.Equal(2, Heard("radio_static_end").Length);
            Assert.False(barry.Talking);
        }

        [Fact]
        public void BarryPlaysTheMostUrgentLineAndDropsCommentsTooCloseTogether()
        {
            OpenHub();
            SgtBarryManager barry = SgtBarryManager.instance;
            barry.minTimeBetweenComments = 5f;
            barry.PlayComment(SgtBarryManager.Comment.Headshot);
            barry.PlayMood();
            barry.PlayAfterDeath();
            RunUntil(() => !barry.Talking, 5, "the first line");
            // Substring(0, 17) is the length of "barry_after_death". The single line heard must be
            // that one, not the headshot comment or the mood asked for in the same frame.
            Assert.Equal(new[] { "barry_after_death" }, Heard("barry_").Select(c => c.Substring(0, 17)));
            barry.PlayComment(SgtBarryManager.Comment.GoodAccuracy);
            Host.Step();
            // The comment asked for right after the line is not played, so Barry is not talking
            // one step later; the mood and the comment after it are played.
            Assert.False(barry.Talking);
            barry.PlayMood();
            RunUntil(() => !barry.Talking, 5, "the mood");
            barry.PlayComment(SgtBarryManager.Comment.GoodAccuracy);
            RunUntil(() => !barry.Talking, 5, "the comment");
            Assert.Equal(new[] { "barry_after_death", "barry_mood", "barry_comment" }, Heard("barry_").Select(c => c.TrimEnd('_', '1', '2', '3', '4', '5')));
        }

        [Fact]
        public void C11_AnnouncerPlaysOneLineAtEachLoudspeakerDelayedByItsDistance()
        {
            // The Hub is loaded without waiting for Running; the wait here is for the first
            // announcement instead.
            StartGame();
            Play.Program.Run("load Hub");
            RunUntil(() => Heard("announce_").Length == 1, 5, "the first announcement");
            int frames = 0;
            while (Heard("announce_").Length == 1 && frames++ < 60) Host.Step();
            string[] heard = Heard("announce_");
            Assert.Equal(heard[0], heard[1]);
            Assert.Contains("at (-8.0, 3.5, 8.0)", AudioSource.Log.First(l => l.Contains("announce_")));
            Assert.Contains("at (8.0, 3.5, 30.0)", Line(heard[1]));
            Vector3 ear = AudioManager.instance.Listener.transform.position;
            // Sound is expected to travel 100 units a second. At 60 steps a second, a loudspeaker
            // 20 units farther lags 0.2 s, that is 12 frames, with 2 frames allowed either way.
            float delay = (Vector3.Distance(ear, new Vector3(8, 3.5f, 30)) - Vector3.Distance(ear, new Vector3(-8, 3.5f, 8))) / 100f;
            Assert.InRange(frames, delay * 60 - 2, delay * 60 + 2);
        }

        [Fact]
        public void C12_VirtualActorsSoundBeyondTheWallsByTheirDistance()
        {
            OpenHub();
            Wait(4f);
            foreach (string clip in new[] { "marine_rifle_burst_", "marine_rifle_burst_medium_", "marine_shout_", "shark_creature_roar_", "titan_cannon_", "titan_servo_groan_", "titan_footfall_" })
                Assert.NotEmpty(Heard(clip));
            Assert.Contains("at (14.0, 0.0, 20.0)", Line(Heard("marine_shout_")[0]));
            Assert.Contains("at (40.0, 0.0, 30.0)", Line(Heard("titan_footfall_")[0]));
            // Volume is expected to fall linearly to zero at 150 units. A footfall 45 units from
            // the listener would play at 1 − 0.3 = 0.7, checked to two decimals.
            float far = Vector3.Distance(AudioManager.instance.Listener.transform.position, new Vector3(40, 0, 30)) / 150f;
            AudioSource step = null;
            // The assignment inside the lambda keeps the footfall's source for the check. It waits
            // for a playing source so the volume is read while the footfall sounds.
            RunUntil(() => (step = GameObject.Find("titan_footfall(Clone)").GetComponentInChildren<AudioSource>()) && step.isPlaying, 3, "a footfall");
            Assert.Equal(1f - far, step.volume, 2);
        }
    }
}
