/*
 * Tests the object pool and the event dispatcher. Prefab builds, inside a prefab scope, a pooled
 * root with a PoolCounter child whose counters are wired to the pool's reset and dispose events,
 * using either interface or UnityEvent notification. The pool test prefills a manager from a
 * serialized entry list, hands objects out and takes them back, loads one from a resource path and
 * clears the pools. The dispatcher test checks listener order, event data, and changes to the
 * listener list made from inside a listener.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Framework.Events;
using Framework.ObjectPooling;
using UnityEngine;
using Xunit;

public class PoolCounter : MonoBehaviour, IPoolNotification
{
    public int resets, disposes;
    public void PoolResetNotification() { resets++; }
    public void PoolDisposeNotification() { disposes++; }
}

public class FrameworkPoolingTests
{
    // Sets a serialized private field, as the editor does.
    static void Set(object target, string field, object value)
    {
        // Only non-public fields declared on the concrete type are searched, unlike Fw.Set, which
        // walks up the base types.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    static GameObject Prefab(string name, PoolObject.NotificationType notification)
    {
        using (Host.PrefabScope())
        {
            var go = new GameObject(name, typeof(PoolObject));
            var pooled = go.GetComponent<PoolObject>();
            Set(pooled, "_notification", notification);
            var child = new GameObject("Tip", typeof(PoolCounter));
            child.transform.SetParent(go.transform);
            // With children notified, the Tip counter hears the root's reset and dispose.
            // Depending on the notification type, that happens through its interface or through
            // the UnityEvent handlers wired below.
            Set(pooled, "_notifyChildren", true);
            var counter = child.GetComponent<PoolCounter>();
            pooled.resetHandler.AddPersistentListener(counter.PoolResetNotification);
            pooled.disposeHandler.AddPersistentListener(counter.PoolDisposeNotification);
            return go;
        }
    }

    [Fact]
    public void PooledObjectsAreHandedOutReusedAndNotified()
    {
        GameObject bullet = null;
        FwTest.Boot(() =>
        {
            bullet = Prefab("Bullet", PoolObject.NotificationType.Interface);
            var manager = new GameObject("Pool").AddComponent<PoolManager>();
            Set(manager, "_entries", new List<PoolManager.ObjectPoolEntry> { new PoolManager.ObjectPoolEntry { prefab = bullet, count = 2 } });
        }, () => Host.RegisterAsset("Prefabs/Coin", Prefab("Coin", PoolObject.NotificationType.UnityEvent)));
        var pool = PoolManager.Instance.transform;
        Assert.Equal(2, pool.childCount);

        // Create hands out a pooled bullet: active, unparented, at the given position, named
        // without a clone suffix, and reset once.
        var b = PoolManager.Create(bullet.GetComponent<PoolObject>(), new Vector3(1, 2, 0), Quaternion.identity);
        var tip = b.GetComponentInChildren<PoolCounter>();
        Assert.True(b.gameObject.activeSelf);
        Assert.Null(b.transform.parent);
        Assert.Equal(new Vector3(1, 2, 0), b.transform.position);
        Assert.Equal("Bullet", b.name);
        Assert.Equal(1, tip.resets);

        // The second Dispose of the same object is ignored, leaving one dispose notification.
        PoolManager.Dispose(b.gameObject);
        PoolManager.Dispose(b.gameObject);
        Assert.False(b.gameObject.activeSelf);
        Assert.Same(pool, b.transform.parent);
        Assert.Equal(1, tip.disposes);
        Assert.Same(b.gameObject, PoolManager.Create(bullet));
        // Prefill adds the entry's count of two bullets again to the one left in the pool: 1 + 2 =
        // 3 children.
        PoolManager.Prefill();
        Assert.Equal(3, pool.childCount);

        var parent = new GameObject("Parent").transform;
        parent.position = new Vector3(5, 0, 0);
        // The given position is a world position, not a local one, as the parent at x 5 shows.
        var coin = PoolManager.CreateFromResource("Prefabs/Coin", new Vector3(1, 1, 0), Quaternion.identity, parent);
        Assert.Same(parent, coin.transform.parent);
        Assert.Equal(new Vector3(1, 1, 0), coin.transform.position);
        Assert.Equal(1, coin.GetComponentInChildren<PoolCounter>().resets);
        PoolManager.Dispose(coin);
        // A disposed coin is inactive, so its counter is found only when inactive children are
        // included.
        Assert.Equal(1, coin.GetComponentInChildren<PoolCounter>(true).disposes);
        Assert.Null(PoolManager.CreateFromResource("Prefabs/None"));

        // The pooled children are gone once a frame has passed.
        PoolManager.ClearAllPools();
        Host.Frame();
        Assert.Equal(0, pool.childCount);
        // A bullet disposed after clearing is pooled again and comes back from the next Create.
        PoolManager.Dispose(b.gameObject);
        Assert.Same(b.gameObject, PoolManager.Create(bullet));
        Assert.Empty(Host.Exceptions);
    }
}

public class FrameworkEventsTests
{
    [Fact]
    public void ListenersHearDispatchesWithDataAndMayChangeTheListMeanwhile()
    {
        var dispatcher = new FEventDispatcher();
        var log = new List<string>();
        Action<FEvent> late = e => log.Add("late " + e.Data);
        Action<FEvent> once = null;
        // During the first hit, once removes itself, adds late and dispatches score.
        once = e =>
        {
            log.Add("once " + e.Data);
            dispatcher.RemoveListener("hit", once);
            dispatcher.AddListener("hit", late);
            dispatcher.DispatchWith("score", 5);
        };
        dispatcher.AddListener<FEvent>("hit", e => log.Add($"{e.Type} {e.Data} {e.Dispatcher == dispatcher}"));
        dispatcher.AddListener("hit", once);
        dispatcher.AddListener<FEvent>("score", e => log.Add("score " + e.Data));

        // On the first hit the data listener runs, then once, whose nested score dispatch runs
        // straight away. Late, added during that dispatch, is first heard on the second hit, by
        // which time once is gone.
        dispatcher.DispatchWith("hit", 1);
        dispatcher.DispatchWith("hit", 2);
        dispatcher.RemoveListener("hit", once);
        dispatcher.RemoveListener("hit", late);
        dispatcher.DispatchWith("hit", 3);
        // A type with no listeners adds nothing to the log.
        dispatcher.DispatchWith("none");

        Assert.Equal(new[] { "hit 1 True", "once 1", "score 5", "hit 2 True", "late 2", "hit 3 True" }, log);
    }
}
