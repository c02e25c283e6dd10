/*
 * Holds a start position given as a skybox index plus a rotation, which is exposed through
 * IStartPoint and can be flattened to yaw only.
 */
using Cysharp.Threading.Tasks;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;

namespace Core.TourBuilder
{
    public class SkyboxPoint : IStartPoint
    {
        public readonly int skybox;
        public Quaternion rotation;
        Quaternion IStartPoint.rotation => rotation;

        public SkyboxPoint(int skybox, Quaternion rotation)
        {
            this.skybox = skybox;
            this.rotation = rotation;
        }

        public void ResetRotation()
        {
            // Keeps only the y and w components and renormalizes them, leaving a rotation about
            // the vertical axis; for example, (0.1, 0.6, 0, 0.8) has a y,w magnitude of 1 and
            // becomes (0, 0.6, 0, 0.8).
            var magnitude = Mathf.Sqrt(rotation.y * rotation.y + rotation.w * rotation.w);
            rotation = new Quaternion(0, rotation.y / magnitude, 0, rotation.w / magnitude);
        }
    }
}
