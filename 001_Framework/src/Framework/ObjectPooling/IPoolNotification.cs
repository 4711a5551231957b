namespace Framework.ObjectPooling
{
    /// <summary>
    /// Implemented by components that want to hear when their pooled object is handed out or
    /// returned.
    /// </summary>
    public interface IPoolNotification
    {
        void PoolResetNotification();
        void PoolDisposeNotification();
    }
}
