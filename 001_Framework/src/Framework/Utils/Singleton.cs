/*
 * Keeps one static instance of T: the first object to wake registers itself and runs
 * SingletonAwake, and later duplicates destroy their whole GameObject. Get is null until one has
 * woken.
 */
namespace Framework.Utils
{
    using UnityEngine;

    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Get { get { return _instance; } }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                // This is null unless T is the deriving class.
                _instance = this as T;
                SingletonAwake();
            }
        }

        protected virtual void SingletonAwake() {}
    }
}
