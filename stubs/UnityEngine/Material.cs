// Стенд Unity: Shader (Find ищет только шейдеры, что проект кладёт рядом со сборкой) и Material со свойствами по id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static HashSet<string> shipped;

        internal Shader(string name)
        {
            this.name = name;
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id))
                {
                    id = ids.Count + 1;
                    ids.Add(name, id);
                }

                return id;
            }
        }

        // Как в Unity: null для шейдера, которого нет в сборке (читаются строки Shader "имя" файлов .shader)
        public static Shader Find(string name)
        {
            shipped ??= Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories)
                                 .Select(file => Regex.Match(File.ReadAllText(file), "^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline))
                                 .Where(match => match.Success)
                                 .Select(match => match.Groups[1].Value)
                                 .ToHashSet();
            return shipped.Contains(name) ? new Shader(name) : null;
        }
    }

    public class Material : Object
    {
        internal static readonly Material Default = new Material(new Shader("Standard")) { name = "Default-Material" };

        private readonly Dictionary<int, object> properties;

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
            properties = new Dictionary<int, object>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            properties = new Dictionary<int, object>(source.properties);
        }

        public Shader shader { get; }
        /// <summary>
        /// Fixed at 2000 here. Unity reports the shader's own queue when none is set.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public void SetFloat(int id, float value) => properties[id] = value;
        public void SetInt(int id, int value) => properties[id] = value;
        public void SetVector(int id, Vector4 value) => properties[id] = value;
        public void SetMatrix(int id, Matrix4x4 value) => properties[id] = value;
        public void SetTexture(int id, Texture value) => properties[id] = value;

        public float GetFloat(int id) => Get<float>(id);
        public Matrix4x4 GetMatrix(int id) => Get<Matrix4x4>(id);
        public Texture GetTexture(int id) => Get<Texture>(id);

        private T Get<T>(int id) => properties.TryGetValue(id, out var value) && value is T typed ? typed : default;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity's CullMode also has Front and Back; this stub has only Off.
    /// </summary>
    public enum CullMode
    {
        Off = 0
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
