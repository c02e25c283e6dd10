using Core.TourBuilder;
using UnityEngine;

namespace Core.TourModules
{
    // Точка маршрута после применения инверсии матрицы трансформации пользователя и мультименю
    public class TargetPoint
    {
        public readonly TourPoint tourPoint;
        // Для AngleChange - задан отдельным углом
        public readonly Quaternion? rotation;
        // Для AngleChange - задан временеи анимации к углу
        public readonly float? time;

        /// <summary>
        /// A null rotation or time means that value was not given for this point.
        /// </summary>
        public TargetPoint(TourPoint tourPoint, Quaternion? rotation = null, float? time = null)
        {
            this.tourPoint = tourPoint;
            this.rotation = rotation;
            this.time = time;
        }
    }
}
