/*
 * Holds the start pose used for keep_position mode: a fixed position and a rotation that
 * IStartPoint reads and that ResetRotation can reduce to a pure turn about the vertical axis.
 */
using UnityEngine;

namespace Core.TourBuilder
{
    /// <summary>
    /// Используется для режима keep_position
    /// </summary>
    public class StartPointKeepPosition : IStartPoint
    {
        public readonly Vector3 position;
        public Quaternion rotation;
        Quaternion IStartPoint.rotation => rotation;

        public StartPointKeepPosition(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Сетит поворот по вертикале на 0
        /// </summary>
        public void ResetRotation()
        {
            // Keeps only the y and w parts and scales them back to unit length, which leaves a
            // turn about the vertical axis: (0.1, 0.6, 0, 0.8) has magnitude 1 and becomes (0,
            // 0.6, 0, 0.8). If y and w are both zero, the division gives NaN components.
            var magnitude = Mathf.Sqrt(rotation.y * rotation.y + rotation.w * rotation.w);
            rotation = new Quaternion(0, rotation.y / magnitude, 0, rotation.w / magnitude);
        }
    }
}
