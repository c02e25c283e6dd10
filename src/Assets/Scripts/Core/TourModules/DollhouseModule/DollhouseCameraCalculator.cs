/*
 * Computes a target point for a third-person dollhouse camera. The view direction is flattened,
 * tilted by an angle and reversed. A distance is chosen so that a sphere of the given radius fits
 * the field of view. A ray from the camera position is then intersected with a sphere of that
 * distance around the sphere center, and the result is Vector3.zero when no two distinct
 * intersections exist.
 */
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public static class DollhouseCameraCalculator
    {
        public static Vector3 GetDollhouseTargetPoint(Vector3 cameraPosition, Vector3 viewDirection, float fieldOfView,
                                                      float angleFor3RdPerson, Vector3 sphereCenter, float sphereRadius)
        {
            Vector3 dollhouseDirection = GetTargetDirectionForDollhouse(viewDirection, angleFor3RdPerson);
            // This distance, not sphereRadius, is passed as the intersection radius, so the
            // solution lies this far from sphereCenter.
            var distanceForDollhouse = GetDistanceForDollhouseCamera(fieldOfView, sphereRadius);
            // Stays zero when RaycastToSphereByMath finds no usable intersection.
            Vector3 solution = Vector3.zero;
            RaycastToSphereByMath(cameraPosition, dollhouseDirection, sphereCenter,
                                  distanceForDollhouse, ref solution);
            return solution;
        }

        /// <summary>
        /// The rotation axis Cross(up, viewDir) is horizontal and perpendicular to the view, so the
        /// angle tilts the flattened direction up or down before it is flipped to point back behind
        /// the camera. A view straight up or down gives a zero xzDir and so a zero result.
        /// </summary>
        private static Vector3 GetTargetDirectionForDollhouse(Vector3 viewDir, float angle)
        {
            var xzDir = new Vector3(viewDir.x, 0.0f, viewDir.z);
            var normal = Vector3.Cross(Vector3.up, viewDir);
            var q = Quaternion.AngleAxis(angle, normal);
            return (q * xzDir).normalized * -1.0f;
        }

        /// <summary>
        /// Example: fieldOfView 60 and radius 5 give 5 / sin(30°) = 10.
        /// </summary>
        private static float GetDistanceForDollhouseCamera(float fieldOfViewInDegrees, float sphereRadius)
        {
            // (selbstgemalt: radius / dist = sin(theta))
            return sphereRadius / Mathf.Sin(fieldOfViewInDegrees * Mathf.Deg2Rad / 2.0f);
        }

        /// <summary>
        /// Solves |o + t·d − c|² = r² as a quadratic in t, with p as the linear term and q as the
        /// constant term. l takes the place of the quadratic coefficient, which matches d·d for the
        /// unit-length direction GetTargetDirectionForDollhouse returns. solution is written only
        /// when there are two distinct roots.
        /// </summary>
        private static void RaycastToSphereByMath(Vector3 rayOrigin, Vector3 rayDirection,
                                                  Vector3 sphereCenter, float sphereRadius, ref Vector3 solution)
        {
            var a = sphereCenter.x;
            var b = sphereCenter.y;
            var c = sphereCenter.z;

            var x0 = rayOrigin.x;
            var y0 = rayOrigin.y;
            var z0 = rayOrigin.z;

            var x1 = rayDirection.x;
            var y1 = rayDirection.y;
            var z1 = rayDirection.z;

            var l = rayDirection.magnitude;

            var p = 2.0f * (x0 * x1 + y0 * y1 + z0 * z1 - x1 * a - y1 * b - z1 * c);

            var q = x0 * x0 - 2.0f * x0 * a + a * a
                  + y0 * y0 - 2.0f * y0 * b + b * b
                  + z0 * z0 - 2.0f * z0 * c + c * c
                  - (sphereRadius * sphereRadius);

            // A negative value means the ray misses the sphere, and a value within 0.0001 of zero
            // (a tangent ray) is also left unsolved.
            var discriminant = p * p - 4.0f * l * q;
            if (discriminant < 0.0f)
                return;

            if (Mathf.Abs(discriminant) < 0.0001f)
                return;

            // Takes the larger root, the far crossing along the direction. Example: origin at the
            // center, radius 10, unit direction: p = 0, q = −100, discriminant 400, t = 10, so the
            // point lies 10 units along the direction.
            var t = (-p + Mathf.Sqrt(discriminant)) / (2.0f * l);
            // Equals rayOrigin + t·rayDirection.
            Vector3 dirToIntersection = (1.0f - t) * rayOrigin + t * (rayOrigin + rayDirection);
            solution = dirToIntersection;
        }
    }
}
