using System.Collections.Concurrent;
using Autofac;

namespace VALNOTEC
{
    public class HikPlaybackPool
    {
        private readonly ILifetimeScope lifetimeScope;
        private readonly ConcurrentDictionary<HikDeviceKey, HikPlaybackPoolItem> items
            = new ConcurrentDictionary<HikDeviceKey, HikPlaybackPoolItem>();

        public HikPlaybackPool(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
        }

        private HikPlaybackPoolItem CreateItem(HikDeviceKey key)
        {
            System.Diagnostics.Trace.TraceInformation("HikPlaybackPool.CreateItem(). add = {0}", key.Address);
            return new HikPlaybackPoolItem(this.lifetimeScope, key);
        }

        public HikPlaybackPoolItem Get(HikDeviceKey key)
        {
            // CreateItem runs on every call. When the key already exists, that new item is dropped
            // and the stored one is returned. Get and Return share one lock, so an item cannot be
            // removed between its lookup and its count going up.
            lock (items)
            {
                var item = items.GetOrAdd(key, CreateItem(key));
                var count = item.InnerGet();
                System.Diagnostics.Trace.TraceInformation("HikPlaybackPool.Get(). count = {0}, add = {1}", count.ToString(), key.Address);
                return item;
            }
        }

        public void Return(HikPlaybackPoolItem item)
        {
            if (item == null) return;

            lock (items)
            {
                var count = item.InnerReturn();
                System.Diagnostics.Trace.TraceInformation("HikPlaybackPool.Return(). count = {0}, add = {1}", count.ToString(), item.DeviceKey.Address);
                // At zero references the item leaves the pool and is torn down. A later Get with
                // the same key builds a fresh one.
                if (count <= 0 && items.TryRemove(item.DeviceKey, out var removed))
                {
                    removed.Destory();
                }
            }
        }
    }
}
