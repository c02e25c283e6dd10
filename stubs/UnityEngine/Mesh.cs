// Стенд Unity: Mesh, MeshFilter, рендереры, коллайдеры и Physics.Raycast по треугольникам живых коллайдеров.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// Normals can only change through RecalculateNormals here, while Unity's Mesh.normals has
        /// a public setter.
        /// </summary>
        public Vector3[] normals { get; private set; } = new Vector3[0];
        /// <summary>
        /// Bounds can only change through RecalculateBounds here, while Unity's Mesh.bounds can
        /// also be assigned directly.
        /// </summary>
        public Bounds bounds { get; private set; }

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
        }

        public void RecalculateNormals()
        {
            var result = new Vector3[vertices.Length];
            for (var i = 0; i + 2 < triangles.Length; i += 3)
            {
                var a = vertices[triangles[i]];
                var normal = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a);
                result[triangles[i]] += normal;
                result[triangles[i + 1]] += normal;
                result[triangles[i + 2]] += normal;
            }

            normals = result.Select(n => n.normalized).ToArray();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }

            var result = new Bounds(vertices[0], Vector3.zero);
            foreach (var vertex in vertices)
            {
                result.Encapsulate(vertex);
            }

            bounds = result;
        }

        // Стенд: единичный куб примитива, грани наружу
        internal static Mesh UnitCube()
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            foreach (var normal in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                var up = Mathf.Abs(normal.y) > 0 ? Vector3.forward : Vector3.up;
                var right = Vector3.Cross(up, normal);
                var start = vertices.Count;
                foreach (var (x, y) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
                {
                    vertices.Add((normal + right * x + up * y) * 0.5f);
                }

                // по часовой стрелке, если смотреть снаружи: лицевая сторона наружу
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }

            var mesh = new Mesh { name = "Cube", vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            // Returns the shared mesh itself, so edits reach every user of it. In Unity, reading
            // mesh first gives this filter its own copy of the shared mesh.
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private bool instanced;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set
            {
                materials = (Material[])value.Clone();
                instanced = false;
            }
        }

        // Как в Unity: первое обращение создаёт копию общего материала для этого рендерера
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    instanced = true;
                }

                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public void GetSharedMaterials(List<Material> result)
        {
            result.Clear();
            result.AddRange(materials);
        }

        public Bounds bounds => WorldBounds(GetComponent<MeshFilter>()?.sharedMesh, transform);

        internal static Bounds WorldBounds(Mesh mesh, Transform transform)
        {
            if (mesh == null || mesh.vertices.Length == 0)
            {
                return new Bounds(transform.position, Vector3.zero);
            }

            var matrix = transform.localToWorldMatrix;
            var result = new Bounds(matrix.MultiplyPoint3x4(mesh.vertices[0]), Vector3.zero);
            foreach (var vertex in mesh.vertices)
            {
                result.Encapsulate(matrix.MultiplyPoint3x4(vertex));
            }

            return result;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> live = new List<Collider>();

        public bool enabled { get; set; } = true;
        public Bounds bounds => Renderer.WorldBounds(ColliderMesh, transform);

        internal virtual Mesh ColliderMesh => null;

        internal override void OnAdded() => live.Add(this);

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            live.Remove(this);
        }
    }

    public sealed class BoxCollider : Collider
    {
        /// <summary>
        /// This stub's box collider is always a unit cube at the object's origin, sized only by its
        /// transform. Unity's BoxCollider has center and size properties that this stub lacks.
        /// </summary>
        private static readonly Mesh box = Mesh.UnitCube();

        internal override Mesh ColliderMesh => box;
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Mesh ColliderMesh => sharedMesh;

        // Как в Unity: берёт меш из MeshFilter своего объекта
        internal override void OnAdded()
        {
            base.OnAdded();
            sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;
        }
    }

    public static class Physics
    {
        // Луч против лицевых сторон треугольников включённых коллайдеров активных объектов
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            // There is no layer filter here, so every enabled collider on an active object counts.
            // Unity's three-argument overload skips colliders on the Ignore Raycast layer.
            if (direction.sqrMagnitude < 1e-12f)
            {
                return false;
            }

            var dir = direction.normalized;
            foreach (var collider in Collider.live.Where(c => c.enabled && c.gameObject.activeInHierarchy))
            {
                var mesh = collider.ColliderMesh;
                if (mesh == null)
                {
                    continue;
                }

                var matrix = collider.transform.localToWorldMatrix;
                var v = mesh.vertices.Select(matrix.MultiplyPoint3x4).ToArray();
                var t = mesh.triangles;
                for (var i = 0; i + 2 < t.Length; i += 3)
                {
                    if (Hits(origin, dir, maxDistance, v[t[i]], v[t[i + 1]], v[t[i + 2]]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool Hits(Vector3 origin, Vector3 dir, float maxDistance, Vector3 a, Vector3 b, Vector3 c)
        {
            var ab = b - a;
            var ac = c - a;
            if (Vector3.Dot(Vector3.Cross(ab, ac), dir) >= 0)
            {
                return false;
            }

            var p = Vector3.Cross(dir, ac);
            var det = Vector3.Dot(ab, p);
            if (Math.Abs(det) < 1e-9f)
            {
                return false;
            }

            var s = origin - a;
            var u = Vector3.Dot(s, p) / det;
            var q = Vector3.Cross(s, ab);
            var w = Vector3.Dot(dir, q) / det;
            var distance = Vector3.Dot(ac, q) / det;
            return u >= 0 && w >= 0 && u + w <= 1 && distance >= 0 && distance <= maxDistance;
        }
    }
}
