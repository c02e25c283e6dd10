/*
 * Exposes a start rotation and a method that resets rotation.
 */
using UnityEngine;

namespace Core.TourBuilder
{
    public interface IStartPoint
    {
        Quaternion rotation { get; }
        void ResetRotation();
    }
}
