// The audio part of the start: the audio managers (Sara's lines, heartbeat, music, Sgt Barry), the
// player's and the bots' footsteps and sounds, and the Hub's reverb volumes, room tone, sound stage,
// radio, announcer and the ambient actors beyond its walls.
using UnityEngine;
using static Play.Content;

namespace Play
{
    public static partial class Scenes
    {
        /// <summary>An AudioEvent prefab (not played until asked) with random clips name_1..name_n, or the one clip name.</summary>
        static AudioEvent Event(string name, float length, int clips = 1, System.Action<AudioEvent> set = null)
        {
            // Direct clips come from LayerClips with an empty layer, so with clips = 1 the single
            // clip is named plainly, and with clips = 3 they are named name_1, name_2 and name_3,
            // all of the given length; Sound puts the event on a new object with no parent.
            AudioEvent e = Sound(name, null, LayerClips(name, "", clips, length));
            // A random clip is chosen only when there is more than one to choose from.
            e.randomAudioClip = clips > 1;
            // The caller's settings are applied before Host.MakePrefab, so they are part of the
            // object that becomes the prefab.
            set?.Invoke(e);
            Host.MakePrefab(e.gameObject);
            return e;
        }

        /// <summary>
        /// Builds n clips named name + layer, with "_1".."_n" appended only when n &gt; 1; for
        /// example ("fs_walk_l", "_short", 3, 0.6f) gives fs_walk_l_short_1 to fs_walk_l_short_3,
        /// each 0.6 long, and n = 0 gives an empty array.
        /// </summary>
        static AudioClip[] LayerClips(string name, string layer, int n, float length)
        {
            var c = new AudioClip[n];
            for (int i = 0; i < n; i++) c[i] = Clip(name + layer + (n > 1 ? "_" + (i + 1) : ""), length);
            return c;
        }

        /// <summary>A sound with reverb tails: n direct clips and as many in each reverb layer, played through the reverb volumes.</summary>
        static AudioEvent Layered(string name, float length, int n, System.Action<AudioEvent> set = null)
        {
            // Each reverb layer gets as many clips as the direct sound, lengthened ×2, ×3 and ×5;
            // for fs_walk_l at 0.3 that is 0.6, 0.9 and 1.5.
            return Event(name, length, n, e =>
            {
                e.shortReverbSoundClips = LayerClips(name, "_short", n, length * 2);
                e.mediumReverbSoundClips = LayerClips(name, "_medium", n, length * 3);
                e.longReverbSoundClips = LayerClips(name, "_long", n, length * 5);
                e.reverbVolume = 0.5f;
                e.maxNumberOfVoices = 8;
                // The caller's set runs last, so it can override the reverb volume and voice limit
                // set above.
                set?.Invoke(e);
            });
        }

        /// <summary>
        /// Marks the event as a ducker; it otherwise behaves like Event, with a random clip when
        /// clips &gt; 1.
        /// </summary>
        static AudioEvent Voice(string name, float length, int clips = 1)
        {
            return Event(name, length, clips, e => e.ducker = true);
        }

        /// <summary>
        /// Loop is set before the caller's set, so a caller can still change it.
        /// </summary>
        static AudioEvent Loop(string name, float length, System.Action<AudioEvent> set = null)
        {
            return Event(name, length, 1, e => { e.loop = true; set?.Invoke(e); });
        }

        /// <summary>Falls off from full volume at the source to silence at its maxDistance.</summary>
        static AnimationCurve Falloff() { return new AnimationCurve(new Keyframe(0, 1, -1, -1), new Keyframe(1, 0, -1, -1)); }

        /// <summary>
        /// Changes the given event itself and returns it, so calls such as Distant(Event(...), 30f)
        /// can nest; it runs after Event has already called Host.MakePrefab.
        /// </summary>
        static AudioEvent Distant(AudioEvent e, float maxDistance)
        {
            e.useVolumeCurves = true;
            e.maxDistance = maxDistance;
            // Direct and reverb sound each get their own new curve instance, with the same shape.
            e.falloffCurveDirect = Falloff();
            e.falloffCurveReverb = Falloff();
            return e;
        }

        /// <summary>
        /// Puts the audio, music and Sgt Barry managers on the one managers object, and creates a
        /// new set of prefabs for them on every call.
        /// </summary>
        static partial void AddAudioManagers(GameObject managers)
        {
            Add<AudioManager>(managers, a =>
            {
                a.saraDefendThisAreaPrefab = Voice("sara_defend_this_area", 2f);
                a.saraDefendThisArea30Prefab = Voice("sara_defend_this_area_30", 2.5f);
                a.saraDefendThisArea35Prefab = Voice("sara_defend_this_area_35", 2.5f);
                a.saraDefendThisArea40Prefab = Voice("sara_defend_this_area_40", 2.5f);
                // Plays on awake but starts at zero volume, fading in over 1 and out over 1.
                a.heartbeatPrefab = Loop("heartbeat", 0.8f, e => { e.playOnAwake = true; e.volumeStartZero = true; e.fadeInTime = 1f; e.fadeOutTime = 1f; });
            });
            Add<MusicManager>(managers, m =>
            {
                // Both music loops use the public volume and have duckSafe turned off.
                m.idleMusicPrefab = Loop("music_idle", 60f, e => { e.usePublicVolume = true; e.duckSafe = false; });
                m.combatMusicPrefab = Loop("music_combat", 45f, e => { e.usePublicVolume = true; e.duckSafe = false; });
            });
            Add<SgtBarryManager>(managers, b =>
            {
                // The three debriefings are kept in the order bad, ok, good.
                b.debriefingsPrefab = new[] { Voice("barry_debrief_bad", 4f), Voice("barry_debrief_ok", 4f), Voice("barry_debrief_good", 4f) };
                // Three clips, barry_mood_1 to barry_mood_3, so the event picks one at random.
                b.moodCommentPrefab = Voice("barry_mood", 3f, 3);
                b.afterDeathPrefab = Voice("barry_after_death", 2.5f, 3);
                b.allCommentsPrefab = Voice("barry_comment", 1.5f, 5);
                // The static start and end are plain 0.4 events, not loops; only the background
                // noise between them loops, at 0.3 volume.
                b.radioStaticStartPrefab = Event("radio_static_start", 0.4f);
                b.radioBackgroundNoisePrefab = Loop("radio_background_noise", 2f, e => e.volume = 0.3f);
                b.radioStaticEndPrefab = Event("radio_static_end", 0.4f);
            });
        }

        /// <summary>
        /// When no group is given, the motion has an empty group; the bot motions are built this
        /// way.
        /// </summary>
        static LegMotion Motion(string clip, float speed, string group = "")
        {
            return new LegMotion { clip = clip, speed = speed, group = group };
        }

        /// <summary>
        /// The motion clips whose weights PlayFootstepAudio reads to pick the gait, at IMController's
        /// walk, run and sprint speeds, in the stance groups whose weights IMController sets.
        /// </summary>
        static readonly LegMotion[] PlayerMotions =
        {
            Motion("upright_hip_idle", 0f, "upright_hip"), Motion("upright_hip_walk_forward", 2.374424f, "upright_hip"), Motion("upright_hip_run_forward", 4.624561f, "upright_hip"),
            Motion("upright_aim_idle", 0f, "upright_aim"), Motion("upright_aim_walk_forward", 2.374424f, "upright_aim"), Motion("upright_aim_run_forward", 4.624561f, "upright_aim"),
            Motion("crouched_hip_walk_forward", 1.899886f, "crouched_hip"), Motion("crouched_hip_run_forward", 3.704796f, "crouched_hip"),
            Motion("crouched_aim_walk_forward", 1.899886f, "crouched_aim"), Motion("crouched_aim_run_forward", 3.704796f, "crouched_aim"),
            Motion("upright_hip_sprint", 8.248858f, "sprint"),
        };

        /// <summary>The bots' walk (normal speed) and runs (rage speed).</summary>
        static readonly LegMotion[] BotMotions = { Motion("walk_forward_a", 1.5f), Motion("run_forward_a", 3.5f), Motion("run_forward_b", 5f), Motion("run_forward_c", 6.5f) };

        /// <summary>Legs that cycle as the character moves and weight its motion clips, which the footsteps read.</summary>
        static void Legs(GameObject character, LegMotion[] motions)
        {
            // An existing LegAnimator is reused, so calling Legs on a character that already has
            // one does not add a second.
            LegAnimator legs = character.GetComponent<LegAnimator>();
            if (!legs) legs = Add<LegAnimator>(character);
            legs.motions = motions;
            Animation anim = character.animation;
            // Only a newly added Animation gets playAutomatically turned off; an existing one is
            // left as it is.
            if (!anim) anim = Add<Animation>(character, a => a.playAutomatically = false);
            // A 1-long placeholder clip is added only for motion names the Animation lacks, so
            // clips already present are kept.
            foreach (LegMotion m in motions)
                if (anim[m.clip] == null) anim.AddClip(new AnimationClip { name = m.clip, length = 1f }, m.clip);
        }

        static partial void AddPlayerAudio(GameObject player)
        {
            // Legs comes first, so the motion clips the footsteps read exist before
            // PlayFootstepAudio is added.
            Legs(player, PlayerMotions);
            Add<PlayFootstepAudio>(player, f =>
            {
                f.fsWalkPrefabL = Layered("fs_walk_l", 0.3f, 3);
                f.fsWalkPrefabR = Layered("fs_walk_r", 0.3f, 3);
                // The crouched steps are quieter, at 0.5 for walking and 0.6 for running; their
                // set runs after Layered's own settings.
                f.fsWalkCrouchedPrefabL = Layered("fs_crouch_walk_l", 0.3f, 3, e => e.volume = 0.5f);
                f.fsWalkCrouchedPrefabR = Layered("fs_crouch_walk_r", 0.3f, 3, e => e.volume = 0.5f);
                f.fsRunPrefabL = Layered("fs_run_l", 0.3f, 3);
                f.fsRunPrefabR = Layered("fs_run_r", 0.3f, 3);
                f.fsRunCrouchedPrefabL = Layered("fs_crouch_run_l", 0.3f, 3, e => e.volume = 0.6f);
                f.fsRunCrouchedPrefabR = Layered("fs_crouch_run_r", 0.3f, 3, e => e.volume = 0.6f);
                f.fsSprintPrefabL = Layered("fs_sprint_l", 0.3f, 3);
                f.fsSprintPrefabR = Layered("fs_sprint_r", 0.3f, 3);
                // Made with Event, not Layered, so it has no reverb layers; its two clips vary
                // randomly in volume and pitch.
                f.fsSprintClothesPrefab = Event("fs_sprint_clothes", 0.4f, 2, e => { e.randomVolume = true; e.randomPitch = true; });
                // Jump and landing sounds have one clip each, so Event leaves randomAudioClip off.
                f.fsJumpPrefab = Layered("fs_jump", 0.4f, 1);
                f.fsLandSprintPrefab = Layered("fs_land_sprint", 0.5f, 1);
                f.fsLandWalkPrefab = Layered("fs_land_walk", 0.4f, 1);
            });
        }

        /// <summary>
        /// Created on the first AddBotAudio call and shared by every bot after it: 0 is the walk
        /// step, 1 the run step, 2 spawn, 3 the hover hum and 4 the explosion.
        /// </summary>
        static AudioEvent[] s_BotSounds;

        static partial void AddBotAudio(GameObject bot)
        {
            if (s_BotSounds == null)
                s_BotSounds = new[]
                {
                    Distant(Event("bot_step_walk", 0.25f, 3, e => { e.randomPitch = true; e.maxNumberOfVoices = 2; }), 30f),
                    Distant(Event("bot_step_run", 0.2f, 3, e => { e.randomPitch = true; e.maxNumberOfVoices = 2; }), 40f),
                    Distant(Event("bot_spawn", 1f), 40f),
                    Distant(Loop("bot_hover_hum", 2f, e => e.volume = 0.6f), 25f),
                    Distant(OneShot("bot_explode", 1.5f), 80f),
                };
            Legs(bot, BotMotions);
            Add<PlayBotFootstepAudio>(bot, f =>
            {
                // Walking and sprinting share the walk step; only running uses the run step.
                f.fsWalkPrefabL = f.fsWalkPrefabR = f.fsSprintPrefabL = f.fsSprintPrefabR = s_BotSounds[0];
                f.fsRunPrefabL = f.fsRunPrefabR = s_BotSounds[1];
            });
            // The bot's own sounds, where its part of the start left them empty.
            SwarmBot swarm = bot.GetComponent<SwarmBot>();
            // Only empty fields are filled, so sounds a bot was given in its own setup are kept.
            if (swarm && !swarm.sndSpawnPrefab) swarm.sndSpawnPrefab = s_BotSounds[2];
            GunBot gun = bot.GetComponent<GunBot>();
            // Bots without a GunBot stop here, after the swarm check above has already run.
            if (!gun) return;
            if (!gun.sndSpawnPrefab) gun.sndSpawnPrefab = s_BotSounds[2];
            if (!gun.sndNormalPrefab) gun.sndNormalPrefab = s_BotSounds[3];
            if (!gun.sndExplodePrefab) gun.sndExplodePrefab = s_BotSounds[4];
        }

        static partial void HubAudio(Transform level)
        {
            Add<ReverbManager>(Obj("Reverb Manager", level));
            // The hall volume is kept so the intro room's volume can point to it.
            ReverbVolume hall = Add<ReverbVolume>(Trigger("Reverb Hall", level, new Vector3(0, 2, 30), new Vector3(16, 5, 36)), r =>
            {
                r.reverbLongActive = true; r.reverbLongVolumeModifier = 0.8f;
            });
            Add<ReverbVolume>(Trigger("Reverb Intro Room", level, new Vector3(0, 2, 6), new Vector3(16, 5, 12)), r =>
            {
                // The intro room turns on short reverb and names the hall as its target volume.
                r.reverbShortActive = true; r.targetReverbVolume = hall;
            });

            // The hall's room tone loop starts silent and fades in and out over 2, peaking at 0.4
            // volume.
            Add<RoomTone>(Trigger("Room Tone Hall", level, new Vector3(0, 1.5f, 30), new Vector3(16, 3, 32)), t =>
                t.roomTonePrefab = Loop("roomtone_hall", 6f, e => { e.volumeStartZero = true; e.fadeInTime = 2f; e.fadeOutTime = 2f; e.volume = 0.4f; }));

            // The stage is a trigger, and its two sounds are child objects made with Sound; they
            // are not made into prefabs, and they are listed in the SoundStage.
            GameObject stage = Trigger("Sound Stage Gates", level, new Vector3(0, 1.5f, 34), new Vector3(16, 3, 6));
            AudioEvent gateHum = Sound("gate_machinery", stage.transform, Clip("gate_machinery", 5f));
            gateHum.loop = true; gateHum.volumeStartZero = true; gateHum.fadeInTime = 1f; gateHum.fadeOutTime = 1.5f;
            AudioEvent gateBeep = Sound("gate_beeps", stage.transform, Clip("gate_beeps", 1.5f));
            Add<SoundStage>(stage, s => s.soundStageSounds = new[] { gateHum, gateBeep });

            // With a maxDistance of 6, the radio music falls to silence 6 away from its spawner.
            Add<SpawnAudioEvent>(Obj("Radio Music Spawner", level, new Vector3(7.5f, 1, 44)), s =>
                s.A_AudioPrefab = Distant(Loop("radio_music", 20f), 6f));

            Add<RadioStaticAudioEvent>(Obj("Radio Transmission", level, new Vector3(-7.5f, 1, 4)), r =>
            {
                // The transmission plays its own clip, with a separate looping static prefab at
                // half volume.
                r.directSoundClips = new[] { Clip("radio_transmission", 4f) };
                r.radioStaticPrefab = Loop("radio_static", 1f, e => e.volume = 0.5f);
                r.playAllOnAwake = true;
            });

            Add<Announcer>(Obj("Announcer", level), a =>
            {
                a.A_AudioPrefab = new[] { OneShot("announce_drill", 3f), OneShot("announce_mess_hall", 3f), OneShot("announce_armory", 3f) };
                // The announcements are placed at two loudspeakers, one in the intro room and one
                // in the hall; the delays are given as min/max ranges.
                a.positions = new[] { Obj("Loudspeaker Intro", level, new Vector3(-8, 3.5f, 8)).transform, Obj("Loudspeaker Hall", level, new Vector3(8, 3.5f, 30)).transform };
                a.initialDelay_min = 2f; a.initialDelay_max = 4f;
                a.betweenPlayDelay_min = 20f; a.betweenPlayDelay_max = 30f;
                a.loop = true;
            });

            // The war beyond the walls: a marine on the range, a creature in the bay, a titan walking past.
            Add<VirtualMarine>(Obj("Virtual Marine", level, new Vector3(14, 0, 20)), m =>
            {
                // useReverbManager is set in the marine's own set, which runs after Layered's
                // defaults; the burst fades out at 60.
                m.gunPrefab = Distant(Layered("marine_rifle_burst", 0.6f, 2, e => e.useReverbManager = true), 60f);
                m.voicePrefab = Distant(Event("marine_shout", 1.2f, 3), 40f);
                m.initialGunDelay_min = 1f; m.initialGunDelay_max = 2f; m.betweenGunDelay_min = 2f; m.betweenGunDelay_max = 5f;
                m.initialVoiceDelay_min = 2f; m.initialVoiceDelay_max = 4f; m.betweenVoiceDelay_min = 8f; m.betweenVoiceDelay_max = 15f;
                m.loop = true;
            });
            // At x = -30, the creature is well outside the level's walls at ±8.5, so its 120
            // falloff range is what lets it be heard.
            Add<VirtualSharkCreature>(Obj("Virtual Shark Creature", level, new Vector3(-30, 0, 40)), c =>
            {
                c.voicePrefab = Distant(Event("shark_creature_roar", 2.5f, 3), 120f);
                c.initialVoiceDelay_min = 2f; c.initialVoiceDelay_max = 4f; c.betweenVoiceDelay_min = 12f; c.betweenVoiceDelay_max = 20f;
                c.loop = true;
            });
            Add<VirtualTitanWalker>(Obj("Virtual Titan Walker", level, new Vector3(40, 0, 30)), t =>
            {
                t.gunPrefab = Distant(Event("titan_cannon", 1.5f, 2), 150f);
                t.voicePrefab = Distant(Event("titan_servo_groan", 2f, 2), 100f);
                t.walkPrefab = Distant(Event("titan_footfall", 1f, 2), 150f);
                t.initialGunDelay_min = 3f; t.initialGunDelay_max = 5f; t.betweenGunDelay_min = 10f; t.betweenGunDelay_max = 16f;
                t.initialVoiceDelay_min = 4f; t.initialVoiceDelay_max = 6f; t.betweenVoiceDelay_min = 15f; t.betweenVoiceDelay_max = 25f;
                // The footfall gap is kept between 1.8 and 2.2, close to a steady stride, while
                // the gun and voice gaps vary much more.
                t.initialWalkDelay_min = 0.5f; t.initialWalkDelay_max = 1f; t.betweenWalkDelay_min = 1.8f; t.betweenWalkDelay_max = 2.2f;
                t.loop = true;
            });
        }
    }
}
