/*
 * Converts the tokens of OBJ lines into numbers, vectors and polygons. Each helper has one
 * overload for a string array and one for a list of StringBuilder tokens. In both, the first token
 * is the line's keyword, so values start at index 1. GetPolygon inspects the first vertex token to
 * choose between the plain, v/vt and v/vt/vn face forms and calls ParseUno, ParseDuo or ParseTre.
 * These drop normals and return a Polygon of vertex indices plus texture indices when present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
// ReSharper disable ConvertIfStatementToConditionalTernaryExpression

namespace Core.Utils.ModelImport
{
    public static class ObjImportUtils
    {
        public static int GetInt(string value)
        {
            try
            {
                // Parsing uses the invariant culture. On failure, the exception and the offending
                // text go to the console, and the exception is rethrown to the caller.
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString() + value);
                throw;
            }
        }

        public static int GetInt(StringBuilder stringBuilder)  
        {
            return GetInt(stringBuilder.ToString());
        }
    
        public static float GetFloat(string value)
        {
            try
            {
                // The invariant culture keeps the decimal separator a dot whatever the device
                // locale, so "0.5" always reads as 0.5.
                return float.Parse(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw e;
            }
        }
    
        public static float GetFloat(StringBuilder stringBuilder)
        {
            return GetFloat(stringBuilder.ToString());
        }
    
        /// <summary>
        /// First element in string[] always 'v ' tag
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static Vector3 GetVector3(string[] token)
        {
            var x = GetFloat(token[1]);
            var y = GetFloat(token[2]);
            var z = GetFloat(token[3]);

            // Positions pass through ToUnitySpaceConverter before storage, so the vertex buffer
            // holds converted coordinates.
            return ToUnitySpaceConverter.Vector3(x, y, z);
        }
    
        internal static Vector3 GetVector3(List<StringBuilder> line)
        {
            var x = GetFloat(line[1]);
            var y = GetFloat(line[2]);
            var z = GetFloat(line[3]);

            return ToUnitySpaceConverter.Vector3(x, y, z);
        }

        /// <summary>
        /// First element in string[] always 'vt ' tag
        /// </summary>
        public static Vector2 GetVector2(string[] token)
        {
            var x = GetFloat(token[1]);
            var y = GetFloat(token[2]);
            
            // Texture coordinates are kept as read, without the conversion applied to positions.
            return new Vector2(x , y);
        }
        
        public static Vector2 GetVector2(List<StringBuilder> line)
        {
            var x = GetFloat(line[1]);
            var y = GetFloat(line[2]);
            
            return new Vector2(x , y);
        }

        /// <summary>
        /// First element in string[] always 'f ' tag
        /// </summary>
        public static Polygon ParseUno(string[] parseToken)
        {
            var v = new int[parseToken.Length - 1];

            for (var i = 1; i < parseToken.Length; i++)
            {
                // Only the part before the first slash is used, so tokens such as "3/1" are
                // accepted too.
                var vIndex = parseToken[i].Split('/')[0]; //split /f. Take only f
                v[i - 1] = GetInt(vIndex);
            }
        
            return new Polygon(v);
        }
        
        public static Polygon ParseUno(List<StringBuilder> line)
        {
            var v = new int[line.Count - 1];

            for (var i = 1; i < line.Count; i++)
            {
                // Each token is parsed whole, so this overload expects tokens without slashes, as
                // GetPolygon ensures by counting them.
                v[i - 1] = GetInt(line[i]);
            }
        
            return new Polygon(v);
        }

        /// <summary>
        /// First element in string[] always 'f ' tag
        /// </summary>
        public static Polygon ParseDuo(string[] parseToken)
        {
            var v = new int[parseToken.Length - 1];
            var vt = new int[parseToken.Length - 1];

            for (var i = 1; i < parseToken.Length; i++)
            {
                var pair = parseToken[i].Split('/'); // (index/vt

                // A token like "3/7" gives vertex 3 and texture 7; a token with no slash makes
                // pair[1] throw.
                v[i - 1] = GetInt(pair[0]);
                vt[i - 1] = GetInt(pair[1]);
            }
        
            return new Polygon(v, vt);
        }
        
        public static Polygon ParseDuo(List<StringBuilder> line)
        {
            var v = new int[line.Count - 1];
            var vt = new int[line.Count - 1];

            for (var i = 1; i < line.Count; i++)
            {
                // Finds the first slash and splits the token around it, e.g. "12/5" gives 12 and
                // 5.
                var slash = 0;
                for (var j = 0; j < line[i].Length; j++)
                {
                    if (line[i][j] == '/')
                    {
                        slash = j;
                        break;
                    }
                }

                v[i - 1] = GetInt(line[i].ToString(0, slash));
                vt[i - 1] = GetInt(line[i].ToString(slash + 1, line[i].Length - slash - 1));
            }
        
            return new Polygon(v, vt);
        }

        /// <summary>
        /// First element in string[] always 'f ' tag
        /// </summary>
        public static Polygon ParseTre(string[] parseToken)
        {
            var v = new int[parseToken.Length - 1];
            var vt = new int[parseToken.Length - 1];
 
            for (var i = 1; i < parseToken.Length; i++)
            {
                var pair = parseToken[i].Split('/');                
                v[i - 1] = GetInt(pair[0]);
                // A form like "3//4" has an empty texture part and stores texture index 0. The
                // normal index after the second slash is ignored.
                vt[i - 1] = pair[1].Length > 0 ? GetInt(pair[1]) : 0;
            }
        
            return new Polygon(v, vt);
        }
        
        public static Polygon ParseTre(List<StringBuilder> line)
        {
            var v = new int[line.Count - 1];
            var vt = new int[line.Count - 1];
 
            for (var i = 1; i < line.Count; i++)
            {
                // A slash position of 0 means not found, which works because a vertex index always
                // precedes the first slash. E.g. "3/5/9" gives slash 1 and secondSlash 3, so the
                // texture text is "5". In "3//9" the slashes are adjacent, so the texture index is
                // 0.
                var slash = 0;
                var secondSlash = 0;
                for (var j = 0; j < line[i].Length; j++)
                {
                    if (line[i][j] == '/')
                    {
                        if (slash == 0)
                        {
                            slash = j;
                        }
                        else
                        {
                            secondSlash = j;
                            break;
                        }
                    }
                }        
                v[i - 1] = GetInt(line[i].ToString(0, slash));
                vt[i - 1] = secondSlash > slash + 1 ? GetInt(line[i].ToString(slash + 1, secondSlash - slash - 1)) : 0;
            }
        
            return new Polygon(v, vt);
        }

        /// <summary>
        /// First element in string[] always 'f ' tag
        /// </summary>
        public static Polygon GetPolygon(string[] line)
        {
            // The form is chosen from the first vertex token alone, and every other token is
            // assumed to share it. Four or more slash-separated parts throw.
            var parsingLength = line[1].Split('/').Length;
            switch (parsingLength)
            {
                case 1:
                {
                    // Polygon like "f v v v"
                    return ParseUno(line);
                }
                case 2:
                {
                    // Polygon like "f v/vt v/vt v/vt"
                    return ParseDuo(line);
                }
                case 3:
                {
                    // Polygon like "f v/vt/vn v/vt/vn v/vt/vn"
                    return ParseTre(line);
                }
                default:
                {
                    throw new Exception();
                }
            }
        }
        
        /// <summary>
        /// First element in string[] always 'f ' tag
        /// </summary>
        public static Polygon GetPolygon(List<StringBuilder> line)
        {
            // The slash count in the first vertex token picks the form: 0 for "f 1 2 3", 1 for "f
            // 1/1 2/2 3/3", and 2 for both "1/1/1" and "1//1". Three or more slashes throw.
            var slashes = 0;
            for (var i = 0; i < line[1].Length; i++)
            {
                if (line[1][i] == '/')
                {
                    slashes++;                    
                }
            }
            switch (slashes)
            {
                case 0:
                {
                    // Polygon like "f v v v"
                    return ParseUno(line);
                }
                case 1:
                {
                    // Polygon like "f v/vt v/vt v/vt"
                    return ParseDuo(line);
                }
                case 2:
                {
                    // Polygon like "f v/vt/vn v/vt/vn v/vt/vn"
                    return ParseTre(line);
                }
                default:
                {
                    throw new Exception();
                }
            }
        }     
    }
}
