/*
 * Moves and rotates the object's transform with tweens that share one cancellation source. The
 * source is created in Start and cancelled in OnDestroy, so running tweens stop when the object is
 * destroyed. TransformSmoothlyTo runs a move and a rotation of equal duration concurrently and
 * completes when both finish.
 */
using System.Threading;
using Core.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.TourBuilder.Spectators
{
    public class BaseSpectator : MonoBehaviour
    {
        private CancellationTokenSource cancellationTokenSource;

        public Quaternion Rotation => transform.rotation;
        public Vector3 Position => transform.position;

        // ReSharper disable Unity.PerformanceAnalysis
        public UniTask TransformSmoothlyTo(Vector3 position, Quaternion rotation, float duration)
        {
            return UniTask.WhenAll(
                MoveSmoothlyTo(position, duration),
                RotateSmoothlyTo(rotation, duration)
            );
        }

        public UniTask MoveSmoothlyTo(Vector3 position, float duration)
        {
            // Must be called after Start has run, since the token source is created there.
            return Tween.MoveTo(transform, position, duration, cancellationTokenSource.Token);
        }

        public UniTask RotateSmoothlyTo(Quaternion rotation, float duration)
        {
            return Tween.RotateTo(transform, rotation, duration, cancellationTokenSource.Token);
        }

        public void Attach(Transform child)
        {
            child.Attach(transform);
        }

        private void Start()
        {
            cancellationTokenSource = new CancellationTokenSource();
        }

        private void OnDestroy()
        {
            cancellationTokenSource.Cancel();
        }
    }
}
