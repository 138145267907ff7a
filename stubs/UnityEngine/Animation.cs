// Stand-in for Unity's Animator and its controller and clips. Parameters are plain state; the
// current state (set by Play) advances its normalized time with time and speed. No animation is
// played: where Unity's animator would run a state's behaviours or raise an animation event, the
// host calls them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
        public AnimationClip() { }
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] m_Clips;
        public RuntimeAnimatorController() { m_Clips = new AnimationClip[0]; }
        public RuntimeAnimatorController(params AnimationClip[] clips) { m_Clips = clips; }
        public AnimationClip[] animationClips { get { return m_Clips; } }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float speed { get; internal set; }
        public bool IsName(string name) { return m_Name == name; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour, ITicked
    {
        internal readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        internal readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        internal readonly List<string> m_TriggerHistory = new List<string>();
        string m_State;
        float m_StateTime;

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        public bool isInitialized { get { return runtimeAnimatorController != null && isActiveAndEnabled; } }

        /// <summary>
        /// The trigger stays true until ResetTrigger is called, because no transition here consumes
        /// it, as one does in Unity's animator.
        /// </summary>
        public void SetTrigger(string name) { m_Bools[name] = true; m_TriggerHistory.Add(name); }
        public void ResetTrigger(string name) { m_Bools[name] = false; }
        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { return m_Bools.TryGetValue(name, out bool v) && v; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out float v) ? v : 0f; }
        public void SetInteger(string name, int value) { m_Ints[name] = value; }
        public int GetInteger(string name) { return m_Ints.TryGetValue(name, out int v) ? v : 0; }

        AnimationClip StateClip
        {
            get { return runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == m_State); }
        }

        float StateLength { get { AnimationClip c = StateClip; return c != null ? c.length : 1f; } }

        /// <summary>Switches to the named state (its clip is the controller's clip of that name) at the given normalized time.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            m_State = stateName;
            m_StateTime = (float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime) * StateLength;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float length = StateLength;
            return new AnimatorStateInfo { m_Name = m_State, length = length, speed = speed, normalizedTime = length > 0 ? m_StateTime / length : 0f };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip c = StateClip;
            return c == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = c } };
        }

        /// <summary>
        /// Always false here, while Unity's animator reports true while a transition blends two
        /// states.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }

        void ITicked.Tick(float deltaTime)
        {
            if (m_Enabled && m_State != null) m_StateTime += deltaTime * speed;
        }
    }
}
