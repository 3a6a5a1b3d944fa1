// Part of the plain stand-in of the Unity engine (stubs/UnityEngine): audio without a sound card.
// A source plays its clip for clip.length / |pitch| seconds of unscaled frame time (forever when
// looping); each start of a clip prints one "audio: ..." line, the speaker's stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's audio by bookkeeping instead of sound: Play and PlayOneShot add a source to
    /// the shared s_Sources list through Track and write an announcement to Log. The host's
    /// per-frame UpdateAll then advances each listed source by Host.FrameTime times |pitch|. It
    /// stops sources that are no longer live, ends non-looping clips and drops sources with nothing
    /// left to play. AudioListener.Reset clears the listener settings, the log and the source list
    /// together.
    /// </summary>
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

    public sealed class AudioClip : Object
    {
        public AudioClip() { }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
        /// <summary>Seconds (blank placeholder clips have only a name and a length).</summary>
        public float length { get; set; }
    }

    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        internal AudioListener() { }
        public static float volume { get { return s_Volume; } set { s_Volume = Mathf.Clamp01(value); } }
        public static bool pause { get; set; }
        internal static void Reset() { s_Volume = 1f; pause = false; AudioSource.Log.Clear(); AudioSource.s_Sources.Clear(); }
    }

    public sealed class AudioSource : Behaviour
    {
        const double Eps = 1e-5;
        /// <summary>Every "audio: ..." line heard since the last reset (without the time prefix).</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>The sources that are playing, waiting on a delay, paused or have one-shot voices.</summary>
        internal static readonly List<AudioSource> s_Sources = new List<AudioSource>();

        sealed class Voice { public AudioClip clip; public float scale; public double time; public int startFrame; }

        // settings (copied by Instantiate)
        AudioClip m_Clip;
        float m_Volume = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float rolloffFactor { get; set; } = 1f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }

        // runtime state (reset by CopyFrom; the readonly list is never copied)
        bool m_Playing, m_Paused, m_DestroyWhenDone;
        double m_Time, m_Delay;
        int m_StartFrame;
        readonly List<Voice> m_OneShots = new List<Voice>();

        internal AudioSource() { }

        public AudioClip clip
        {
            get { return m_Clip; }
            set { if (!ReferenceEquals(value, m_Clip) && m_Playing) StopMain(); m_Clip = value; }
        }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public float time
        {
            get { return (float)m_Time; }
            set { m_Time = Math.Max(0f, m_Clip != null ? Math.Min(value, m_Clip.length) : value); }
        }

        bool Live
        {
            get
            {
                GameObject g = m_GameObject;
                return !m_Destroyed && m_Enabled && g != null && !g.m_Destroyed && g.m_Active && !g.m_IsPrefab;
            }
        }

        public void Play() { Play(0UL); }
        /// <summary>Starts after delay samples at 44100 Hz.</summary>
        public void Play(ulong delay)
        {
            if (m_Paused)
            {
                m_Paused = false;
                if (m_Playing) return;
            }
            if (m_Clip == null || !Live) return;
            m_Playing = true;
            m_Time = 0;
            m_Delay = delay / 44100.0;
            m_StartFrame = Time.frameCount;
            Track();
            if (m_Delay <= 0) Announce(m_Clip, 1f, loop);
        }

        public void Stop()
        {
            StopMain();
            m_OneShots.Clear();
            m_Paused = false;
            s_Sources.Remove(this);
        }

        public void Pause() { if (m_Playing || m_OneShots.Count > 0) m_Paused = true; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !Live) return;
            m_OneShots.Add(new Voice { clip = clip, scale = volumeScale, startFrame = Time.frameCount });
            Track();
            Announce(clip, volumeScale, false);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.volume = volume;
            s.m_DestroyWhenDone = true;
            s.Play();
        }

        void StopMain() { m_Playing = false; m_Time = 0; m_Delay = 0; }
        void Track() { if (!s_Sources.Contains(this)) s_Sources.Add(this); }
        bool Busy { get { return m_Playing || m_OneShots.Count > 0; } }

        void Announce(AudioClip c, float scale, bool looping)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            float vol = m_Volume * scale;
            bool listener = AudioListener.volume < 1f && !ignoreListenerVolume;
            float heard = mute ? 0f : vol * (listener ? AudioListener.volume : 1f);
            string line = "audio: " + c.name + " on " + (transform.parent != null ? transform.parent.name + "/" : "") + m_GameObject.name + " vol " + vol.ToString("0.00", inv)
                + (listener ? " listener " + AudioListener.volume.ToString("0.00", inv) : "")
                + " pitch " + pitch.ToString("0.00", inv) + " at " + transform.position
                + (looping ? " loop" : "") + (heard <= 0f ? " (muted)" : "");
            Log.Add(line);
            Debug.Write(line);
        }

        /// <summary>playOnAwake: a source enabled on an active object with a clip plays.</summary>
        internal override void EngineEnable() { if (playOnAwake && m_Clip != null && !m_Playing) Play(); }
        internal override void EngineDisable() { Stop(); }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            m_Playing = m_Paused = m_DestroyWhenDone = false;
            m_Time = m_Delay = 0;
            m_StartFrame = 0;
        }

        /// <summary>Called by the host once per frame after LateUpdate: advances the playing sources.</summary>
        internal static void UpdateAll()
        {
            foreach (AudioSource s in s_Sources.ToArray())
            {
                if (!s.Live) s.Stop();
                else if (!s.m_Paused && !(AudioListener.pause && !s.ignoreListenerPause)) s.Advance(Host.FrameTime);
                if (!s.Busy) s_Sources.Remove(s);
            }
        }

        void Advance(double dt)
        {
            int frame = Time.frameCount;
            double rate = Math.Abs(pitch);
            if (m_Playing && m_StartFrame != frame)
            {
                if (m_Clip == null) StopMain();
                else
                {
                    if (m_Delay > 0)
                    {
                        m_Delay -= dt;
                        if (m_Delay <= Eps) { m_Time = Math.Max(0, -m_Delay) * rate; m_Delay = 0; Announce(m_Clip, 1f, loop); }
                    }
                    else m_Time += dt * rate;
                    double len = m_Clip.length;
                    if (m_Delay <= 0 && m_Time >= len - Eps)
                    {
                        if (loop) m_Time = len > 0 ? Math.Max(0, m_Time - len * Math.Floor((m_Time + Eps) / len)) : 0;
                        else
                        {
                            StopMain();
                            if (m_DestroyWhenDone) Destroy(gameObject);
                        }
                    }
                }
            }
            for (int i = m_OneShots.Count - 1; i >= 0; i--)
            {
                Voice v = m_OneShots[i];
                if (v.startFrame == frame) continue;
                v.time += dt * rate;
                if (v.clip == null || v.time >= v.clip.length - Eps) m_OneShots.RemoveAt(i);
            }
        }
    }
}
