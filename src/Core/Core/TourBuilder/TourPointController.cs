/*
 * Indexes tour points by id and tracks the current point as a reactive property that observers can
 * subscribe to. The lookup methods pick a point near a position or direction, filtered by floor,
 * by passways from the current point or by a line-of-sight raycast, or ranked by a weighted score.
 * When no candidate qualifies they fall back to the current point, while FindPoint throws for an
 * unknown id. The controller only reads points; setting CurrentPoint is left to its users.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace Core.TourBuilder
{
    public class TourPointController
    {
        private readonly Dictionary<int, TourPoint> Points;
        public ReactiveProperty<TourPoint> CurrentPoint;

        public int PointsCount => Points.Count;
        public IEnumerable<(int, Vector3)> PointsPosition { 
            get{
                foreach(var point in Points)
                    yield return (point.Key, point.Value.Position);
            } 
        }

        public TourPointController(TourPoint[] points, int startPointId)
        {
            // ToDictionary throws on duplicate ids, and the indexer throws KeyNotFoundException if
            // the start id is absent.
            Points       = points.ToDictionary(point => point.Id);
            CurrentPoint = new ReactiveProperty<TourPoint>(Points[startPointId]);
        }

        /// <summary>
        /// Compares x and z only, with flatPosition.y standing in for z; if no point lies on the
        /// floor, First throws and the current point is returned.
        /// </summary>
        public TourPoint FindNearestIndirectPoint(Vector2 flatPosition, int floor)
        {
            try
            {
                var (nearest, _) = Points
                .Where(pair => pair.Value.Floor == floor)
                .Select(pair => (pair, FlatSqrDistance(flatPosition, pair.Value.Position)))
                .OrderBy(pair => pair.Item2)
                .First();

                return nearest.Value;
            }
            catch (Exception _)
            {
                return CurrentPoint.Value;
            }
        }

        public TourPoint FindPoint(int id) => Points[id];

        public TourPoint FindNearestPoint(Vector3 position, bool checkPassways)
        {
            TourPoint current = CurrentPoint.Value;
            float currDist = SqrDistance(current.Position, position);

            // With passways checked, only the current point's neighbours are candidates.
            var available = checkPassways ?
                Points.Where(pair => current.Passways.Contains(pair.Value.Id))
                : Points;


            try
            {
                // Only a point strictly closer than the current one qualifies. For example, with a
                // current squared distance of 4, candidates at 9 and 1 give the one at 1, while
                // candidates at 9 and 16 give the current point.
                return available
                .Select(pair => (pair.Value, SqrDistance(pair.Value.Position, position)))
                .OrderBy(pair => pair.Item2)
                .Where(pair => pair.Item2 < currDist)
                .First()
                .Value;
            }
            catch (Exception _)
            {
                return current;
            }
        }

        /// <summary>
        /// Walks the points from nearest to farthest and returns the first one that is higher than
        /// position or has no collider between startPoint and itself. At most seven candidates are
        /// tested; if none passes, the nearest is returned anyway, and an empty point set yields
        /// the current point.
        /// </summary>
        public TourPoint FindNearestPoint(Vector3 position, Vector3 startPoint)
        {
            try
            {
                var points = Points
                    .Select(pair => (pair.Value, SqrDistance(pair.Value.Position, position)))
                    .OrderBy(pair => pair.Item2);

                var counter = 0;
                var maximum = 6;
                foreach (var (point, distance) in points)
                {
                    var offset = point.Position - startPoint;
                    if (position.y < point.Position.y || !Physics.Raycast(startPoint, offset, offset.magnitude))
                        return point;
                    if (++counter > maximum)
                        break;
                }

                return points.First().Item1;
            }
            catch (Exception _)
            {
                return CurrentPoint.Value;
            }
        }

        /// <summary>
        /// Scores neighbours within 15 units on the horizontal plane whose direction is within 60
        /// degrees of the flattened direction (dot of at least 0.5) as 2 × (1 − distance/15) + dot,
        /// and returns the highest. For example, a neighbour 3 units away straight ahead scores
        /// 2×0.8 + 1 = 2.6. Rejected neighbours score −1, so the current point is returned when the
        /// best score is negative or there are no neighbours.
        /// </summary>
        public TourPoint FindNearestAlongTheVector(Vector3 direction)
        {
            var current = CurrentPoint.Value;
            
            var flatDirection = new Vector3(direction.x, 0, direction.z).normalized;

            var best = Points
                .Where(pair => current.Passways.Contains(pair.Value.Id))
                .Select(pair =>
                {
                    var point = pair.Value;
                    var offset = new Vector3(point.Position.x - current.Position.x, 0, point.Position.z - current.Position.z);
                    var distance = offset.magnitude;

                    if (distance >= 15)
                        return (point, -1f);

                    var distanceComponent = 1 - distance / 15f;
                    var angleComponent = Vector3.Dot(flatDirection, offset.normalized);

                    if (angleComponent < 0.5f)
                        return (point, -1f);

                    return (pair.Value, distanceComponent * 2 + angleComponent);
                })
                .OrderBy(tuple => tuple.Item2)
                .DefaultIfEmpty((current, -1f))
                .Last();

            if (best.Item2 < 0)
                return current;

            return best.Item1;
        }

        private static float SqrDistance(Vector3 a, Vector3 b)
        {
            var dx = a.x - b.x;
            var dy = a.y - b.y;
            var dz = a.z - b.z;

            return dx * dx + dy * dy + dz * dz;
        }

        private static float FlatSqrDistance(Vector2 flat, Vector3 point)
        {
            var dx = flat.x - point.x;
            var dz = flat.y - point.z;
            return dx * dx + dz * dz;
        }
    }
}
