using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class BinocularMaterialStrategyPositionUpdater : MonoBehaviour
    {
        public Transform leftEye;
        public Transform rightEye;

        public BinocularMaterialStrategy mat;

        void LateUpdate()
        {
            mat.UpdatePosition(leftEye.position, rightEye.position);
        }
    }
}
