/*
 * Creates GameObjects under one root transform and remembers each, so a single call can later
 * destroy all of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.DefaultBehaviours
{
    public class DefaultTourEnviroment : ITourEnvironment
    {
        private readonly Transform root;
        /// <summary>
        /// Holds every object created since the last DestroyEverythingCreated, in creation order.
        /// </summary>
        private readonly Queue<GameObject> objects = new Queue<GameObject>();

        public DefaultTourEnviroment(Transform root)
        {
            this.root = root;
        }

        public GameObject CreateGameObject(string name)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.parent = root;

            objects.Enqueue(gameObject);

            return gameObject;
        }

        public void DestroyEverythingCreated()
        {
            foreach (var @object in objects)
            {
                Object.Destroy(@object);
            }

            // Clearing after destruction keeps a later call from destroying the same objects
            // again.
            objects.Clear();
        }
    }
}
