/*
 * Keeps inactive instances of prefabs that carry a PoolObject component in stacks keyed by that
 * component's PrefabId, so spawning reuses them instead of instantiating. Awake sets the static
 * Instance and fills the stacks from the serialized entries, and every static entry point forwards
 * to that instance, so none of them may run before Awake. GetGo pops or instantiates, reparents,
 * places and sends a reset notification. DisposeGo pushes the object back under the manager and
 * sends a dispose notification. Prefabs without PoolObject are logged and handled with plain
 * Instantiate or Destroy.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

namespace Framework.ObjectPooling
{
    [ExecutionOrder(-9999)]
    [AddComponentMenu(("System/Pooling/PoolManager"))]
    public class PoolManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and null until a manager has woken; without _surviveOnLoad, each newly
        /// awakened manager replaces it.
        /// </summary>
        public static PoolManager Instance { get; private set; }

        /// <summary>
        /// One serialized prefab with the number of instances PrefillPool creates for it.
        /// </summary>
        [Serializable]
        public class ObjectPoolEntry
        {
            public GameObject prefab;
            public int count;
        }

        [SerializeField]
        private bool _surviveOnLoad;
        /// <summary>
        /// Maps PrefabId to a stack of inactive instances; it is built in Awake, so a duplicate
        /// that destroyed itself never gets one.
        /// </summary>
        protected Dictionary<string, Stack<PoolObject>> _pools;
        // By default we use _entries to prepare pool. You can change it on your wish
        [SerializeField]
        internal List<ObjectPoolEntry> _entries = new List<ObjectPoolEntry>();

        /// <summary>
        /// Returns the stack for an id, creating and storing an empty one on first use, so callers
        /// never get null and an unknown id just yields an empty pool.
        /// </summary>
        private Stack<PoolObject> GetPool(string objectTypeId)
        {
            Stack<PoolObject> pool;
            if (_pools.TryGetValue(objectTypeId, out pool))
                return pool;

            pool = new Stack<PoolObject>();
            _pools[objectTypeId] = pool;

            return pool;
        }

        /// <summary>
        /// The inThePool flag set here is what lets DisposeGo ignore a second dispose of the same
        /// object.
        /// </summary>
        private void DeactivateObject(PoolObject obj, Stack<PoolObject> pool)
        {
            obj.inThePool = true;
            obj.gameObject.SetActive(false);
            obj.transform.SetParent(transform);
            pool.Push(obj);
        }

        /// <summary>
        /// Reads the PoolObject unconditionally, so callers check that the prefab has one before
        /// calling.
        /// </summary>
        private PoolObject InstantiatePrefab(GameObject prefab)
        {
            var go = Instantiate(prefab);
            var obj = go.GetComponent<PoolObject>();

            go.name = prefab.name;

            // Notification targets are collected once per instance and reused on every spawn and
            // dispose, so components added to the object later are not notified.
            if (obj.Notification == PoolObject.NotificationType.Interface)
            {
                if (obj.NotifyChildren)
                    obj.notificationInterfaces = go.GetComponentsInChildren<IPoolNotification>();
                else
                    obj.notificationInterfaces = go.GetComponents<IPoolNotification>();
            }

            return obj;
        }

        void Awake()
        {
            // With _surviveOnLoad, the first manager persists across scene loads, and any later
            // one destroys itself and returns before building pools; without it, the latest
            // manager to wake becomes Instance.
            if (_surviveOnLoad)
            {
                if (Instance == null)
                {
                    Instance = this;
                    DontDestroyOnLoad(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                    return;
                }
            }
            else
            {
                Instance = this;
            }

            if (_entries == null)
                _entries = new List<ObjectPoolEntry>();

            _pools = new Dictionary<string, Stack<PoolObject>>(_entries.Count);
            PrefillPool();
        }

        /// <summary>
        /// Adds item.count more instances per entry on top of whatever is already pooled.
        /// </summary>
        public static void Prefill()
        {
            Instance.PrefillPool();
        }

        private void PrefillPool()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                ObjectPoolEntry item = _entries[i];
                // The prefab's own PoolObject supplies the PrefabId; an entry lacking it is logged
                // and skipped while the other entries still fill. Entries that share an id share
                // one stack, so counts of 3 and 2 give a stack of 5.
                PoolObject poolObj = item.prefab.GetComponent<PoolObject>();
                if (poolObj == null)
                {
                    Debug.LogError($"Couldn't use prefab {item.prefab.name} as pooled object. Add 'PoolObject' component on it!");
                    continue;
                }

                var pool = GetPool(poolObj.PrefabId);
                for (int j = 0; j < item.count; j++)
                {
                    poolObj = InstantiatePrefab(item.prefab);
                    DeactivateObject(poolObj, pool);
                }
            }
        }

        public static void ClearAllPools()
        {
            Instance.ClearPool();
        }

        public static void Clear(string prefabId)
        {
            Instance.ClearPool(prefabId);
        }

        public static void Clear(GameObject obj)
        {
            Instance.ClearPool(obj);
        }

        /// <summary>
        /// Clear reaches this same instance, and GetPool finds each existing key, so the dictionary
        /// is not modified while it is enumerated; the keys are dropped only afterwards.
        /// </summary>
        private void ClearPool()
        {
            foreach (var pool in _pools)
            {
                Clear(pool.Key);
            }

            _pools.Clear();
        }

        /// <summary>
        /// Destroys only pooled, inactive instances; spawned objects are untouched and rejoin a
        /// stack for this id if disposed later.
        /// </summary>
        private void ClearPool(string prefabId)
        {
            var pool = GetPool(prefabId);
            while (pool.Count > 0)
            {
                PoolObject obj = pool.Pop();
                Destroy(obj.gameObject);
            }
        }

        private void ClearPool(GameObject obj)
        {
            PoolObject pObj = obj.GetComponent<PoolObject>();
            if (pObj == null)
            {
                Debug.LogError($"Couldn't clear pool for prefab {obj.name}. Add 'PoolObject' component to use pooling!");
                return;
            }

            ClearPool(pObj.PrefabId);
        }

        /// <summary>
        /// Loads the prefab through Resources on every call and spawns it at a world position;
        /// returns null when nothing is found at the path.
        /// </summary>
        public static GameObject CreateFromResource(string prefabPath, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion), Transform parent = null)
        {
            return Instance.Create(prefabPath, position, rotation, parent);
        }

        private GameObject Create(string prefabPath, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion),
            Transform parent = null)
        {
            GameObject prefab = (GameObject)Resources.Load(prefabPath);
            if (prefab == null)
            {
                Debug.LogError($"Couldn't find prefab on path {prefabPath}");
                return null;
            }

            return GetGo(prefab, position, rotation, parent, true,true);
        }

        /// <summary>
        /// The Create overloads differ only in the flags they pass to GetGo. Those without a
        /// position keep the prefab's local placement. Those with a parent and no inWorldSpace
        /// treat the position as local. Those with a position and no parent use world space.
        /// </summary>
        public static T Create<T>(T prefabComponent) where T : MonoBehaviour
        {
            return Instance.GetGo(prefabComponent.gameObject, Vector3.zero, Quaternion.identity, null, false,false).GetComponent<T>();
        }
        
        public static T Create<T>(T prefabComponent, Vector3 position, Quaternion rotation, Transform parent) where T : MonoBehaviour
        {
            return Instance.GetGo(prefabComponent.gameObject, position, rotation, parent,true,false).GetComponent<T>();
        }
        
        public static T Create<T>(T prefabComponent, Vector3 position, Quaternion rotation) where T : MonoBehaviour
        {
            return Instance.GetGo(prefabComponent.gameObject, position, rotation, null,true,true).GetComponent<T>();
        }
        
        public static T Create<T>(T prefabComponent, Transform parent) where T : MonoBehaviour
        {
            return Instance.GetGo(prefabComponent.gameObject, Vector3.zero, Quaternion.identity, parent, false,false).GetComponent<T>();
        }
        
        public static T Create<T>(T prefabComponent, Vector3 position, Quaternion rotation, Transform parent, bool inWorldSpace) where T : MonoBehaviour
        {
            return Instance.GetGo(prefabComponent.gameObject, position, rotation, parent, true, inWorldSpace).GetComponent<T>();
        }
        
        public static GameObject Create(GameObject prefab)
        {
            return Instance.GetGo(prefab, Vector3.zero, Quaternion.identity, null, false, false);
        }
        
        public static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Instance.GetGo(prefab, position, rotation, parent, true, false);
        }
        
        public static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return Instance.GetGo(prefab, position, rotation, null, true, true);
        }
        
        public static GameObject Create(GameObject prefab, Transform parent)
        {
            return Instance.GetGo(prefab, Vector3.zero, Quaternion.identity, parent, false, false);
        }

        public static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent, bool inWorldSpace)
        {
            return Instance.GetGo(prefab, position, rotation, parent,true, inWorldSpace);
        }

        /// <summary>
        /// With changeTransform false, the object copies the prefab's own localPosition and
        /// localRotation; with true, position and rotation apply in world space or relative to the
        /// new parent, depending on worldSpace.
        /// </summary>
        private GameObject GetGo(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent, bool changeTransform, bool worldSpace)
        {
            PoolObject poolObj = prefab.GetComponent<PoolObject>();
            if (poolObj == null)
            {
                Debug.LogError($"Couldn't create prefab {prefab.name} from pool. Add 'PoolObject' component to use pooling!");
                // Still create object by default way 
                GameObject unpooledObj = Instantiate(prefab);
                unpooledObj.name = prefab.name;
                unpooledObj.SetActive(true);
                unpooledObj.transform.SetParent(parent);
                if (changeTransform)
                {
                    if (worldSpace)
                    {
                        unpooledObj.transform.position = position;
                        unpooledObj.transform.rotation = rotation;
                    }
                    else
                    {
                        unpooledObj.transform.localPosition = position;
                        unpooledObj.transform.localRotation = rotation;
                    }
                }
                else
                {
                    unpooledObj.transform.localPosition = prefab.transform.localPosition;
                    unpooledObj.transform.localRotation = prefab.transform.localRotation;
                }
                return  unpooledObj;
            }

            Stack<PoolObject> pool = GetPool(poolObj.PrefabId);
            PoolObject obj = null;
            // LIFO, so the most recently disposed instance is reused first; an empty stack falls
            // through to a new instance, so pools grow on demand without limit.
            if (pool.Count > 0)
            {
                // Spawn from pool
                obj = pool.Pop();
            }
            else
            {
                // Create from prefab
                obj = InstantiatePrefab(prefab);
            }

            obj.inThePool = false;
            obj.gameObject.SetActive(true);
            // The parent is set before placement so that local values are relative to the new
            // parent; a null parent moves the object to the scene root, out from under the
            // manager.
            obj.transform.SetParent(parent);
            if (changeTransform)
            {
                if (worldSpace)
                {
                    obj.transform.position = position;
                    obj.transform.rotation = rotation;
                }
                else
                {
                    obj.transform.localPosition = position;
                    obj.transform.localRotation = rotation;
                }
            }
            else
            {
                obj.transform.localPosition = prefab.transform.localPosition;
                obj.transform.localRotation = prefab.transform.localRotation;
            }
            
            
            // Reset is sent after activation and placement, so receivers see the object already
            // positioned.
            switch (obj.Notification)
            {
                case PoolObject.NotificationType.Interface:
                    foreach (var notification in obj.notificationInterfaces)
                    {
                        notification.PoolResetNotification();
                    }
                    break;
                case PoolObject.NotificationType.UnityEvent:
                    obj.resetHandler.Invoke();
                    break;
            }

            return obj.gameObject;
        }

        public static void Dispose(GameObject obj)
        {
            Instance.DisposeGo(obj);
        }

        private void DisposeGo(GameObject obj)
        {
            PoolObject poolObj = obj.GetComponent<PoolObject>();
            if (poolObj == null)
            {
                Debug.LogError($"Object {obj.name} is not pooled object. Call Destroy method instead");
                Destroy(obj);
                return;
            }
            
            // Guards against a double dispose, which would push one instance twice and hand it to
            // two later spawns.
            if (poolObj.inThePool)
                return;
            
            // Push to pool
            DeactivateObject(poolObj, GetPool(poolObj.PrefabId));
           
            // Just informational
            switch (poolObj.Notification)
            {
                case PoolObject.NotificationType.Interface:
                    foreach (var notification in poolObj.notificationInterfaces)
                    {
                        notification.PoolDisposeNotification();
                    }
                    break;
                case PoolObject.NotificationType.UnityEvent:
                    poolObj.disposeHandler.Invoke();
                    break;
            }
            
        }
    }
}
