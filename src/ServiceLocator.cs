/*
 * Keeps one instance per type in a static map. Register throws on a second instance of the same T,
 * and Get returns null when none is registered.
 */
using System;
using System.Collections.Generic;

class ServiceLocator
{
    static Dictionary<Type, object> registry = new Dictionary<Type, object>(20);

    public static void Register<T>(T instance) where T : class
    {
        registry.Add(typeof(T), instance);
    }

    public static T Get<T>() where T: class
    {
        object obj;
        if (registry.TryGetValue(typeof (T), out obj))
        {
            return obj as T;
        }

        return null;
    }
}
