/*
 * Collects vertex positions and texture coordinates in two separate lists, appending each value in
 * call order so that an item's index is its arrival position; both lists are exposed directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils.ModelImport
{
    public class VertexDataBuffer
    {
        public readonly List<Vector3> Vertex;
        public readonly List<Vector2> TexCoord;

        public VertexDataBuffer()
        {
            Vertex = new List<Vector3>();
            TexCoord = new List<Vector2>();
        }

        public void AddVertex(Vector3 value)
        {
            Vertex.Add(value);
        }
        public void AddTexCoord(Vector2 value)
        {
            TexCoord.Add(value);
        }
    }
}
