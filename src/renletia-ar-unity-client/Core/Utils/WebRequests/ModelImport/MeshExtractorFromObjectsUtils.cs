/*
 * Mesh-building helpers: one splits a polygon into a triangle fan, the other reverses triangle
 * winding in place.
 */
using System.Collections.Generic;

namespace Core.Utils.ModelImport
{
    public static class MeshExtractorFromObjectsUtils
    {
        /// <summary>
        /// Fans out from the first vertex, giving n - 2 triangles for n vertices; e.g. [1,2,3,4]
        /// gives (1,2,3) and (1,3,4). The fan covers the polygon exactly only when it is convex,
        /// and fewer than three vertices yield nothing.
        /// </summary>
        public static IEnumerable<Polygon> TriangulateConvex(Polygon polygon)
        {
            for (var i = 2; i < polygon.V.Length; ++i)
            {
                var indexI = polygon.V[0];
                var indexI1 = polygon.V[i - 1];
                var indexI2 = polygon.V[i];

                if (polygon.HasTexCoords)
                {
                    var tex = polygon.Vt[0];
                    var tex1 = polygon.Vt[i - 1];
                    var tex2 = polygon.Vt[i];
                    yield return new Polygon(new []{indexI, indexI1, indexI2}, new []{tex, tex1, tex2});
                }
                else
                {
                    yield return new Polygon(new []{indexI, indexI1, indexI2});
                }
            }
        }

        /// <summary>
        /// Swaps the first and third index of each complete triple, e.g. [0,1,2] becomes [2,1,0].
        /// </summary>
        public static void RevertTriangles(int[] triangles)
        {
            for (var i = 0; i < triangles.Length - 2; i += 3)
            {
                var index1 = triangles[i];
                triangles[i] = triangles[i + 2];
                triangles[i + 2] = index1;
            }
        }
    }
}
