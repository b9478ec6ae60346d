// Unity engine stand-in: animation types. AnimationCurve and Gradient evaluate for real; Animator,
// Animation and ParticleSystem hold their state and play nothing visible.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's animation and particle types: AnimationCurve and Gradient compute values
    /// from their keys, while Animation, Animator and ParticleSystem only record parameters, the
    /// state played and the start time, and read play progress from Time.time.
    /// </summary>
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        /// Kept as given; Evaluate uses the tangents.
        public int tangentMode { get; set; }
        public Keyframe(float time, float value) : this() { this.time = time; this.value = value; }
        public Keyframe(float time, float value, float inTangent, float outTangent) : this() { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        public int length { get { return keys.Length; } }
        public Keyframe this[int index] { get { return keys[index]; } }
        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            // A key at a time some key already has is added as well here, unlike Unity, where
            // AddKey refuses it and returns -1.
            keys = keys.Concat(new[] { key }).OrderBy(k => k.time).ToArray();
            return Array.IndexOf(keys, key);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float t = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, t), new Keyframe(timeEnd, valueEnd, t, 0));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        }

        /// Hermite interpolation between the keys around time, clamped outside the curve (Loop/PingPong wrap).
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (keys.Length == 1) return keys[0].value;
            float start = keys[0].time, end = keys[keys.Length - 1].time, len = end - start;
            if (time > end && len > 0)
            {
                if (postWrapMode == WrapMode.Loop) time = start + Mathf.Repeat(time - start, len);
                else if (postWrapMode == WrapMode.PingPong) time = start + Mathf.PingPong(time - start, len);
            }
            if (time < start && len > 0)
            {
                if (preWrapMode == WrapMode.Loop) time = start + Mathf.Repeat(time - start, len);
                else if (preWrapMode == WrapMode.PingPong) time = start + Mathf.PingPong(time - start, len);
            }
            if (time <= start) return keys[0].value;
            if (time >= end) return keys[keys.Length - 1].value;
            int i = 0;
            while (keys[i + 1].time < time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = colorKeys;
            if (ck.Length > 0)
            {
                if (time <= ck[0].time) c = ck[0].color;
                else if (time >= ck[ck.Length - 1].time) c = ck[ck.Length - 1].color;
                else
                {
                    int i = 0; while (ck[i + 1].time < time) i++;
                    c = Color.Lerp(ck[i].color, ck[i + 1].color, (time - ck[i].time) / (ck[i + 1].time - ck[i].time));
                }
            }
            var ak = alphaKeys;
            float a = 1f;
            if (ak.Length > 0)
            {
                if (time <= ak[0].time) a = ak[0].alpha;
                else if (time >= ak[ak.Length - 1].time) a = ak[ak.Length - 1].alpha;
                else
                {
                    int i = 0; while (ak[i + 1].time < time) i++;
                    a = Mathf.Lerp(ak[i].alpha, ak[i + 1].alpha, (time - ak[i].time) / (ak[i + 1].time - ak[i].time));
                }
            }
            c.a = a;
            return c;
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float time { get; set; }
        public float normalizedTime { get { return length > 0 ? time / length : 1f; } set { time = value * length; } }
        public float speed { get; set; } = 1f;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    /// Legacy animation: clips by name; Play starts the clip, whose time runs on with Time in Update-free fashion.
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        AnimationState m_Playing;
        float m_StartTime;

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name] { get { return m_States.FirstOrDefault(s => s.name == name); } }
        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip.wrapMode });
        }
        public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); }

        public bool Play() { return clip != null ? Play(clip.name) : m_States.Count > 0 && Play(m_States[0].name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            var s = this[animation];
            if (s == null && clip != null && clip.name == animation) { AddClip(clip, animation); s = this[animation]; }
            if (s == null) return false;
            m_Playing = s; s.enabled = true; s.time = 0; m_StartTime = Time.time;
            return true;
        }
        public void CrossFade(string animation) { Play(animation); }
        /// <summary>
        /// No fade takes place: fadeLength is ignored and the clip starts at once, unlike Unity,
        /// which blends into it over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void Stop() { if (m_Playing != null) m_Playing.enabled = false; m_Playing = null; }
        public void Stop(string name) { if (m_Playing != null && m_Playing.name == name) Stop(); }

        public bool isPlaying
        {
            get
            {
                if (m_Playing == null) return false;
                m_Playing.time = (Time.time - m_StartTime) * m_Playing.speed;
                var wrap = m_Playing.wrapMode == WrapMode.Default ? wrapMode : m_Playing.wrapMode;
                if (wrap == WrapMode.Loop || wrap == WrapMode.PingPong || wrap == WrapMode.ClampForever) return true;
                return m_Playing.time < m_Playing.length;
            }
        }
        public bool IsPlaying(string name) { return m_Playing != null && m_Playing.name == name && isPlaying; }

        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash; internal float m_NormalizedTime; internal float m_Length; internal bool m_Loop;
        public int fullPathHash { get { return m_Hash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public bool loop { get { return m_Loop; } }
        /// <summary>
        /// Always 1 in this stub, whatever speed the Animator has; in Unity this reports the
        /// state's speed.
        /// </summary>
        public float speed { get { return 1f; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash || Animator.StringToHash(name.Substring(name.LastIndexOf('.') + 1)) == m_Hash; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    /// A controller that plays another controller's states with some clips swapped by name.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly System.Collections.Generic.Dictionary<string, AnimationClip> m_Overrides = new System.Collections.Generic.Dictionary<string, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
            if (controller != null) animationClips = controller.animationClips;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get { AnimationClip clip; return m_Overrides.TryGetValue(name, out clip) ? clip : null; }
            set { m_Overrides[name] = value; }
        }
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    /// Holds parameters and the state last played; a state's time runs with Time.time. Without an
    /// animator asset its states have no length, so a played state counts as finished at once.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        int m_State;
        float m_StateStart;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized { get { return runtimeAnimatorController != null; } }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Params[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { object v; return m_Params.TryGetValue(id, out v) && v is bool && (bool)v; }
        public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Params[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { object v; return m_Params.TryGetValue(id, out v) && v is float ? (float)v : 0f; }
        public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { object v; return m_Params.TryGetValue(id, out v) && v is int ? (int)v : 0; }
        public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void ResetTrigger(string name) { m_Params.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Params.Remove(id); }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
        /// <summary>
        /// The layer and normalizedTime arguments are ignored, so the state always starts from its
        /// beginning, unlike Unity, which starts it at the given normalized time on the given
        /// layer.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) { m_State = stateNameHash; m_StateStart = Time.time; }
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(int stateHashName, float transitionDuration) { Play(stateHashName); }
        /// <summary>
        /// Does nothing here; in Unity this advances the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Length is always 0, and normalizedTime is only 0 in the frame of Play and 1
            // afterwards; Unity reports the state's real length and progress.
            return new AnimatorStateInfo { m_Hash = m_State, m_Length = 0f, m_NormalizedTime = Time.time > m_StateStart ? 1f : 0f };
        }
        /// Without an animator asset there are no states.
        public bool HasState(int layerIndex, int stateID) { return false; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public struct ParticleSystemMinMaxCurve
    {
        public float constant { get; set; }
        public float constantMin { get; set; }
        public float constantMax { get; set; }
        public ParticleSystemMinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constant; constantMax = constant; }
        public static implicit operator ParticleSystemMinMaxCurve(float constant) { return new ParticleSystemMinMaxCurve(constant); }
    }

    public struct ParticleSystemMinMaxGradient
    {
        public Color color { get; set; }
        public ParticleSystemMinMaxGradient(Color color) : this() { this.color = color; }
        public static implicit operator ParticleSystemMinMaxGradient(Color color) { return new ParticleSystemMinMaxGradient(color); }
    }

    /// Plays nothing: Play/Stop/Pause change its state, and a non-looping system counts as alive until
    /// its duration has passed.
    public sealed class ParticleSystem : Component
    {
        float m_PlayStart = -1f;
        bool m_Paused;

        public struct MainModule
        {
            internal ParticleSystem m_System;
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public ParticleSystemMinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public ParticleSystemMinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public ParticleSystemMinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            public ParticleSystemMinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_System;
            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
        }

        internal float m_Duration = 5f;
        internal bool m_Loop = true, m_PlayOnAwake = true, m_EmissionEnabled = true;
        internal ParticleSystemMinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f;
        internal ParticleSystemMinMaxGradient m_StartColor = Color.white;

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
            public float startLifetime { get; set; }
        }

        Particle[] m_Particles = new Particle[0];

        /// No particles are emitted here; the ones SetParticles gave are read back.
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[Math.Min(size, particles.Length)];
            Array.Copy(particles, m_Particles, m_Particles.Length);
        }

        public MainModule main { get { return new MainModule { m_System = this }; } }
        public EmissionModule emission { get { return new EmissionModule { m_System = this }; } }
        public float duration { get { return m_Duration; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }
        public float startSize { get { return m_StartSize.constant; } set { m_StartSize = value; } }
        public float startLifetime { get { return m_StartLifetime.constant; } set { m_StartLifetime = value; } }
        public float startSpeed { get { return m_StartSpeed.constant; } set { m_StartSpeed = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        /// <summary>
        /// The setter ignores its value, unlike Unity, where assigning time moves playback to that
        /// point.
        /// </summary>
        public float time { get { return m_PlayStart < 0 ? 0 : Time.time - m_PlayStart; } set { } }

        public bool isPlaying { get { return m_PlayStart >= 0 && !m_Paused && (m_Loop || time < m_Duration + m_StartLifetime.constant); } }
        public bool isStopped { get { return !isPlaying && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }

        IEnumerable<ParticleSystem> WithChildren(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var p in WithChildren(withChildren)) { p.m_PlayStart = Time.time; p.m_Paused = false; } }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (var p in WithChildren(withChildren)) { p.m_PlayStart = -1; p.m_Paused = false; } }
        /// <summary>
        /// The stop behaviour is ignored: the system only stops and its particles stay. In Unity,
        /// StopEmittingAndClear also removes them.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var p in WithChildren(withChildren)) p.m_Paused = true; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var p in WithChildren(withChildren)) p.m_Particles = new Particle[0]; }
        /// <summary>
        /// Simulate does nothing in any of these overloads, unlike Unity, which fast-forwards the
        /// system by t seconds.
        /// </summary>
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { return WithChildren(withChildren).Any(p => p.isPlaying); }
    }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
    }
}
