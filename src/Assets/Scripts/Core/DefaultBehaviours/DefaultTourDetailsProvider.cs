/*
 * Turns tour metadata into the point list, start point id and initial rotation that the tour
 * reads, filling them once at construction so later reassignment of meta's fields does not change
 * them.
 */
using Core.TourBuilder;
using Core.Utils.TourMetaDataDeserializing;
using System.Linq;
using UnityEngine;

namespace Core.DefaultBehaviours
{
    public class DefaultTourDetailsProvider : ITourDetailsProvider
    {
        public TourPoint[] Points { get; }
        public int StartPointId { get; }
        public Quaternion InitialRotation { get; }

        public DefaultTourDetailsProvider(TourMetaData meta)
        {
            Points = MetaPointsToTourPoints(meta);
            StartPointId = meta.StartTourPointId;
            InitialRotation = meta.StartTourPointRotation;
        }

        private static TourPoint[] MetaPointsToTourPoints(TourMetaData meta)
        {
            // Each metadata entry's key becomes the point id, and the resulting array follows the
            // enumeration order of meta.Points.
            return meta.Points
                       .Select(pair => new TourPoint(pair.Value.Rotation, 
                                                     pair.Value.Position, 
                                                     id: pair.Key,
                                                     passways: pair.Value.Passways.Value,
                                                     floor: pair.Value.FloorId,
                                                     title: pair.Value.Title, 
                                                     shadows: pair.Value.Shadows, 
                                                     audioOptions: pair.Value.Audio))
                       .ToArray();
        }
    }
}
