using UnityEngine;

namespace Core.Utils
{
    public static class TourCubemapRotationToMatrix
    {
        // Направление в мире -> направление в кубмапе панорамы, снятой с этим поворотом
        public static Matrix4x4 Execute(Quaternion rotation) => Matrix4x4.Rotate(Quaternion.Inverse(rotation));
    }
}
