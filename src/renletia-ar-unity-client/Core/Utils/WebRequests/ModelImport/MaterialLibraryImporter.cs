/*
 * Reads MTL text line by line and collects, for each material declared with newmtl, the texture
 * file named on its map_Kd line, keyed by material name.
 */
using System;
using System.Collections.Generic;

namespace Core.Utils.ModelImport
{
    public static class MaterialLibraryImporter
    {
        public static MaterialLibrary GetMaterialLibrary(IEnumerable<string> rawData)
        {
            var mtl = new MaterialLibrary();
            void AddIfFull((string, string) item)
            {
                if (!string.IsNullOrEmpty(item.Item1) && !string.IsNullOrEmpty(item.Item2))
                {
                    // A material name that appears twice with a texture makes Dictionary.Add throw
                    // ArgumentException.
                    mtl.Add(item.Item1, item.Item2);
                }
            }
    
            // Holds the material being read. It is stored when the next newmtl starts or after the
            // last line, and only if both name and texture are set; e.g. newmtl wall, map_Kd
            // wall.jpg, newmtl glass gives {wall: wall.jpg}.
            var props = (String.Empty, String.Empty);
    
            foreach (var line in rawData)
            {
                if (line.Length > 0 && line[0] != '#')
                {
                    var tokens = line.Trim().Replace("  ", " ").Split(' ');
                    switch (tokens[0])
                    {
                        case "newmtl":
                            AddIfFull(props);
                            props = (tokens[1], String.Empty);
                            break;
                        case "map_Kd":
                            props.Item2 = tokens[1];
                            break;
                    }
                }
            }
    
            AddIfFull(props);

            return mtl;
        }

        public class MaterialLibrary: Dictionary<string, string>
        {
    
        }
    }
}
