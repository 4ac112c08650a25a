/*
 * Pools Unity objects for reuse. ObjectPool<T> keeps a list of every tracked object and a stack of
 * the free ones, and anything tracked but not on the stack counts as active. ObjectPoolCluster
 * keeps one such pool per key and creates pools on first use. When a pool has nothing free, the
 * cluster asks the subclass to instantiate a new object and tracks it as active. Subclasses supply
 * InstantiateOne plus the ActionOnGet and ActionOnRelease hooks, which run after every cluster Get
 * and Release.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace utils
{
    public class ObjectPool<T> where T : Object
    {
        private readonly Stack<T> m_Inactive = new Stack<T>();
        private readonly List<T> m_All = new List<T>();

        public ObjectPool()
        {

        }

        public List<T> All { get { return m_All; } }
        public int countAll { get { return m_All.Count; } }
        public int countActive { get { return countAll - countInactive; } }
        public int countInactive { get { return m_Inactive.Count; } }

        public T Get()
        {
            // Returns null instead of creating anything; the cluster treats that null as its cue
            // to instantiate.
            if (countInactive == 0)
            {
                return null;
            }
            T element = m_Inactive.Pop();
            return element;
        }

        /// <summary>
        /// Tracks the object as active only, without pushing it onto the free stack; null objects,
        /// and destroyed ones that compare equal to null through UnityEngine.Object's operator, are
        /// ignored.
        /// </summary>
        public void Add(T element)
        {
            if (element == null)
            {
                return;
            }
            m_All.Add(element);
        }

        public void Release(T element)
        {
            // Skipping an object that is already free keeps it off the stack twice, so it can't be
            // handed to two callers.
            if (m_Inactive.Contains(element))
            {
                return;
            }
            if (element == null)
            {
                return;
            }
            m_Inactive.Push(element);
            // An object never passed to Add becomes tracked here, so releasing an outside object
            // adopts it into the pool.
            if (!m_All.Contains(element))
            {
                m_All.Add(element);
            }
        }

        public void Recall()
        {
            foreach (var item in m_All)
            {
                Release(item);
            }
        }

        public void Clear()
        {
            m_Inactive.Clear();
            m_All.Clear();
        }

        /// <summary>
        /// Builds a new list on each call, checking the stack for every tracked object.
        /// </summary>
        public List<T> GetActive()
        {
            List<T> output = new List<T>();
            foreach (var item in this.m_All)
            {
                if (!this.m_Inactive.Contains(item))
                {
                    output.Add(item);
                }
            }
            return output;
        }
    }

    public abstract class ObjectPoolCluster<Key, Value> : MonoBehaviour where Value : Object
    {
        protected Dictionary<Key, ObjectPool<Value>> pools = new Dictionary<Key, ObjectPool<Value>>();

        public List<Value> All {
            get
            {
                List<Value> all = new List<Value>();
                foreach (var pool in this.pools)
                {
                    all.AddRange(pool.Value.All);
                }
                return all;
            }
        }
        public void AddPool(Key key)
        {
            pools.Add(key, new ObjectPool<Value>());
        }
        /// <summary>
        /// Example: on the first call for a new key an empty pool is created, its Get returns null,
        /// and a fresh object is instantiated and tracked as active before ActionOnGet runs.
        /// </summary>
        public Value Get(Key key)
        {
            if (!this.pools.ContainsKey(key))
            {
                this.AddPool(key: key);
            }
            Value output = pools[key].Get();
            if (output == null)
            {
                output = this.InstantiateOne(key);
                pools[key].Add(output);
            }
            ActionOnGet(key, output);
            return output;
        }

        public abstract void ActionOnGet(Key key, Value item);

        public void Release(Key key, Value item)
        {
            if (!this.pools.ContainsKey(key))
            {
                this.AddPool(key: key);
            }
            pools[key].Release(item);
            // Runs whether or not the pool actually stored the item.
            ActionOnRelease(item);
        }

        public void Recall()
        {
            foreach (var pool in pools)
            {
                // GetActive returns a separate list, so releasing inside this loop does not change
                // the collection being iterated.
                foreach (var item in pool.Value.GetActive())
                {
                    Release(pool.Key, item);
                }
            }
        }

        /// <summary>
        /// Empties each pool but keeps its key; no release hook runs and nothing is destroyed.
        /// </summary>
        public void Clear()
        {
            foreach (var pool in pools)
            {
                pool.Value.Clear();
            }
        }

        public abstract void ActionOnRelease(Value item);

        public abstract Value InstantiateOne(Key key);
    }
}
