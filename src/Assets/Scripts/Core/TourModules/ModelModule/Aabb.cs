/*
 * Holds one axis-aligned box enclosing a set of bounds and derives a circumscribed sphere from it.
 * Recalculate must run first, since until then the box is a default Bounds.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Core.TourModules.ModelModule
{
    public class Aabb
    {
        private Bounds _bounds;

        public Bounds Bounds
        {
            get
            {
                return _bounds;
            }
        }

        /// <summary>
        /// The box starts as a 1×1×1 cube at the average of the input centers and grows to enclose
        /// every input, so it is never smaller than that cube. An empty array divides zero by zero
        /// and gives a NaN center.
        /// </summary>
        public void Recalculate(Bounds[] bounds)
        {
            Vector3 center = bounds
                 .Aggregate(Vector3.zero, (current, bound) => current + bound.center) / bounds.Length;

            _bounds = new Bounds(center, Vector3.one);
            foreach (Bounds bound in bounds)
            {
                _bounds.Encapsulate(bound);
            }
        }

        /// <summary>
        /// Same steps as the array overload, for a list.
        /// </summary>
        public void Recalculate(List<Bounds> bounds)
        {
            Vector3 center = bounds
                 .Aggregate(Vector3.zero, (current, bound) => current + bound.center) / bounds.Count;

            _bounds = new Bounds(center, Vector3.one);
            foreach (Bounds bound in bounds)
            {
                _bounds.Encapsulate(bound);
            }   
        }

        /// <summary>
        /// Half the box diagonal. Example: extents (3, 4, 0) give a radius of 5.
        /// </summary>
        public float GetRadiusOfCircumscribedSphere()
        {
            return Vector3.Distance(_bounds.center, _bounds.max);
        }

        public Vector3 GetCenterOfCircumscribedSphere()
        {
            return _bounds.center;
        }
    }
}
