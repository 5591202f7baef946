/*
 * Coroutines that drive a value from a start to a target over a given time, with an optional curve
 * from Easing reshaping progress. UIFade and TransTranslate only bind a setter and a start value,
 * then hand off to Generic, which uses Lerp to blend float or Vector3 values.
 */
using System;
using System.Collections;
using UnityEngine;

namespace HitchLib {
    /// <summary>
    /// Quadratic easing curves over 0..1.
    /// </summary>
    public static class Easing {
        public static float EASE_QUAD_IN(float t) {
            return t * t;
        }

        public static float EASE_QUAD_OUT(float t) {
            return t * (2.0f - t);
        }

        public static float EASE_QUAD_IN_OUT(float t) {
            // Both halves give 0.5 at t = 0.5; for example t = 0.25 gives 0.125 and t = 0.75 gives
            // -1 + 2.5 × 0.75 = 0.875.
            return t < 0.5f ? 2.0f * t * t : -1.0f + (4.0f - 2.0f * t) * t;
        }
    }

    /// <summary>
    /// Coroutines that move a value to a target over a time, one step a frame, ending exactly on
    /// the target. A null start means the current value.
    /// </summary>
    public static class Tweening {
        public static IEnumerator Generic<T>(Action<T> setter, T from, T to, float time, Func<float, float> easing = null) {
            float elapsed = 0.0f;
            // Elapsed time grows only after the yield, so the first frame sets exactly from. A
            // time of zero or less skips the loop and sets to at once.
            while (elapsed < time) {
                float t = easing == null ? elapsed / time : easing(elapsed / time);
                setter(Lerp(from, to, t));
                yield return null;
                elapsed += Time.deltaTime;
            }
            // The last step in the loop usually falls short of 1, so this line makes the value end
            // exactly on the target.
            setter(to);
        }

        public static IEnumerator UIFade(CanvasGroup group, float? from, float to, float time, Func<float, float> easing = null) {
            // A null start is read when UIFade is called, not when the coroutine first steps.
            return Generic<float>(a => group.alpha = a, from ?? group.alpha, to, time, easing);
        }

        public static IEnumerator TransTranslate(Transform transform, Vector3? from, Vector3 to, float time, Func<float, float> easing = null) {
            return Generic<Vector3>(p => transform.localPosition = p, from ?? transform.localPosition, to, time, easing);
        }

        /// <summary>
        /// The cast through object lets generic T become float or Vector3. Both library Lerps clamp
        /// t to 0..1.
        /// </summary>
        private static T Lerp<T>(T from, T to, float t) {
            if (from is float a && to is float b) {
                return (T)(object)Mathf.Lerp(a, b, t);
            }
            return (T)(object)Vector3.Lerp((Vector3)(object)from, (Vector3)(object)to, t);
        }
    }
}
