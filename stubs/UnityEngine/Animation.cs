// Part of the plain stand-in of the Unity engine (stubs/UnityEngine): legacy animation without bones.
// An Animation holds states made from the clips it is given; states advance with time (wrap modes,
// speed, layers, weights, fades, queues) and a clip's events are sent to the object's scripts as the
// engine's animation events are. No curve is applied to a transform: times, weights and events are
// what the game reads. AnimationCurve evaluates keyframes (Hermite) for the scripts that use curves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Animations are kept as bookkeeping only. AddClip turns a clip, or a frame range of one, into
    /// a named state and replaces any state already using that name; for a frame range, the events
    /// are shifted to the sub-clip's own time. Play, CrossFade, Blend and the queue functions set a
    /// state's enabled flag, weight and fades, and they stop or fade out the non-additive states on
    /// its layer (all states with StopAll). Once per frame, UpdateAll advances each enabled state
    /// by dt times its speed and steps its fade. It collects the events passed, in the order of
    /// travel, and sends them only after all states have moved. Then it starts queued entries in
    /// turn until one is still blocked. A state's wrap mode is its own, else its clip's, else the
    /// Animation's, and Default acts as Once.
    /// </summary>
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public sealed class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public float floatParameter;
        public int intParameter;
        public string stringParameter = "";
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
        /// <summary>The state that fired the event (set as it is sent).</summary>
        public AnimationState animationState;
    }

    public sealed class AnimationClip : Object
    {
        List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public float length { get; set; }
        public float frameRate { get; set; } = 30f;
        public WrapMode wrapMode { get; set; }
        public AnimationClip() { }
        public void AddEvent(AnimationEvent evt) { if (evt != null) m_Events.Add(evt); }
        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set { m_Events = value == null ? new List<AnimationEvent>() : value.Where(e => e != null).ToList(); }
        }
        internal List<AnimationEvent> EventList { get { return m_Events; } }
        internal override Object CloneAsset()
        {
            var c = (AnimationClip)MemberwiseClone();
            c.m_Events = new List<AnimationEvent>(m_Events);
            return c;
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public sealed class AnimationCurve
    {
        Keyframe[] m_Keys;
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set { m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
        }
        public int length { get { return m_Keys.Length; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k.Length == 0) return 0f;
            // Before the first key and after the last, the end values are held, as with Unity's
            // default wrap. This curve has no preWrapMode or postWrapMode, so it cannot loop or
            // ping-pong outside its keys the way Unity's can.
            if (k.Length == 1 || time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time >= k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }

        /// <summary>Adds a key with a smooth tangent from its neighbours; -1 if a key is already at that time.</summary>
        public int AddKey(float time, float value)
        {
            if (m_Keys.Any(x => x.time == time)) return -1;
            var list = m_Keys.ToList();
            int i = list.Count(x => x.time < time);
            float tangent = 0f;
            if (list.Count > 0)
            {
                Keyframe prev = i > 0 ? list[i - 1] : new Keyframe(time, value);
                Keyframe next = i < list.Count ? list[i] : new Keyframe(time, value);
                if (next.time > prev.time) tangent = (next.value - prev.value) / (next.time - prev.time);
            }
            list.Insert(i, new Keyframe(time, value, tangent, tangent));
            m_Keys = list.ToArray();
            return i;
        }
        public int AddKey(Keyframe key)
        {
            if (m_Keys.Any(x => x.time == key.time)) return -1;
            var list = m_Keys.ToList();
            int i = list.Count(x => x.time < key.time);
            list.Insert(i, key);
            m_Keys = list.ToArray();
            return i;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float t = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal Animation m_Owner;
        internal AnimationClip m_Clip;
        internal bool m_Enabled, m_Fresh;
        internal float m_Time, m_Weight, m_Speed = 1f, m_Length;
        internal WrapMode m_WrapMode;
        internal bool m_Fading, m_StopAtZero;
        internal float m_FadeTarget, m_FadeRate;
        internal List<(Transform mix, bool recursive)> m_Mixing = new List<(Transform, bool)>();

        internal AnimationState(Animation owner, AnimationClip clip, string name, float length)
        {
            m_Owner = owner; m_Clip = clip; this.name = name; m_Length = length;
        }

        internal override bool IsAlive
        {
            get
            {
                Animation a = m_Owner;
                return !ReferenceEquals(a, null) && !a.m_Destroyed && (a.m_GameObject == null || !a.m_GameObject.m_Destroyed) && a.m_States.Exists(x => ReferenceEquals(x, this));
            }
        }

        public string name { get; set; }
        public AnimationClip clip { get { return m_Clip; } }
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (value == m_Enabled) return;
                m_Enabled = value;
                if (value) m_Fresh = true; else m_Fading = false;
            }
        }
        /// <summary>Setting the weight by hand ends a running fade.</summary>
        public float weight { get { return m_Weight; } set { m_Weight = value; m_Fading = false; } }
        public float time
        {
            get
            {
                if (EffectiveWrap == WrapMode.PingPong && m_Time > m_Length) return 2f * m_Length - m_Time;
                return m_Time;
            }
            set { m_Time = value; if (value == 0f) m_Fresh = true; }
        }
        public float normalizedTime { get { return m_Length > 0f ? time / m_Length : 0f; } set { time = value * m_Length; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public float normalizedSpeed { get { return m_Length > 0f ? m_Speed / m_Length : 0f; } set { m_Speed = value * m_Length; } }
        public float length { get { return m_Length; } }
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        /// <summary>The state's own wrap mode, else its clip's, else the Animation's.</summary>
        public WrapMode wrapMode
        {
            get
            {
                if (m_WrapMode != WrapMode.Default) return m_WrapMode;
                if (m_Clip != null && m_Clip.wrapMode != WrapMode.Default) return m_Clip.wrapMode;
                return ReferenceEquals(m_Owner, null) ? WrapMode.Default : m_Owner.wrapMode;
            }
            set { m_WrapMode = value; }
        }
        internal WrapMode EffectiveWrap { get { WrapMode w = wrapMode; return w == WrapMode.Default ? WrapMode.Once : w; } }

        public void AddMixingTransform(Transform mix) { AddMixingTransform(mix, true); }
        /// <summary>
        /// Mixing transforms are only recorded here and changed to the copy's transforms on
        /// cloning. With no curves applied they affect nothing, whereas in Unity they limit the
        /// state's animation to that transform (and its children when recursive).
        /// </summary>
        public void AddMixingTransform(Transform mix, bool recursive) { RemoveMixingTransform(mix); m_Mixing.Add((mix, recursive)); }
        public void RemoveMixingTransform(Transform mix) { m_Mixing.RemoveAll(m => m.mix == mix); }

        internal void StopNow() { m_Enabled = false; m_Weight = 0f; m_Time = 0f; m_Fading = false; m_Fresh = false; }
        internal void Rewind() { m_Time = 0f; m_Fresh = true; }
        internal void FadeTo(float target, float length, bool stopAtZero)
        {
            m_StopAtZero = stopAtZero;
            if (length <= 0f)
            {
                m_Weight = target; m_Fading = false;
                if (stopAtZero && target <= 0f) StopNow();
                return;
            }
            m_Fading = true; m_FadeTarget = target;
            m_FadeRate = Math.Max(Math.Abs(target - m_Weight), 1e-6f) / length;
        }

        internal AnimationState CloneFor(Animation owner, Func<object, object> remap)
        {
            var s = (AnimationState)MemberwiseClone();
            s.m_Owner = owner;
            s.m_Clip = (AnimationClip)remap(m_Clip);
            s.m_Mixing = new List<(Transform, bool)>();
            foreach (var m in m_Mixing) s.m_Mixing.Add(((Transform)remap(m.mix), m.recursive));
            return s;
        }

        /// <summary>Moves the time by delta under the wrap mode; the events passed are added to fired in order.</summary>
        internal void Advance(float delta, List<(AnimationState, AnimationEvent)> fired)
        {
            WrapMode wrap = EffectiveWrap;
            float len = m_Length, t0 = m_Time, t1 = t0 + delta;
            bool fresh = m_Fresh && t0 == 0f;
            m_Fresh = false;
            if (delta == 0f) return;
            List<AnimationEvent> evs = m_Clip?.EventList;
            bool hasEvents = evs != null && evs.Count > 0;
            if (wrap == WrapMode.Loop || wrap == WrapMode.PingPong)
            {
                if (len <= 0f) { m_Time = 0f; return; }
                float period = wrap == WrapMode.Loop ? len : 2f * len;
                if (hasEvents)
                {
                    var hits = new List<(float at, AnimationEvent e)>();
                    foreach (AnimationEvent e in evs)
                    {
                        Collect(hits, e, e.time, period, t0, t1, fresh);
                        if (wrap == WrapMode.PingPong && e.time > 0f && e.time < len) Collect(hits, e, 2f * len - e.time, period, t0, t1, fresh);
                    }
                    AddInOrder(hits, delta, fired);
                }
                m_Time = t1 - (float)Math.Floor(t1 / period) * period;
                if (m_Time >= period || m_Time < 0f) m_Time = 0f;
                return;
            }
            // Once, Clamp: the time stays within the clip; ClampForever holds the last frame while its time runs on.
            float end = delta > 0f ? Math.Min(t1, len) : Math.Max(t1, 0f);
            if (hasEvents && (delta < 0f || t0 < len))
            {
                var hits = new List<(float at, AnimationEvent e)>();
                foreach (AnimationEvent e in evs) Collect(hits, e, e.time, 0f, t0, end, fresh);
                AddInOrder(hits, delta, fired);
            }
            bool past = delta > 0f ? t1 >= len : t1 <= 0f;
            if (!past) m_Time = t1;
            else if (wrap == WrapMode.ClampForever) m_Time = delta > 0f ? t1 : end;
            else StopNow();
        }

        // An event at pos (+ k periods when period > 0) fires when the advance from t0 to t1 passes it:
        // the start t0 is excluded unless the state has just started there (and the event is at the clip's own time, not one period on).
        void Collect(List<(float, AnimationEvent)> hits, AnimationEvent e, float pos, float period, float t0, float t1, bool fresh)
        {
            float lo = Math.Min(t0, t1), hi = Math.Max(t0, t1);
            if (period <= 0f) { if (Passes(pos, lo, hi, t0, fresh)) hits.Add((pos, e)); return; }
            long k0 = (long)Math.Floor((lo - pos) / period), k1 = (long)Math.Ceiling((hi - pos) / period);
            if (k1 - k0 > 10000) k1 = k0 + 10000;
            for (long k = k0; k <= k1; k++)
            {
                float at = pos + k * period;
                if (Passes(at, lo, hi, t0, fresh && k == 0)) hits.Add((at, e));
            }
        }
        static bool Passes(float at, float lo, float hi, float t0, bool fresh)
        {
            if (at < lo || at > hi) return false;
            return at != t0 || fresh;
        }
        void AddInOrder(List<(float at, AnimationEvent e)> hits, float delta, List<(AnimationState, AnimationEvent)> fired)
        {
            IEnumerable<(float at, AnimationEvent e)> ordered = delta > 0f ? hits.OrderBy(h => h.at) : hits.OrderByDescending(h => h.at);
            foreach (var h in ordered) fired.Add((this, h.e));
        }

        /// <summary>Moves a running fade one step; a cross-faded state that reaches weight 0 stops.</summary>
        internal void StepFade(float dt)
        {
            if (!m_Fading || !m_Enabled) return;
            float step = m_FadeRate * dt;
            if (Math.Abs(m_FadeTarget - m_Weight) <= step) { m_Weight = m_FadeTarget; m_Fading = false; }
            else m_Weight += Math.Sign(m_FadeTarget - m_Weight) * step;
            if (!m_Fading && m_StopAtZero && m_Weight <= 0f) StopNow();
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        internal List<AnimationState> m_States = new List<AnimationState>();
        class Queued { public AnimationState state; public PlayMode mode; public float fade; public bool cross; }
        List<Queued> m_Queue = new List<Queued>();
        AnimationClip m_Clip;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool playAutomatically = true;
        /// <summary>
        /// This flag is stored and copied, but UpdateAll still advances every Animation once per
        /// frame whatever its value. In Unity, a component with animatePhysics set is updated in
        /// the physics loop instead.
        /// </summary>
        public bool animatePhysics;
        public WrapMode wrapMode;
        public bool isPlaying { get { return m_States.Any(s => s.m_Enabled); } }

        public AnimationState this[string name] { get { return name == null ? null : m_States.FirstOrDefault(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return m_States.ToList().GetEnumerator(); }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) { Host.LogError("Animation.AddClip: clip is null (" + newName + ")"); return; }
            AddState(clip, newName, clip.length);
        }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName, firstFrame, lastFrame, false); }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame)
        {
            if (clip == null) { Host.LogError("Animation.AddClip: clip is null (" + newName + ")"); return; }
            float rate = clip.frameRate > 0f ? clip.frameRate : 30f;
            float start = firstFrame / rate, len = Math.Max(0, lastFrame - firstFrame + (addLoopFrame ? 1 : 0)) / rate;
            var sub = new AnimationClip { name = newName, length = len, frameRate = clip.frameRate, wrapMode = clip.wrapMode };
            foreach (AnimationEvent e in clip.EventList.Where(e => e.time >= start - 1e-6f && e.time <= start + len + 1e-6f))
                sub.AddEvent(new AnimationEvent
                {
                    functionName = e.functionName, time = e.time - start, floatParameter = e.floatParameter, intParameter = e.intParameter,
                    stringParameter = e.stringParameter, objectReferenceParameter = e.objectReferenceParameter, messageOptions = e.messageOptions
                });
            AddState(sub, newName, len);
        }
        AnimationState AddState(AnimationClip clip, string name, float length)
        {
            AnimationState old = this[name];
            if (old is object) { m_States.RemoveAll(x => ReferenceEquals(x, old)); m_Queue.RemoveAll(q => ReferenceEquals(q.state, old)); }
            var s = new AnimationState(this, clip, name, length);
            m_States.Add(s);
            return s;
        }
        public void RemoveClip(string clipName)
        {
            m_States.RemoveAll(s => s.name == clipName);
            m_Queue.RemoveAll(q => !m_States.Exists(x => ReferenceEquals(x, q.state)));
        }
        public void RemoveClip(AnimationClip clip)
        {
            m_States.RemoveAll(s => s.m_Clip == clip);
            m_Queue.RemoveAll(q => !m_States.Exists(x => ReferenceEquals(x, q.state)));
        }

        AnimationState Find(string name, string verb)
        {
            AnimationState s = this[name];
            if (s is null) Host.LogError("The animation state " + name + " could not be " + verb + " because it couldn't be found!");
            return s;
        }
        AnimationState DefaultState()
        {
            if (m_Clip == null) return null;
            return m_States.FirstOrDefault(s => s.m_Clip == m_Clip && s.name == m_Clip.name)
                ?? m_States.FirstOrDefault(s => s.m_Clip == m_Clip)
                ?? AddState(m_Clip, m_Clip.name, m_Clip.length);
        }
        // The states a Play or CrossFade of s stops: the others of its layer (all with StopAll); additive ones stay.
        IEnumerable<AnimationState> Others(AnimationState s, PlayMode mode)
        {
            return m_States.Where(o => !ReferenceEquals(o, s) && (mode == PlayMode.StopAll || (o.layer == s.layer && o.blendMode != AnimationBlendMode.Additive))).ToList();
        }

        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode)
        {
            AnimationState s = DefaultState();
            if (s is null) return false;
            PlayState(s, mode);
            return true;
        }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = Find(animation, "played");
            if (s is null) return false;
            PlayState(s, mode);
            return true;
        }
        void PlayState(AnimationState s, PlayMode mode)
        {
            if (!s.m_Enabled) { s.Rewind(); s.m_Enabled = true; }
            s.m_Fading = false;
            s.m_Weight = 1f;
            foreach (AnimationState o in Others(s, mode)) if (o.m_Enabled || o.m_Weight != 0f) o.StopNow();
        }

        public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }
        public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            AnimationState s = Find(animation, "played");
            if (s is object) CrossFadeState(s, fadeLength, mode);
        }
        void CrossFadeState(AnimationState s, float fadeLength, PlayMode mode)
        {
            if (!s.m_Enabled) { s.Rewind(); s.m_Enabled = true; s.m_Weight = 0f; }
            s.FadeTo(1f, fadeLength, false);
            foreach (AnimationState o in Others(s, mode)) if (o.m_Enabled) o.FadeTo(0f, fadeLength, true);
        }

        public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
        public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            AnimationState s = Find(animation, "blended");
            if (s is null) return;
            if (!s.m_Enabled) { s.m_Enabled = true; s.m_Fresh = s.m_Time == 0f; }
            s.FadeTo(targetWeight, fadeLength, false);
        }

        public AnimationState PlayQueued(string animation) { return Enqueue(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer, 0f, false); }
        public AnimationState PlayQueued(string animation, QueueMode queue) { return Enqueue(animation, queue, PlayMode.StopSameLayer, 0f, false); }
        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) { return Enqueue(animation, queue, mode, 0f, false); }
        public AnimationState CrossFadeQueued(string animation) { return Enqueue(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer, 0.3f, true); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return Enqueue(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer, fadeLength, true); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return Enqueue(animation, queue, PlayMode.StopSameLayer, fadeLength, true); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode) { return Enqueue(animation, queue, mode, fadeLength, true); }
        AnimationState Enqueue(string animation, QueueMode queue, PlayMode mode, float fade, bool cross)
        {
            AnimationState s = Find(animation, "queued");
            if (s is null) return null;
            var q = new Queued { state = s, mode = mode, fade = fade, cross = cross };
            if (queue == QueueMode.PlayNow || !Blocked(q)) Start(q);
            else m_Queue.Add(q);
            return s;
        }
        // A queued state waits while a state it would stop (itself included) still plays, or an earlier entry waits.
        bool Blocked(Queued q)
        {
            return m_States.Any(o => o.m_Enabled && (ReferenceEquals(o, q.state) || q.mode == PlayMode.StopAll || (o.layer == q.state.layer && o.blendMode != AnimationBlendMode.Additive)));
        }
        void Start(Queued q)
        {
            if (q.cross) CrossFadeState(q.state, q.fade, q.mode);
            else PlayState(q.state, q.mode);
        }

        public void Stop() { m_Queue.Clear(); foreach (AnimationState s in m_States) s.StopNow(); }
        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s is null) return;
            m_Queue.RemoveAll(q => ReferenceEquals(q.state, s));
            s.StopNow();
        }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s is object && s.m_Enabled; }
        public void Rewind() { foreach (AnimationState s in m_States) s.Rewind(); }
        public void Rewind(string name) { AnimationState s = this[name]; if (s is object) s.Rewind(); }

        internal override void EngineEnable()
        {
            if (playAutomatically && m_Clip != null) Play();
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            var src = (Animation)source;
            m_Clip = (AnimationClip)remap(src.m_Clip);
            playAutomatically = src.playAutomatically;
            animatePhysics = src.animatePhysics;
            wrapMode = src.wrapMode;
            m_States = src.m_States.Select(s => s.CloneFor(this, remap)).ToList();
            m_Queue = new List<Queued>();
        }

        /// <summary>Called by the host once per frame after Update: advances, fades and fires the clips' events.</summary>
        internal static void UpdateAll(float dt)
        {
            foreach (Animation a in Host.Behaviours<Animation>().ToList())
            {
                if (!a.m_Enabled || a.m_Destroyed) continue;
                var fired = new List<(AnimationState, AnimationEvent)>();
                foreach (AnimationState s in a.m_States.ToList())
                {
                    if (!s.m_Enabled) continue;
                    s.Advance(dt * s.m_Speed, fired);
                    s.StepFade(dt);
                }
                foreach (var (s, e) in fired)
                {
                    if (a.m_Destroyed || a.m_GameObject.m_Destroyed) break;
                    a.SendEvent(s, e);
                }
                foreach (Queued q in a.m_Queue.ToList())
                {
                    if (!a.m_Queue.Contains(q)) continue;
                    if (!q.state.IsAlive) { a.m_Queue.Remove(q); continue; }
                    if (a.Blocked(q)) break;
                    a.m_Queue.Remove(q);
                    a.Start(q);
                }
            }
        }

        /// <summary>Sends an event to the object's scripts as SendMessage does, the argument fitted to each receiver.</summary>
        void SendEvent(AnimationState s, AnimationEvent e)
        {
            GameObject go = m_GameObject;
            if (!go.m_Active) return;
            e.animationState = s;
            bool received = false;
            foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.m_Destroyed || string.IsNullOrEmpty(e.functionName)) continue;
                MethodInfo m = Host.FindMethod(mb.GetType(), e.functionName);
                if (m == null) continue;
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    object arg;
                    if (pt == typeof(AnimationEvent) || pt == typeof(object)) arg = e;
                    else if (pt == typeof(string)) arg = e.stringParameter;
                    else if (pt == typeof(float)) arg = e.floatParameter;
                    else if (pt == typeof(double)) arg = (double)e.floatParameter;
                    else if (pt == typeof(int)) arg = e.intParameter;
                    else if (pt == typeof(bool)) arg = e.intParameter != 0;
                    else if (pt.IsEnum) arg = Enum.ToObject(pt, e.intParameter);
                    else if (typeof(Object).IsAssignableFrom(pt)) arg = pt.IsInstanceOfType(e.objectReferenceParameter) ? e.objectReferenceParameter : null;
                    else
                    {
                        Host.LogError("Failed to call AnimationEvent " + e.functionName + " of class " + mb.GetType().Name +
                            ".\nThe function must have either 0 or 1 parameters and the parameter can only be: string, float, int, enum, Object and AnimationEvent.");
                        continue;
                    }
                    args = new[] { arg };
                }
                object result = null;
                try { result = m.Invoke(mb, args); }
                catch (TargetInvocationException ex) { Host.LogException(ex.InnerException); }
                if (result is IEnumerator routine) Host.StartCoroutine(mb, routine, null);
            }
            if (!received && e.messageOptions == SendMessageOptions.RequireReceiver)
                Host.LogError("AnimationEvent '" + e.functionName + "' has no receiver! Are you missing a component?");
        }
    }
}
