/*
 * Returns a GameObject's components of type T as a T array, fetching them through the Type-based
 * GetComponents and casting each one to T with as.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace CustomExtensions
{
    public static class GameObjectExtensions
    {
        public static T[] GetInterfaces<T>(this GameObject gameObject) where T : Component
        {
            return Array.ConvertAll(gameObject.GetComponents(typeof(T)), ConvertGeneric<Component, T>);
        }

        private static T2 ConvertGeneric<T1, T2>(T1 component) where T1 : Component where T2 : Component
        {
            return component as T2;
        }
    }
}
