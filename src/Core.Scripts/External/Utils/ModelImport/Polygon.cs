/*
 * Holds one face as an array of vertex indices and, optionally, texture-coordinate indices; which
 * constructor was used decides HasTexCoords.
 */
namespace Core.Utils.ModelImport
{
    public struct Polygon
    {
        public readonly int[] V;
        public readonly int[] Vt;
        /// <summary>
        /// Looks only at V, so a face with three vertex indices counts as a triangle whatever Vt
        /// holds.
        /// </summary>
        public bool IsTriangle => V.Length == 3;
        public bool HasTexCoords { get; }

        public Polygon(int[] vertexIndices)
        {
            V = vertexIndices;
            HasTexCoords = false;
            Vt = null;
        }

        public Polygon(int[] vertexIndices, int[] texCoordsIndices)
        {
            V = vertexIndices;
            Vt = texCoordsIndices;
            HasTexCoords = true;
        }
    }
}
