// Stand-in for the host's LruCache: a bounded, expiring key/value cache; plain, called members only.
namespace Finkit.ManicTime.Shared
{
    public class LruCache<TKey, TValue>
    {
        private readonly int? _limit;
        private readonly TimeSpan? _lifetime;
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Stored)> _order = new();
        private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime Stored)>> _items;
        private readonly object _lock = new();

        public LruCache(int? limit, TimeSpan? lifetime, IEqualityComparer<TKey>? comparer, Action<TKey, TValue>? onRemoved, string? name, bool threadSafe = true)
        {
            _limit = limit;
            _lifetime = lifetime;
            _items = new Dictionary<TKey, LinkedListNode<(TKey, TValue, DateTime)>>(comparer);
        }

        public TValue this[TKey key]
        {
            get => GetValueOrDefault(key);
            set
            {
                lock (_lock)
                {
                    if (_items.Remove(key, out var old))
                        _order.Remove(old);
                    _items[key] = _order.AddFirst((key, value, DateTime.UtcNow));
                    while (_limit is { } limit && _items.Count > limit)
                    {
                        _items.Remove(_order.Last!.Value.Key);
                        _order.RemoveLast();
                    }
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key is null)
                return default!;
            lock (_lock)
            {
                if (!_items.TryGetValue(key, out var node))
                    return default!;
                if (_lifetime is { } lifetime && DateTime.UtcNow - node.Value.Stored > lifetime)
                {
                    _items.Remove(key);
                    _order.Remove(node);
                    return default!;
                }
                _order.Remove(node);
                _order.AddFirst(node);
                return node.Value.Value;
            }
        }
    }
}
