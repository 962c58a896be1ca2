using System;
using System.Collections.Generic;
using misc;

namespace logic
{
    /// <summary>
    /// One ObjectPool for each kind (class) of T. An object for a name comes from the pool of the
    /// first kind added whose test takes the name, and goes back to the pool of its own class.
    /// </summary>
    public class KindPools<T> where T : class
    {
        readonly Dictionary<Type, ObjectPool<T>> _pools = new Dictionary<Type, ObjectPool<T>>();
        readonly List<KeyValuePair<Type, Func<string, bool>>> _tests = new List<KeyValuePair<Type, Func<string, bool>>>();

        public KindPools<T> add<K>(Func<string, bool> isKind) where K : T, new()
        {
            _pools.Add(typeof(K), new ObjectPool<T>(() => new K()));
            _tests.Add(new KeyValuePair<Type, Func<string, bool>>(typeof(K), isKind));
            return this;
        }

        public void reserve(int count)
        {
            foreach (ObjectPool<T> pool in _pools.Values) {
                pool.reserve(count);
            }
        }

        public T getObject(string name)
        {
            int i = 0;
            while (!_tests[i].Value(name)) {
                i++;
            }
            return _pools[_tests[i].Key].getObject();
        }

        public void releaseObject(T obj)
        {
            _pools[obj.GetType()].releaseObject(obj);
        }
    }
}
