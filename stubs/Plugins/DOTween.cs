// Stand-in for DOTween (DG.Tweening): tweens of transforms, RectTransforms, UI colours and canvas-group
// alphas, and sequences of them. A hidden runner on a DontDestroyOnLoad GameObject advances every tween
// on the frame loop (by Time.deltaTime, or unscaled after SetUpdate(true)); a tween takes its start value
// when it first runs, eases to its end over its duration, loops (Restart/Yoyo, -1 = forever), then calls
// OnComplete and is killed. A tween whose target was destroyed is killed silently.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // Values as in DOTween, so a serialized Ease keeps its meaning.
    public enum Ease { Linear = 1, InSine = 2, OutSine = 3, OutQuad = 6, InOutQuad = 7, InExpo = 17, OutBack = 27 }

    public enum LoopType { Restart, Yoyo }

    public enum AxisConstraint { None = 0, Y = 4 }

    public abstract class Tween
    {
        internal object m_Target;
        internal float m_Duration;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal Ease m_Ease = Ease.OutQuad;
        internal float m_Overshoot = DOTween.k_Overshoot;
        internal bool m_Unscaled;
        internal TweenCallback m_OnComplete;
        internal Sequence m_Sequence;
        internal float m_SequenceStart;
        internal bool m_Active = true, m_Started, m_Completed;
        internal float m_Elapsed;
        int m_Loop;

        internal abstract void Startup();
        /// Shows the tween at an eased progress (0 start, 1 end; beyond for an overshooting ease).
        internal abstract void Apply(float progress);
        internal virtual bool TargetLost() { return m_Target is UnityEngine.Object o && o == null; }

        // A tween inside a sequence cannot loop forever (DOTween plays it once).
        internal int LoopCount { get { return m_Sequence != null && m_Loops < 0 ? 1 : m_Loops; } }
        internal float FullDuration { get { return LoopCount < 0 ? float.PositiveInfinity : m_Duration * LoopCount; } }

        /// Moves to a time from the tween's start, across its loops; calls OnComplete on reaching the end.
        internal void Goto(float elapsed)
        {
            if (!m_Started) { m_Started = true; Startup(); }
            int loops = LoopCount, loop;
            float p;
            bool done = m_Duration <= 0f || elapsed >= FullDuration - 1e-4f;
            if (done) { loop = Math.Max(loops - 1, 0); p = m_Duration; }
            else
            {
                loop = (int)(elapsed / m_Duration);
                if (loops >= 0) loop = Math.Min(loop, loops - 1);
                p = Math.Max(elapsed - loop * m_Duration, 0f);
            }
            if (loop != m_Loop) Render(m_Loop, loop > m_Loop ? m_Duration : 0f);
            m_Loop = loop;
            Render(loop, p);
            m_Elapsed = elapsed;
            if (!done) m_Completed = false;
            else if (!m_Completed) { m_Completed = true; m_OnComplete?.Invoke(); }
        }

        /// Back to the start (a sequence playing backwards or restarting over this tween).
        internal void Rewind()
        {
            if (!m_Started || (m_Loop == 0 && m_Elapsed == 0f && !m_Completed)) return;
            m_Loop = 0;
            Render(0, 0f);
            m_Elapsed = 0f;
            m_Completed = false;
        }

        void Render(int loop, float p)
        {
            float f = m_Duration > 0f ? p / m_Duration : 1f;
            if (m_LoopType == LoopType.Yoyo && loop % 2 == 1) f = 1f - f;
            Apply(DOTween.Evaluate(m_Ease, f, m_Overshoot));
        }
    }

    public abstract class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> m_Items = new List<Tween>();
        float m_Last;

        internal Sequence() { m_Ease = Ease.Linear; }

        internal override void Startup() { }

        internal override void Apply(float progress)
        {
            float p = progress * m_Duration;
            bool forward = p >= m_Last;
            m_Last = p;
            for (int n = 0; n < m_Items.Count; n++)
            {
                Tween t = m_Items[forward ? n : m_Items.Count - 1 - n];
                float local = p - t.m_SequenceStart, full = t.FullDuration;
                if (local < 0f) t.Rewind();
                else if (!(t.m_Completed && local >= full)) t.Goto(Math.Min(local, full));
            }
        }

        internal override bool TargetLost()
        {
            foreach (Tween t in m_Items) if (t.TargetLost()) return true;
            return false;
        }
    }

    public static class DOTween
    {
        internal const float k_Overshoot = 1.70158f;
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static DOTweenComponent s_Runner;

        public static void Init() { EnsureRunner(); }

        public static Sequence Sequence() { return Add(new Sequence()); }

        /// Kills the tweens made from this target; with complete, each first jumps to its end.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in s_Tweens.ToArray())
                if (t.m_Active && ReferenceEquals(t.m_Target, targetOrId)) { KillTween(t, complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (Tween t in s_Tweens.ToArray()) if (t.m_Active) { KillTween(t, complete); n++; }
            return n;
        }

        /// Drops every tween without callbacks; with destroy, also the runner (made again on next use).
        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in s_Tweens.ToArray()) Remove(t);
            if (destroy && s_Runner != null) UnityEngine.Object.Destroy(s_Runner.gameObject);
            if (destroy) s_Runner = null;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            EnsureRunner();
            s_Tweens.Add(t);
            return t;
        }

        static void EnsureRunner()
        {
            if (s_Runner != null) return;
            // Destroyed under us (Engine.Reset): the tweens of that world went with it.
            if (!ReferenceEquals(s_Runner, null)) s_Tweens.Clear();
            var go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Runner = go.AddComponent<DOTweenComponent>();
        }

        internal static void Step(DOTweenComponent runner)
        {
            if (!ReferenceEquals(runner, s_Runner)) return;
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!t.m_Active) continue;
                if (t.TargetLost()) { Remove(t); continue; }
                try
                {
                    t.Goto(t.m_Elapsed + (t.m_Unscaled ? Time.unscaledDeltaTime : Time.deltaTime));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Remove(t);
                }
                if (t.m_Completed) Remove(t);
            }
        }

        static void KillTween(Tween t, bool complete)
        {
            try
            {
                if (complete && t.LoopCount >= 0 && !t.m_Completed && !t.TargetLost()) t.Goto(t.FullDuration);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Remove(t);
        }

        internal static void Remove(Tween t)
        {
            t.m_Active = false;
            s_Tweens.Remove(t);
            if (t is Sequence s) foreach (Tween item in s.m_Items) item.m_Active = false;
        }

        internal static void Nest(Sequence s, Tween t)
        {
            s_Tweens.Remove(t);
            t.m_Sequence = s;
        }

        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            const float halfPi = Mathf.PI * 0.5f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return t >= 1f ? 1f : 1f - Mathf.Cos(t * halfPi);
                case Ease.OutSine: return t >= 1f ? 1f : Mathf.Sin(t * halfPi);
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
                case Ease.InExpo: return t <= 0f ? 0f : t >= 1f ? 1f : Mathf.Pow(2f, 10f * (t - 1f));
                case Ease.OutBack: t -= 1f; return t == 0f ? 1f : t * t * ((overshoot + 1f) * t + overshoot) + 1f;
                default: return t;
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_Ease = ease;
            t.m_Overshoot = DOTween.k_Overshoot;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.m_Ease = ease;
            t.m_Overshoot = overshoot;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.m_Loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.m_LoopType = loopType;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.m_Unscaled = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            DOTween.Nest(s, t);
            t.m_SequenceStart = s.m_Duration;
            s.m_Items.Add(t);
            s.m_Duration += t.FullDuration;
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.m_Duration += interval;
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static bool IsPlaying(this Tween t) { return t.m_Active && !t.m_Completed; }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return TweenerCore<Vector3>.Make(target, () => target.position, v => target.position = v, endValue, duration, Lerps.Vec3);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return TweenerCore<Vector3>.Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerps.Vec3);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return TweenerCore<float>.Make(target, () => target.localPosition.x,
                x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration, Lerps.Float);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return Rotation(target, () => endValue, duration);
        }

        /// Turns to face a point; AxisConstraint.Y keeps the look level (turns about Y only).
        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None)
        {
            return Rotation(target, () =>
            {
                Vector3 d = towards - target.position;
                if (axisConstraint == AxisConstraint.Y) d.y = 0f;
                return d == Vector3.zero ? target.eulerAngles : Quaternion.LookRotation(d).eulerAngles;
            }, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenerCore<Vector3>.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerps.Vec3);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// Springs the scale towards start + punch and back, ending where it started.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            return TweenerCore<Vector3>.Make(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration, (start, end, t) =>
            {
                if (t >= 1f) return start;
                float wave = Mathf.Sin(t * n * Mathf.PI);
                if (wave < 0f) wave *= Mathf.Clamp01(elasticity);
                return start + punch * (wave * (1f - t));
            });
        }

        /// Shakes the scale by random offsets that fade out, ending where it started.
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var offsets = new Vector3[n + 1];
            for (int i = 1; i < n; i++) offsets[i] = UnityEngine.Random.insideUnitSphere.normalized * (strength * (1f - (float)i / n));
            return TweenerCore<Vector3>.Make(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration, (start, end, t) =>
            {
                if (t >= 1f || t <= 0f) return start;
                float x = t * n;
                int i = Math.Min((int)x, n - 1);
                return start + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], x - i);
            });
        }

        // Euler angles by the shortest way round on each axis, as DOTween's RotateMode.Fast.
        static Tweener Rotation(Transform target, Func<Vector3> endValue, float duration)
        {
            return new TweenerCore<Vector3>(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, (a, b, t) =>
                new Vector3(a.x + Turn(a.x, b.x) * t, a.y + Turn(a.y, b.y) * t, a.z + Turn(a.z, b.z) * t)).Added();
        }
        static float Turn(float from, float to) { return Mathf.Repeat(to - from + 180f, 360f) - 180f; }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenerCore<float>.Make(target, () => target.alpha, a => target.alpha = a, endValue, duration, Lerps.Float);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration) { return Colour(target, endValue, duration); }
        public static Tweener DOFade(this Image target, float endValue, float duration) { return Fade(target, endValue, duration); }
        public static Tweener DOColor(this Text target, Color endValue, float duration) { return Colour(target, endValue, duration); }
        public static Tweener DOFade(this Text target, float endValue, float duration) { return Fade(target, endValue, duration); }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenerCore<Vector2>.Make(target, () => target.anchoredPosition,
                v => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v, endValue, duration, Lerps.Vec2);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return TweenerCore<Vector2>.Make(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Lerps.Vec2);
        }

        static Tweener Colour(Graphic target, Color endValue, float duration)
        {
            return TweenerCore<Color>.Make(target, () => target.color, c => target.color = c, endValue, duration, Lerps.Colour);
        }

        // Alpha only: the colour keeps whatever red, green and blue it has meanwhile.
        static Tweener Fade(Graphic target, float endValue, float duration)
        {
            return TweenerCore<float>.Make(target, () => target.color.a,
                a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerps.Float);
        }
    }
}

namespace DG.Tweening.Core
{
    /// A tween of one value: read at start, eased towards the end value, written back each frame.
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly Func<T> m_Getter;
        readonly Action<T> m_Setter;
        readonly Func<T> m_EndGetter;
        readonly Func<T, T, float, T> m_Lerp;
        T m_Start, m_End;

        internal TweenerCore(object target, Func<T> getter, Action<T> setter, Func<T> endValue, float duration, Func<T, T, float, T> lerp)
        {
            m_Target = target;
            m_Getter = getter;
            m_Setter = setter;
            m_EndGetter = endValue;
            m_Duration = Math.Max(duration, 0f);
            m_Lerp = lerp;
        }

        internal static Tweener Make(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            return new TweenerCore<T>(target, getter, setter, () => endValue, duration, lerp).Added();
        }

        internal Tweener Added() { return DOTween.Add(this); }

        internal override void Startup()
        {
            m_Start = m_Getter();
            m_End = m_EndGetter();
        }

        internal override void Apply(float progress) { m_Setter(m_Lerp(m_Start, m_End, progress)); }
    }

    /// Unclamped interpolations that land exactly on the end value at 1.
    internal static class Lerps
    {
        internal static float Float(float a, float b, float t) { return t == 1f ? b : a + (b - a) * t; }
        internal static Vector2 Vec2(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(Float(a.x, b.x, t), Float(a.y, b.y, t));
        }
        internal static Vector3 Vec3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Float(a.x, b.x, t), Float(a.y, b.y, t), Float(a.z, b.z, t));
        }
        internal static Color Colour(Color a, Color b, float t)
        {
            return new Color(Float(a.r, b.r, t), Float(a.g, b.g, t), Float(a.b, b.b, t), Float(a.a, b.a, t));
        }
    }

    /// The hidden runner: advances every tween once a frame.
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Step(this); }
    }
}
