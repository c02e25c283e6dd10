/*
 * Extension used by RealSpectator to ride on another transform.
 */
using UnityEngine;

namespace Core.Utils
{
    public static class TransformExtensions
    {
        // Дочерний объект встаёт в начало координат родителя
        public static void Attach(this Transform child, Transform parent)
        {
            // Local scale is kept; only position and rotation are reset.
            child.SetParent(parent, false);
            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;
        }
    }
}
