/*
 * Per-frame transform animation on UniTask. MoveTo and RotateTo capture the current value and feed
 * an eased 0..1 factor from DoInOutCubicFloat into Lerp or Slerp.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Utils
{
    public static class Tween
    {
        public static UniTask MoveTo(Transform transform, Vector3 position, float duration, CancellationToken cancellationToken)
        {
            Vector3 from = transform.position;
            return DoInOutCubicFloat(t => transform.position = Vector3.Lerp(from, position, t), 0f, 1f, duration, cancellationToken);
        }

        public static UniTask RotateTo(Transform transform, Quaternion rotation, float duration, CancellationToken cancellationToken)
        {
            Quaternion from = transform.rotation;
            return DoInOutCubicFloat(t => transform.rotation = Quaternion.Slerp(from, rotation, t), 0f, 1f, duration, cancellationToken);
        }

        // Покадрово по Time.deltaTime с in-out cubic, в конце ровно to
        public static async UniTask DoInOutCubicFloat(Action<float> setter, float from, float to, float duration,
                                                      CancellationToken cancellationToken)
        {
            double elapsed = 0;
            // A duration of zero or less skips the loop and sets the target value at once.
            while (elapsed < duration)
            {
                // Cancellation throws OperationCanceledException and leaves the value at the last
                // step applied.
                cancellationToken.ThrowIfCancellationRequested();
                setter(from + (to - from) * InOutCubic((float)(elapsed / duration)));
                await UniTask.Yield(cancellationToken);
                elapsed += Time.deltaTime;
            }

            cancellationToken.ThrowIfCancellationRequested();
            setter(to);
        }

        private static float InOutCubic(float t)
        {
            // Example: t=0.25 gives 4·0.015625=0.0625; t=0.75 gives u=0.5 and 1−0.125/2=0.9375;
            // both branches give 0.5 at t=0.5.
            float u = 2f - 2f * t;
            return t < 0.5f ? 4f * t * t * t : 1f - u * u * u / 2f;
        }
    }
}
