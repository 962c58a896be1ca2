using System;
using System.Collections.Generic;

namespace misc
{
    /// <summary>
    /// Objects kept for reuse: getObject hands out a kept one, or makes one; releaseObject takes it
    /// back. Without a factory, objects are made with their parameterless constructor.
    /// </summary>
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> _free = new Stack<T>();
        readonly Func<T> _factory;

        public ObjectPool() : this(() => (T)Activator.CreateInstance(typeof(T), true))
        {
        }

        public ObjectPool(Func<T> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Makes objects until at least count are kept.
        /// </summary>
        public void reserve(int count)
        {
            while (_free.Count < count)
            {
                _free.Push(_factory());
            }
        }

        public T getObject()
        {
            return _free.Count > 0 ? _free.Pop() : _factory();
        }

        public void releaseObject(T obj)
        {
            _free.Push(obj);
        }
    }
}
