/*
 * Supplies the tour's points, the id of the starting point and the initial rotation.
 */
using Core.TourBuilder;
using UnityEngine;

namespace Core
{
    public interface ITourDetailsProvider
    {
        TourPoint[] Points { get; }
        
        int StartPointId { get; }

        Quaternion InitialRotation { get; }
    }
}
