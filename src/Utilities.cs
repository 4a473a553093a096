/*
 * Small static helpers: delegate types, a random pick from a list, a dictionary lookup with a
 * fallback, and creation of components on new or prefab GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Utilities
{
    public delegate void EmptyFunctionDelegate();
    public delegate void StringFunctionDelegate(string value);
    public delegate string StringReturnFunctionDelegate();
    public delegate void BoolFunctionDelegate(bool value);

    public static T Rand<T>(List<T> list)
    {
        // The int overload of Range excludes its maximum, so every index from 0 to Count-1 can
        // come up; an empty list throws.
        return list[Random.Range(0, list.Count)];
    }

    public static V GetValueOrDefault<K, V>(Dictionary<K, V> dictionary, K key, V defaultValue)
    {
        V value;
        if (dictionary.TryGetValue(key, out value))
        {
            return value;
        }
        return defaultValue;
    }

    public static T InstantiateResource<T>(string path) where T : Component
    {
        return Object.Instantiate(Resources.Load<GameObject>(path)).GetComponent<T>();
    }

    public static T Create<T>(bool dontDestroyOnLoad) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        T component = go.AddComponent<T>();
        if (dontDestroyOnLoad)
        {
            // Keeps the object through scene loads, as the lazily created singletons need.
            Object.DontDestroyOnLoad(go);
        }
        return component;
    }
}
