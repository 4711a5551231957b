using UnityEngine;
using UnityEngine.Events;

namespace Framework.ObjectPooling
{
    /// <summary>
    /// Marks a prefab as poolable by PoolManager; its instances share the prefab's PrefabId.
    /// </summary>
    public class PoolObject : MonoBehaviour
    {
        public enum NotificationType
        {
            None,
            Interface,
            UnityEvent
        }

        /// <summary>
        /// Empty means the object's name, which PoolManager keeps equal to the prefab's name.
        /// </summary>
        [SerializeField]
        private string _prefabId;
        [SerializeField]
        private NotificationType _notification = NotificationType.None;
        [SerializeField]
        private bool _notifyChildren;

        public UnityEvent resetHandler = new UnityEvent();
        public UnityEvent disposeHandler = new UnityEvent();

        [HideInInspector]
        public bool inThePool;
        /// <summary>
        /// Filled by PoolManager once per instance when Notification is Interface.
        /// </summary>
        [HideInInspector]
        public IPoolNotification[] notificationInterfaces;

        public string PrefabId
        {
            get { return string.IsNullOrEmpty(_prefabId) ? gameObject.name : _prefabId; }
        }

        public NotificationType Notification
        {
            get { return _notification; }
        }

        /// <summary>
        /// With Interface notification, also notify the children's components.
        /// </summary>
        public bool NotifyChildren
        {
            get { return _notifyChildren; }
        }
    }
}
