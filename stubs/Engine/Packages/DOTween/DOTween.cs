// Stand-in for DOTween: written for this project from its callers; not the library's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class Tweener
    {
        public object target;
        public TweenCallback onComplete;
        readonly DOSetter<float> setter;
        readonly float from, to, duration;
        float elapsed;

        internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            // Reads the start value when the tween is created, whereas DOTween reads it when the
            // tween starts playing.
            this.setter = setter; from = getter(); to = endValue; this.duration = duration;
        }

        internal bool Step(float dt)
        {
            elapsed += dt;
            float k = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
            // This is a plain linear blend, whereas DOTween eases To tweens with OutQuad unless
            // told otherwise.
            setter(from + (to - from) * k);
            return k >= 1f;
        }
    }

    // Tweens advance on EngineHost.FrameUpdate by Time.deltaTime, linearly; dropped on EngineHost.ResetHooks.
    public static class DOTween
    {
        static readonly List<Tweener> running = new List<Tweener>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = new Tweener(getter, setter, endValue, duration);
            EngineHost.FrameUpdate -= Update; EngineHost.FrameUpdate += Update;
            EngineHost.ResetHooks -= running.Clear; EngineHost.ResetHooks += running.Clear;
            running.Add(t);
            return t;
        }

        static void Update()
        {
            foreach (Tweener t in running.ToArray())
            {
                try
                {
                    if (!running.Contains(t) || !t.Step(Time.deltaTime)) continue;
                    running.Remove(t);
                    t.onComplete?.Invoke();
                }
                catch (Exception e) { running.Remove(t); Debug.LogException(e); }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetTarget<T>(this T t, object target) where T : Tweener { t.target = target; return t; }
    }
}
