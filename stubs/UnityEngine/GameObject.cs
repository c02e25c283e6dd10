// Стенд Unity: GameObject, Component, Behaviour, MonoBehaviour, слои и примитивы.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Cube = 3
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            live.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes; Unity would also call OnEnable or OnDisable on the behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.OnAdded();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var result = new List<T>();
            Collect(transform, result);
            return result.ToArray();
        }

        private static void Collect<T>(Transform node, List<T> result)
        {
            if (!node.gameObject.activeSelf)
            {
                return;
            }

            result.AddRange(node.gameObject.components.OfType<T>());
            foreach (var child in node.children)
            {
                Collect(child, result);
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            if (type != PrimitiveType.Cube)
            {
                throw new NotSupportedException("Стенд создаёт только куб");
            }

            var cube = new GameObject("Cube");
            cube.AddComponent<MeshFilter>().sharedMesh = Mesh.UnitCube();
            cube.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            cube.AddComponent<BoxCollider>();
            return cube;
        }

        /// <summary>
        /// Runs at once from Destroy, whereas Unity defers destruction until after the current
        /// Update loop.
        /// </summary>
        internal override void OnDestroyed()
        {
            live.Remove(this);
            transform.SetParent(null, true);
            foreach (var child in transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }

            foreach (var component in components.ToArray())
            {
                Destroy(component);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual void OnAdded()
        {
        }

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void OnAdded()
        {
            FrameLoop.behaviours.Add(this);
            // Awake runs even on an inactive GameObject, whereas Unity delays Awake until the
            // object first becomes active.
            FrameLoop.Call(this, "Awake");
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            FrameLoop.behaviours.Remove(this);
            FrameLoop.Call(this, "OnDestroy");
        }
    }

    public struct LayerMask
    {
        private static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value { get; set; }

        /// <summary>
        /// Only Unity's built-in layers 0 to 5 are known, so a layer added in project settings
        /// gives -1 here.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtIn, layerName);

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }
}
