/*
 * Lazily finds one asset of type T, caching it statically: first any loaded object of that type,
 * otherwise a Resources asset named after the type.
 */
namespace Framework.Utils
{
    using System.Linq;
    using UnityEngine;
    public abstract class SingletonScriptableObject<T> : ScriptableObject
        where T : ScriptableObject
    {
        protected SingletonScriptableObject() {}

        private static T _instance;
        private static string FileName { get { return typeof(T).Name; } }
        private static string ResourcePath { get { return FileName; } }

        public static T Get
        {
            get
            {
                // A destroyed Unity object tests false, so a stale cache triggers a new lookup.
                if (_instance)
                {
                    return _instance;
                }

                _instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
                if (!_instance)
                {
                    // A class GameSettings loads "GameSettings" from a Resources folder; if
                    // absent, Get returns null and retries next call.
                    _instance = Resources.Load(ResourcePath) as T;
                }

                return _instance;
            }
        }
    }
}
