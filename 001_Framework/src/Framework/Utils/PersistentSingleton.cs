/*
 * Keeps the first awakened T as a static instance that survives scene loads, and destroys any
 * later copy's GameObject.
 */
using UnityEngine;

namespace Framework.Utils
{
    public class PersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Get
        {
            get { return _instance; }
        }

        protected virtual void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Detached first because DontDestroyOnLoad acts on root objects.
            transform.parent = null;
            _instance = this as T;
            DontDestroyOnLoad(gameObject);
        }
    }
}
