// Stand-in for the DOTween tweening plug-in (DG.Tweening), not DOTween itself: each tween moves
// its value over the engine stand-in's simulated time, with only the calls the scripts make.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        Linear
    }

    public class Tween
    {
        internal static readonly List<Tween> all = new List<Tween>();
        internal float duration, elapsed;
        internal Action<float> apply;
        internal Ease ease;
        internal bool complete;

        internal Tween()
        {
        }

        internal Tween(float duration, Action<float> apply)
        {
            this.duration = duration;
            this.apply = apply;
            if (duration <= 0)
            {
                Complete();
            }
            else
            {
                all.Add(this);
            }
        }

        internal virtual bool IsComplete
        {
            get { return complete; }
        }

        void Complete()
        {
            apply(1);
            complete = true;
        }

        internal static void UpdateAll(float deltaTime)
        {
            foreach (var tween in all.ToList())
            {
                tween.elapsed += deltaTime;
                if (tween.elapsed >= tween.duration)
                {
                    tween.Complete();
                    all.Remove(tween);
                }
                else
                {
                    float t = tween.elapsed / tween.duration;
                    tween.apply(tween.ease == Ease.Linear ? t : t * (2 - t));
                }
            }
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> joined = new List<Tween>();

        /// <summary>
        /// Joined tweens go on running by themselves from their creation, and the sequence only
        /// reports completion once all of them have finished; in DOTween a sequence takes control
        /// of the tweens it holds.
        /// </summary>
        public Sequence Join(Tween tween)
        {
            joined.Add(tween);
            return this;
        }

        internal override bool IsComplete
        {
            get { return joined.All(x => x.IsComplete); }
        }
    }

    sealed class WaitForTween : YieldInstruction
    {
        public Tween Tween;

        internal override bool KeepWaiting
        {
            get { return !Tween.IsComplete; }
        }
    }

    public static class DOTween
    {
        /// <summary>
        /// Does nothing here, while DOTween sets itself up on this call.
        /// </summary>
        public static void Init()
        {
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T tween) where T : Tween
        {
            return tween;
        }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static YieldInstruction WaitForCompletion(this Tween tween)
        {
            return new WaitForTween { Tween = tween };
        }
    }

    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = target.alpha;
            return new Tween(duration, t => target.alpha = Lerp(from, endValue, t));
        }

        public static Tween DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float from = target.color.a;
            return new Tween(duration, t => { var c = target.color; c.a = Lerp(from, endValue, t); target.color = c; });
        }

        public static Tween DOFade(this Material target, float endValue, float duration)
        {
            float from = target.color.a;
            return new Tween(duration, t => { var c = target.color; c.a = Lerp(from, endValue, t); target.color = c; });
        }

        public static Tween DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var from = target.position;
            return new Tween(duration, t => target.position = Vector3.Lerp(from, endValue, t));
        }

        public static Tween DOScale(this Transform target, float endValue, float duration)
        {
            var from = target.localScale;
            return new Tween(duration, t => target.localScale = Vector3.Lerp(from, Vector3.one * endValue, t));
        }

        public static Tween DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            var from = target.position;
            return new Tween(duration, t =>
                target.position = Vector3.Lerp(from, endValue, t) + new Vector3(0, jumpPower * (float)Math.Abs(Math.Sin(Math.PI * numJumps * t)), 0));
        }

        /// <summary>
        /// Randomness and snapping are ignored here, unlike DOTween; the offsets come from a
        /// generator seeded with vibrato, so a given shake repeats the same way.
        /// </summary>
        public static Tween DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false)
        {
            var from = target.localPosition;
            var random = new Random(vibrato);
            return new Tween(duration, t =>
            {
                float fade = 1 - t;
                target.localPosition = from + Vector3.Scale(strength, new Vector3((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1, 0)) * fade;
            });
        }

        /// <summary>
        /// Elasticity and snapping are ignored here, unlike DOTween.
        /// </summary>
        public static Tween DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            var from = target.localPosition;
            return new Tween(duration, t => target.localPosition = from + punch * ((1 - t) * (float)Math.Sin(Math.PI * vibrato * t)));
        }
    }
}
