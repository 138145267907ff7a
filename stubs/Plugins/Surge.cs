// Stand-in for the Surge tween library (Pixelplacement.Tween): value, position, local scale and
// colour tweens with delay, an easing curve, start and complete callbacks, driven every frame by
// the engine stand-in. A new tween of the same kind on the same target replaces the running one;
// a tween whose target was destroyed ends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pixelplacement.TweenSystem
{
    public abstract class TweenBase
    {
        public int targetInstanceID;
        public Tween.TweenType tweenType;
        public Tween.TweenStatus Status;
        internal Object m_Target;
        internal float m_Elapsed, m_Duration, m_Delay;
        internal AnimationCurve m_Curve;
        internal Tween.LoopType m_Loop;
        internal Action m_Start, m_Complete;
        internal bool m_ObeyTimescale, m_Started;

        internal abstract void Apply(float percentage);

        public void Stop() { Status = Tween.TweenStatus.Stopped; }

        /// <summary>Advances the tween by one frame; false once it has ended.</summary>
        internal bool Tick()
        {
            if (Status == Tween.TweenStatus.Stopped) return false;
            if (m_Target is object && !m_Target) return false;
            m_Elapsed += m_ObeyTimescale ? Time.deltaTime : Time.unscaledDeltaTime;
            if (m_Elapsed < m_Delay) return true;
            if (!m_Started)
            {
                m_Started = true;
                Status = Tween.TweenStatus.Running;
                m_Start?.Invoke();
                if (Status == Tween.TweenStatus.Stopped) return false;
            }
            float t = m_Duration <= 0f ? 1f : Mathf.Clamp01((m_Elapsed - m_Delay) / m_Duration);
            Apply(m_Curve != null ? m_Curve.Evaluate(t) : t);
            if (t < 1f) return true;
            if (m_Loop == Tween.LoopType.Loop) { m_Elapsed = m_Delay; return true; }
            Status = Tween.TweenStatus.Stopped;
            m_Complete?.Invoke();
            return false;
        }
    }

    internal sealed class LerpTween<T> : TweenBase
    {
        internal Func<T> m_From;
        internal T m_Start0, m_End;
        internal bool m_HasStart;
        internal Func<T, T, float, T> m_Lerp;
        internal Action<T> m_Set;

        internal override void Apply(float percentage)
        {
            if (!m_HasStart) { m_Start0 = m_From(); m_HasStart = true; }
            m_Set(m_Lerp(m_Start0, m_End, percentage));
        }
    }
}

namespace Pixelplacement
{
    using Pixelplacement.TweenSystem;

    public static class Tween
    {
        public enum TweenType { Value, Position, LocalScale, Color }
        public enum TweenStatus { Delayed, Running, Stopped }
        /// <summary>
        /// This stub has no PingPong entry, which Surge's own LoopType offers beside None and Loop.
        /// </summary>
        public enum LoopType { None, Loop }

        public static AnimationCurve EaseLinear = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        public static AnimationCurve EaseInOut = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));

        static readonly List<TweenBase> s_Tweens = new List<TweenBase>();

        static Tween()
        {
            Host.s_FrameHooks.Add(() =>
            {
                foreach (TweenBase t in s_Tweens.ToList())
                    if (!t.Tick()) s_Tweens.Remove(t);
            });
            Host.s_ResetHooks.Add(s_Tweens.Clear);
        }

        /// <summary>Stops the running tweens of the given kind on the target with that instance id.</summary>
        public static void Stop(int targetInstanceID, TweenType tweenType)
        {
            foreach (TweenBase t in s_Tweens.Where(t => t.targetInstanceID == targetInstanceID && t.tweenType == tweenType)) t.Stop();
        }

        static TweenBase Run<T>(Object target, TweenType type, Func<T> from, T? start, T end, Action<T> set, Func<T, T, float, T> lerp,
            float duration, float delay, AnimationCurve easeCurve, LoopType loop, Action startCallback, Action completeCallback, bool obeyTimescale) where T : struct
        {
            var tween = new LerpTween<T>
            {
                m_Target = target, targetInstanceID = target != null ? target.GetInstanceID() : -1, tweenType = type,
                m_From = from, m_HasStart = start.HasValue, m_Start0 = start ?? default(T), m_End = end, m_Set = set, m_Lerp = lerp,
                m_Duration = duration, m_Delay = delay, m_Curve = easeCurve, m_Loop = loop,
                m_Start = startCallback, m_Complete = completeCallback, m_ObeyTimescale = obeyTimescale, Status = TweenStatus.Delayed
            };
            if (target != null) Stop(tween.targetInstanceID, type);
            s_Tweens.Add(tween);
            return tween;
        }

        public static TweenBase Value(float startValue, float endValue, Action<float> valueUpdatedCallback, float duration, float delay,
            AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action onStart = null, Action onComplete = null, bool obeyTimescale = true)
        {
            return Run<float>(null, TweenType.Value, null, startValue, endValue, valueUpdatedCallback, Mathf.LerpUnclamped,
                duration, delay, easeCurve, loop, onStart, onComplete, obeyTimescale);
        }

        public static TweenBase Position(Transform target, Vector3 endValue, float duration, float delay,
            AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action onStart = null, Action onComplete = null, bool obeyTimescale = true)
        {
            return Run<Vector3>(target, TweenType.Position, () => target.position, null, endValue, v => target.position = v, Vector3.LerpUnclamped,
                duration, delay, easeCurve, loop, onStart, onComplete, obeyTimescale);
        }

        public static TweenBase Position(Transform target, Vector3 startValue, Vector3 endValue, float duration, float delay,
            AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action onStart = null, Action onComplete = null, bool obeyTimescale = true)
        {
            return Run<Vector3>(target, TweenType.Position, null, startValue, endValue, v => target.position = v, Vector3.LerpUnclamped,
                duration, delay, easeCurve, loop, onStart, onComplete, obeyTimescale);
        }

        public static TweenBase LocalScale(Transform target, Vector3 endValue, float duration, float delay,
            AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action onStart = null, Action onComplete = null, bool obeyTimescale = true)
        {
            return Run<Vector3>(target, TweenType.LocalScale, () => target.localScale, null, endValue, v => target.localScale = v, Vector3.LerpUnclamped,
                duration, delay, easeCurve, loop, onStart, onComplete, obeyTimescale);
        }

        public static TweenBase LocalScale(Transform target, Vector3 startValue, Vector3 endValue, float duration, float delay,
            AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action onStart = null, Action onComplete = null, bool obeyTimescale = true)
        {
            return Run<Vector3>(target, TweenType.LocalScale, null, startValue, endValue, v => target.localScale = v, Vector3.LerpUnclamped,
                duration, delay, easeCurve, loop, onStart, onComplete, obeyTimescale);
        }

        public static TweenBase Color(SpriteRenderer target, Color endValue, float duration, float delay,
            AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action onStart = null, Action onComplete = null, bool obeyTimescale = true)
        {
            return Run<Color>(target, TweenType.Color, () => target.color, null, endValue, v => target.color = v, UnityEngine.Color.LerpUnclamped,
                duration, delay, easeCurve, loop, onStart, onComplete, obeyTimescale);
        }
    }
}
