/*
 * Spectator component that is placed directly, turned by drag input with its pitch clamped, or
 * eased toward a target rotation by a slerp advanced in Update. Every direct placement or drag
 * clears a pending smooth rotation, so the most recent request always wins.
 */
using Core.TourBuilder.Spectators;
using UnityEngine;

namespace Core.TourModules.RegularModule
{
    public class SimpleRegularSpectator : BaseSpectator
    {
        /// <summary>
        /// Euler x limits in degrees; Unity reports x in [0, 360), so allowed pitch is 0..60 or
        /// 300..360, about ±60° around level.
        /// </summary>
        private const float UpLimit = 300f;
        private const float DownLimit = 60f;
        /// <summary>
        /// Scales input to degrees: an amount of (10, 0) turns yaw by -1°.
        /// </summary>
        private const float RotFactor = .1f;

        private SmoothRotation smoothRotation;

        public void SmoothRotate(Quaternion rotation, float time)
        {
            // A non-positive or tiny duration snaps at once instead of starting an interpolation.
            if (time > float.Epsilon)
            {
                smoothRotation = new SmoothRotation(transform.rotation, rotation, time);
            }
            else
            {
                transform.rotation = rotation;
                smoothRotation = null;
            }
        }

        public Quaternion LayOnHorizontalPlane()
        {
            return LayOnHorizontalPlane(transform.rotation);
        }

        /// <summary>
        /// Drops pitch and roll and keeps yaw, using the same formula as
        /// RegularModule.ResetRightAxis, and returns the rotation it applied.
        /// </summary>
        public Quaternion LayOnHorizontalPlane(Quaternion rotation)
        {
            smoothRotation = null;
            var denominator = Mathf.Sqrt(rotation.y * rotation.y + rotation.w * rotation.w);
            var target = new Quaternion(0f, rotation.y / denominator, 0f, rotation.w / denominator);
            transform.rotation = target;
            return target;
        }

        public void Set(Quaternion rotation)
        {
            smoothRotation = null;
            transform.rotation = rotation;
        }

        public void Set(Vector3 position, Quaternion rotation)
        {
            smoothRotation = null;
            transform.position = position;
            transform.rotation = rotation;
        }

        public void Rotate(Vector2 amount)
        {
            smoothRotation = null;
            var euler = transform.rotation.eulerAngles;
            euler.y += -amount.x * RotFactor;
            euler.x += +amount.y * RotFactor;
            transform.rotation = Quaternion.Euler(ClampRotation(euler));
        }

        /// <summary>
        /// Values inside an allowed band pass through; others snap to the nearer limit on their
        /// side of 180. Examples: 30 stays, 100 becomes 60, 250 becomes 300.
        /// </summary>
        private static Vector3 ClampRotation(Vector3 euler)
        {
            var moreThanUp = euler.x >= UpLimit;
            var lessThanDown = euler.x <= DownLimit;
            if (moreThanUp || lessThanDown) return euler;
            
            euler.x = euler.x > 180f ? UpLimit : DownLimit;
            return euler;
        }

        private class SmoothRotation
        {
            public readonly Quaternion fromRotation;
            public readonly Quaternion toRotation;
            public readonly float duration;
            public float time;

            public SmoothRotation(Quaternion fromRotation, Quaternion toRotation, float duration)
            {
                this.fromRotation = fromRotation;
                this.toRotation = toRotation;
                this.duration = duration;
                time = 0f;
            }
        }

        /// <summary>
        /// Advances the active interpolation each frame. With duration 2, after 0.5 s the slerp
        /// factor is 0.25; once time reaches the duration the target is set exactly and the
        /// interpolation ends.
        /// </summary>
        private void Update()
        {
            if (smoothRotation == null) return;
            smoothRotation.time += Time.deltaTime;
            if (smoothRotation.time >= smoothRotation.duration)
            {
                transform.rotation = smoothRotation.toRotation;
                smoothRotation = null;
            }
            else
            {
                transform.rotation = Quaternion.Slerp(smoothRotation.fromRotation, smoothRotation.toRotation, smoothRotation.time / smoothRotation.duration);
            }
        }
    }
}
