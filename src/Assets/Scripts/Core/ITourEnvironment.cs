/*
 * Creates named scene objects and later destroys all of them at once.
 */
using UnityEngine;

namespace Core
{
    public interface ITourEnvironment
    {
        GameObject CreateGameObject(string name);
        void DestroyEverythingCreated();
    }
}
