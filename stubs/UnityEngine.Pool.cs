// Stands in for UnityEngine.Pool (ObjectPool<T>, IObjectPool<T>, CollectionPool/ListPool with disposable PooledObject).
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();
        void Release(T element);
        void Clear();
    }

    /// <summary>Returned by Get(out v); disposing it releases v back to its pool.</summary>
    public struct PooledObject<T> : IDisposable where T : class
    {
        readonly T _value;
        readonly IObjectPool<T> _pool;
        internal PooledObject(T value, IObjectPool<T> pool) { _value = value; _pool = pool; }
        void IDisposable.Dispose() => _pool.Release(_value);
    }

    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        readonly Stack<T> _stack;
        readonly Func<T> _create;
        readonly Action<T> _onGet, _onRelease, _onDestroy;
        readonly bool _collectionCheck;
        readonly int _maxSize;

        /// <summary>
        /// Only createFunc is checked: Unity's ObjectPool throws ArgumentException when maxSize is
        /// zero or less, while here such a pool destroys every released element.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _stack = new Stack<T>(defaultCapacity);
            _create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            _onGet = actionOnGet; _onRelease = actionOnRelease; _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck; _maxSize = maxSize;
        }

        public T Get()
        {
            T element = _stack.Count == 0 ? _create() : _stack.Pop();
            _onGet?.Invoke(element);
            return element;
        }

        public PooledObject<T> Get(out T v) => new PooledObject<T>(v = Get(), this);

        public void Release(T element)
        {
            if (_collectionCheck && _stack.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _onRelease?.Invoke(element);
            if (_stack.Count < _maxSize) _stack.Push(element);
            else _onDestroy?.Invoke(element);
        }

        /// <summary>Destroys only the pooled (inactive) elements.</summary>
        public void Clear()
        {
            if (_onDestroy != null) foreach (T item in _stack) _onDestroy(item);
            _stack.Clear();
        }
    }

    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        static readonly ObjectPool<TCollection> s_Pool = new ObjectPool<TCollection>(() => new TCollection(), null, l => l.Clear());

        public static PooledObject<TCollection> Get(out TCollection value) => s_Pool.Get(out value);
    }

    public class ListPool<T> : CollectionPool<List<T>, T> { }
}
