// Стенд Unity (UnityEngine.Object): имя, hideFlags, Destroy и "поддельный null" уничтоженного объекта, как в Unity.
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public class Object
    {
        public virtual string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }

        // Стенд: уничтожен ли объект (в Unity это видно как сравнение с null)
        internal bool destroyed;

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }

            obj.destroyed = true;
            obj.OnDestroyed();
        }

        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.live.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();

        // Стенд: что освобождает уничтожение (компоненты, дети, OnDestroy)
        internal virtual void OnDestroyed()
        {
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().FullName})";
    }
}
