/*
 * Builds Unity meshes from parsed OBJ faces. ExecuteWithDividing triangulates an object's
 * polygons, splits the triangles into groups of 16000 and passes each group to MakeMesh. MakeMesh
 * copies the referenced positions and texture coordinates out of the shared VertexDataBuffer into
 * a non-indexed mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core.Utils.ModelImport
{
    public static class MeshExtractorFromObjects
    {
        public static Mesh MakeMesh(List<Polygon> triangles, VertexDataBuffer vertexDataBuffer, string name)
        {
            // Every triangle corner gets its own vertex slot, so corners are never shared and each
            // can carry its own UV. 16000 triangles give 48000 vertices, under the 65535 limit of
            // Unity's default 16-bit index format.
            var vertices = new Vector3[triangles.Count * 3];
            var uv = new Vector2[triangles.Count * 3];
            var tri = new int[triangles.Count * 3];

            var useUv = triangles.Any(polygon => polygon.HasTexCoords);

            int i = 0, index = 0;

            foreach (var triangle in triangles)
            {
                for (int j = 0; j < 3; j++)
                {
                    int tokenIndex = triangle.V[j];

                    // OBJ indices start at 1, so index 1 reads Vertex[0].
                    vertices[i] = vertexDataBuffer.Vertex[tokenIndex - 1];

                    // UVs are filled only when some polygon has texture indices and the buffer has
                    // texture coordinates; a failed lookup is logged and rethrown.
                    if (useUv && vertexDataBuffer.TexCoord != null && vertexDataBuffer.TexCoord.Count > 0)
                    {
                        try
                        {
                            int tokenTexIndex = triangle.Vt[j];
                            uv[i] = vertexDataBuffer.TexCoord[tokenTexIndex - 1];
                        }
                        catch (Exception)
                        {
                            Debug.Log("Error uv");
                            throw;
                        }
                    }

                    tri[index] = i;
                    index++;
                    i++;
                }
            }

            // Swapping the first and last index of each triangle reverses its winding. The winding
            // decides which face Unity renders and which way the normals computed below point.
            MeshExtractorFromObjectsUtils.RevertTriangles(tri);
            var mesh = new Mesh {name = name};
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.triangles = tri;
            if (useUv)
            {
                mesh.uv = uv;
            }

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        
            return mesh;
        }

        public static IEnumerable<Mesh> ExecuteWithDividing(ObjectDataBuffer objectData, VertexDataBuffer vertexDataBuffer, Func<ObjectDataBuffer, string> evalMeshName)
        {
            var triangles = new List<Polygon>();
            foreach (var polygon in objectData.Polygons)
            {
                if (polygon.IsTriangle)
                {
                    triangles.Add(polygon);
                }
                else
                {
                    triangles.AddRange(MeshExtractorFromObjectsUtils.TriangulateConvex(polygon));
                }
            }

            // ToList consumes each batch fully before the next is requested, as Batch requires.
            // Every mesh from one object gets the same name from evalMeshName.
            foreach (var batch in triangles.Batch(16000))
            {
                yield return MakeMesh(batch.ToList(), vertexDataBuffer, evalMeshName(objectData));            
            }
        }
    }
}
