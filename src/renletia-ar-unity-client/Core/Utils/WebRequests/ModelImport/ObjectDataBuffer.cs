/*
 * Holds one run of OBJ faces together with the group name and material active for it, with
 * polygons queued in file order.
 */
using System.Collections.Generic;

namespace Core.Utils.ModelImport
{
    public class ObjectDataBuffer
    {
        public string ObjectGroup { get; set; }

        public string MaterialName { get; set; }

        public readonly Queue<Polygon> Polygons = new Queue<Polygon>();
    }
}
