/*
 * Reads OBJ text into object buffers plus one shared vertex buffer. Vertex and texture-coordinate
 * lines go into a single VertexDataBuffer for the whole file, because OBJ face indices count
 * across the file. g lines start a new ObjectDataBuffer, usemtl sets its material and f lines
 * enqueue polygons. Each unbroken run of faces becomes its own buffer, and the next buffer
 * inherits the group and material, so a usemtl between runs affects only later faces. The async
 * overloads only move parsing onto a thread-pool task, while building meshes from the result uses
 * UnityEngine.Mesh, which belongs on Unity's main thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Core.Utils.ModelImport
{
    public static class ObjParser
    {
        /// <summary>
        /// Records the kind of the last recognised line. Only f matters, for spotting the end of a
        /// face run, and unknown is the start state.
        /// </summary>
        public enum ParseType
        {
            v,
            vt,
            g,
            f,
            usemtl,
            unknown,
        };

        public static async Task<(List<ObjectDataBuffer>, VertexDataBuffer)> ParseObjectsAsync(StringBuilder data)
        {
            return await Task.Run(() => ParseObjects(data));
        }

        [Obsolete("Removed by ParseObjectsAsync with StringBuilder", false)]
        public static async Task<(List<ObjectDataBuffer>, VertexDataBuffer)> ParseObjectsAsync(string[] raw)
        {
            return await Task.Run(() => ParseObjects(raw));
        }

        public static (List<ObjectDataBuffer>, VertexDataBuffer) ParseObjects(StringBuilder data)
        {
            var resultObjects = new List<ObjectDataBuffer>();
            ObjectDataBuffer currentObject = null;
            var vertexData = new VertexDataBuffer();

            var lastParseType = ParseType.unknown;
            
            foreach (var line in StringBuilderParser.Parse(data)) // Parsing line by line
            {
                // A face run ends at the first line that is neither f nor s. The finished buffer
                // is stored, and a new one continues with the same group and material. E.g. g
                // wall, usemtl a, f, f, usemtl b, f gives (wall, a, two polygons) and (wall, b,
                // one polygon).
                if (currentObject != null && lastParseType == ParseType.f)
                {
                    if (!(line[0].Length == 1 && (line[0][0] == 'f' || line[0][0] == 's')))
                    {
                        resultObjects.Add(currentObject);
                    
                        currentObject = new ObjectDataBuffer { ObjectGroup = currentObject.ObjectGroup, MaterialName = currentObject.MaterialName };
                    }
                }
                
                if (line[0].Length == 1 && line[0][0] == 'v') // vertex
                {
                    lastParseType = ParseType.v;
                    vertexData.AddVertex(ObjImportUtils.GetVector3(line));
                }
                else if (line[0].Length == 2 && line[0][0] == 'v' && line[0][1] == 't') // uv vertex
                {
                    lastParseType = ParseType.vt;
                    vertexData.AddTexCoord(ObjImportUtils.GetVector2(line));
                }
                else if (line[0].Length == 1 && line[0][0] == 'g') // object (raw order structure)
                {
                    lastParseType = ParseType.g;
                    // A g line replaces the current buffer, so an unstored buffer, such as the
                    // empty one inherited after a face run, is dropped. A g line without a name
                    // gets EmptyObjectToken.
                    currentObject = new ObjectDataBuffer
                    {
                        ObjectGroup = line.Count < 2 ? "EmptyObjectToken" : line[1].ToString()
                    };
                }
                else if (line[0].Length == 1 && line[0][0] == 'f') // face 
                {
                    lastParseType = ParseType.f;
                    // Faces before any g line go into an unnamed buffer.
                    if (currentObject == null)
                    {
                        Debug.Log("Создан безымянный объект");
                        currentObject = new ObjectDataBuffer();
                    }

                    currentObject.Polygons.Enqueue(ObjImportUtils.GetPolygon(line));
                }
                else if (line[0].Length == 6 && line[0][0] == 'u' && line[0][1] == 's' && line[0][2] == 'e' && 
                    line[0][3] == 'm' && line[0][4] == 't' && line[0][5] == 'l') // usemtl (raw order structure)
                {
                    lastParseType = ParseType.usemtl;
                    // A usemtl with no open buffer or no name is only logged and skipped.
                    if (currentObject == null)
                    {
                        Debug.Log("usemtl вне объекта. Игнор");
                    }
                    else if (line.Count < 2)
                    {
                        Debug.Log("Empty usemtl directive");
                    }
                    else
                    {
                        currentObject.MaterialName = line[1].ToString();
                    }
                }
            }

            // The last buffer is stored even when it holds no polygons, e.g. when vertex lines
            // follow the final face run.
            if (currentObject != null)
            {
                resultObjects.Add(currentObject);
            }
            return (resultObjects, vertexData);
        }
        
        
        [Obsolete("Removed by ParseObjects with StringBuilder", false)]
        public static (List<ObjectDataBuffer>, VertexDataBuffer) ParseObjects(string[] raw)
        {
            var resultObjects = new List<ObjectDataBuffer>();
            ObjectDataBuffer currentObject = null;
            var vertexData = new VertexDataBuffer();

            // In this string-array path, each branch consumes a whole run of same-kind lines
            // itself, then steps i back by one so the loop's ++i lands on the first line that did
            // not match.
            for (var i = 0; i < raw.Length; ++i)
            {
                if (IsUselessLine(raw[i])) continue;

                var token = OptimizeAndCut(raw[i]);

                if (token[0] == "v") // vertex
                {
                    vertexData.AddVertex(ObjImportUtils.GetVector3(token));
                    i++;
                    for (; i < raw.Length && OnTheFlow(Flow.Vertex, raw[i]); i++)
                    {
                        token = OptimizeAndCut(raw[i]);
                        vertexData.AddVertex(ObjImportUtils.GetVector3(token));
                    }

                    i--;
                }
                else if (token[0] == "vt") // uv vertex
                {
                    vertexData.AddTexCoord(ObjImportUtils.GetVector2(token));
                    i++;
                    for (; i < raw.Length && OnTheFlow(Flow.Texcoord, raw[i]); i++)
                    {
                        token = OptimizeAndCut(raw[i]);
                        vertexData.AddTexCoord(ObjImportUtils.GetVector2(token));
                    }

                    i--;
                }
                else if (token[0] == "g") // object
                {
                    currentObject = new ObjectDataBuffer
                    {
                        ObjectGroup = token.Length < 2 ? "EmptyObjectToken" : token[1]
                    };
                }
                else if (token[0] == "f") // face 
                {
                    if (currentObject == null)
                    {
                        Debug.Log("Создан безымянный объект");
                        currentObject = new ObjectDataBuffer();
                    }

                    currentObject.Polygons.Enqueue(ObjImportUtils.GetPolygon(token));
                    i++;
                    // Inside a face run, an s or empty line is stepped over by IsUseless advancing
                    // i. The body then parses the line after it if that line is a face, or else
                    // ends the run.
                    for (; i < raw.Length && (OnTheFlow(Flow.Face, raw[i]) || IsUseless(raw[i], ref i)); i++)
                    {
                        if (i >= raw.Length || !OnTheFlow(Flow.Face, raw[i]))
                        {
                            break;
                        }

                        token = OptimizeAndCut(raw[i]);
                        currentObject.Polygons.Enqueue(ObjImportUtils.GetPolygon(token));
                    }

                    i--;
                    // Buffers are stored only here, at the end of each face run, and the fresh
                    // buffer keeps the group and material for later faces.
                    resultObjects.Add(currentObject);
                    currentObject = new ObjectDataBuffer { ObjectGroup = currentObject.ObjectGroup, MaterialName = currentObject.MaterialName };
                }
                else if (token[0] == "usemtl")
                {
                    if (currentObject == null)
                    {
                        Debug.Log("usemtl вне объекта. Игнор");
                    }
                    else if (token.Length < 2)
                    {
                        Debug.Log("Empty usemtl directive");
                    }
                    else
                    {
                        currentObject.MaterialName = token[1];
                    }
                }
            }

            return (resultObjects, vertexData);
        }

        private static bool OnTheFlow(Flow flow, string raw)
        {
            // Matches a run line by its prefix: "v " for positions, "vt" for texture coordinates
            // and "f" for faces, each only when the line is longer than three characters.
            return raw.Length > 3 &&
                   ((flow == Flow.Vertex && raw[0] == 'v' && raw[1] == ' ') ||
                    (flow == Flow.Texcoord && raw[0] == 'v' && raw[1] == 't') ||
                    (flow == Flow.Face && raw[0] == 'f'));
        }

        /// <summary>
        /// Lines of two characters or fewer are skipped before tokenizing.
        /// </summary>
        private static bool IsUselessLine(string line)
        {
            return line.Length <= 2 || line[0] == '#' && line.Length <= 2 ||
                   string.IsNullOrEmpty(line);
        }

        private static string[] OptimizeAndCut(string line)
        {
            // Dropping empty entries keeps repeated spaces from producing empty tokens, so "v  1 2
            // 3" still gives four tokens.
            return line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Takes idx by reference, so skipping a line inside the face loop's condition also
        /// advances that loop's index.
        /// </summary>
        private static bool IsUseless(string line, ref int idx)
        {
            var useless = string.IsNullOrEmpty(line) || line[0] == 's';
            if (useless)
            {
                idx++;
            }

            return useless;
        }
    }
}
