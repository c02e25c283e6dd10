/*
 * Flow names three kinds of model data: vertex, texcoord and face.
 */
namespace Core.Utils.ModelImport
{
    public enum Flow
    {
        Vertex, Texcoord, Face
    }
}
