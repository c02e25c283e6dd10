/*
 * Each frame, after Update, it copies both eye world positions into the strategy's materials, so
 * all three fields must be assigned beforehand.
 */
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class BinocularMaterialStrategyPositionUpdater : MonoBehaviour
    {
        public Transform leftEye;
        public Transform rightEye;

        public BinocularMaterialStrategy strategy;

        void LateUpdate()
        {
            strategy.UpdatePosition(leftEye.position, rightEye.position);
        }
    }
}
