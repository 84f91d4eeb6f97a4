// Stand-in for the host application's cache: keeps the most recently used entries, up to a capacity and for a time to live.
using System.Diagnostics.CodeAnalysis;

namespace Finkit.ManicTime.Shared;

public class LruCache<TKey, TValue> where TKey : notnull
{
    private readonly int? capacity;
    private readonly TimeSpan? timeToLive;
    private readonly TimeProvider timeProvider;
    private readonly Action<TKey, TValue>? onRemoved;
    private readonly bool slidingExpiration;
    private readonly Dictionary<TKey, LinkedListNode<Entry>> items;
    private readonly LinkedList<Entry> recent = new();

    public LruCache(int? capacity, TimeSpan? timeToLive = null, TimeProvider? timeProvider = null,
        IEqualityComparer<TKey>? comparer = null, Action<TKey, TValue>? onRemoved = null, bool slidingExpiration = true)
    {
        this.capacity = capacity;
        this.timeToLive = timeToLive;
        this.timeProvider = timeProvider ?? TimeProvider.System;
        this.onRemoved = onRemoved;
        this.slidingExpiration = slidingExpiration;
        items = new Dictionary<TKey, LinkedListNode<Entry>>(comparer);
    }

    public TValue this[TKey key]
    {
        get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException();
        set
        {
            lock (items)
            {
                Remove(key);
                items[key] = recent.AddFirst(new Entry(key, value, timeProvider.GetUtcNow()));
                if (capacity < items.Count)
                    Remove(recent.Last!.Value.Key);
            }
        }
    }

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value)
    {
        lock (items)
        {
            value = default;
            if (!items.TryGetValue(key, out var node))
                return false;
            var now = timeProvider.GetUtcNow();
            if (now - node.Value.Touched > timeToLive)
            {
                Remove(key);
                return false;
            }
            recent.Remove(node);
            recent.AddFirst(node);
            if (slidingExpiration)
                node.Value.Touched = now;
            value = node.Value.Value;
            return true;
        }
    }

    public TValue? GetValueOrDefault(TKey key) => TryGetValue(key, out var value) ? value : default;

    public bool Remove(TKey key)
    {
        lock (items)
        {
            if (!items.Remove(key, out var node))
                return false;
            recent.Remove(node);
            onRemoved?.Invoke(key, node.Value.Value);
            return true;
        }
    }

    private sealed class Entry(TKey key, TValue value, DateTimeOffset touched)
    {
        public TKey Key { get; } = key;
        public TValue Value { get; } = value;
        public DateTimeOffset Touched { get; set; } = touched;
    }
}
