using UnityEngine;

namespace Framework.Utils
{
    /// <summary>
    /// Like PersistentSingleton, but Get creates a GameObject with T on first use when no instance
    /// exists yet. The first instance to Awake persists and runs SingletonAwake; later copies
    /// destroy their GameObject.
    /// </summary>
    public class PersistentAutoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Get
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }

                if (_instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    // Awake sets the instance too, but a subclass with its own Awake (ShopManager)
                    // hides this one, so the result is stored here as well.
                    T instance = go.AddComponent<T>();
                    if (_instance == null)
                    {
                        _instance = instance;
                    }
                }

                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Detached to root because DontDestroyOnLoad applies only to root objects.
            transform.parent = null;
            _instance = this as T;
            DontDestroyOnLoad(gameObject);
            SingletonAwake();
        }

        protected virtual void SingletonAwake() {}
    }
}
