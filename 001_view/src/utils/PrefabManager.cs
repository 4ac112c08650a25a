using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace utils
{
    /// <summary>
    /// Creates objects from the prefabs that PrefabTypes names (Resources "Prefabs/{enum}/{value}"). InstantiatePrefab
    /// makes a new object; GetPrefab reuses one released earlier (ReleasePrefab, or ReleaseOrDestroy through its
    /// PrefabManagerObject), optionally releasing it again after some seconds.
    /// </summary>
    public static class PrefabManager
    {
        private const string PREFABS_FOLDER = "Prefabs";

        private static readonly Dictionary<object, Stack<GameObject>> pools = new Dictionary<object, Stack<GameObject>>();
        private static readonly Dictionary<GameObject, Tween> releaseTimers = new Dictionary<GameObject, Tween>();
        private static Transform poolRoot;

        public static string GetPath(object type)
        {
            return string.Format("{0}/{1}/{2}", PREFABS_FOLDER, type.GetType().Name, type);
        }

        private static GameObject LoadPrefab(object type)
        {
            var prefab = Resources.Load<GameObject>(GetPath(type));
            if (prefab == null)
            {
                Debug.LogErrorFormat("PrefabManager: no prefab at {0}", GetPath(type));
            }
            return prefab;
        }

        public static GameObject InstantiatePrefab(object type)
        {
            return Object.Instantiate(LoadPrefab(type));
        }

        public static T InstantiatePrefab<T>(object type) where T : Object
        {
            return As<T>(InstantiatePrefab(type));
        }

        /// <param name="releaseAfter">seconds after which the object goes back to the pool (0: stays out)</param>
        public static GameObject GetPrefab(object type, float releaseAfter = 0f)
        {
            GameObject instance = null;
            Stack<GameObject> pool;
            if (!pools.TryGetValue(type, out pool))
            {
                pools[type] = pool = new Stack<GameObject>();
            }
            while (instance == null && pool.Count > 0)
            {
                instance = pool.Pop();
            }
            if (instance == null)
            {
                instance = InstantiatePrefab(type);
            }

            var managed = instance.GetComponent<PrefabManagerObject>() ?? instance.AddComponent<PrefabManagerObject>();
            managed.type = type;
            instance.transform.SetParent(null, false);
            instance.SetActive(true);
            managed.Get();

            Tween oldTimer;
            if (releaseTimers.TryGetValue(instance, out oldTimer))
            {
                oldTimer.Kill();
                releaseTimers.Remove(instance);
            }
            if (releaseAfter > 0f)
            {
                releaseTimers[instance] = DOVirtual.DelayedCall(releaseAfter, () =>
                {
                    releaseTimers.Remove(instance);
                    ReleasePrefab(type, instance);
                });
            }
            return instance;
        }

        public static T GetPrefab<T>(object type, float releaseAfter = 0f) where T : Object
        {
            return As<T>(GetPrefab(type, releaseAfter));
        }

        public static void ReleasePrefab(object type, GameObject instance)
        {
            if (instance == null)
            {
                return;
            }
            Stack<GameObject> pool;
            if (!pools.TryGetValue(type, out pool))
            {
                pools[type] = pool = new Stack<GameObject>();
            }
            if (pool.Contains(instance))
            {
                return;
            }
            foreach (var resettable in instance.GetComponentsInChildren<IResettable>(true))
            {
                resettable.ResetPrefab();
            }
            instance.SetActive(false);
            instance.transform.SetParent(PoolRoot(), false);
            pool.Push(instance);
        }

        public static void ReleasePrefab(object type, Component instance)
        {
            if (instance != null)
            {
                ReleasePrefab(type, instance.gameObject);
            }
        }

        /// <summary>Releases an object that came from GetPrefab, destroys any other.</summary>
        public static void ReleaseOrDestroy(GameObject instance)
        {
            if (instance == null)
            {
                return;
            }
            var managed = instance.GetComponent<PrefabManagerObject>();
            if (managed != null && managed.type != null && pools.ContainsKey(managed.type))
            {
                managed.Release();
            }
            else
            {
                Object.Destroy(instance);
            }
        }

        public static void ReleaseOrDestroy(Component instance)
        {
            if (instance != null)
            {
                ReleaseOrDestroy(instance.gameObject);
            }
        }

        /// <summary>A resource by folder and name (null when there is none).</summary>
        public static T Fetch<T>(string folder, string name) where T : Object
        {
            return Resources.Load<T>(folder + "/" + name);
        }

        private static T As<T>(GameObject instance) where T : Object
        {
            if (instance is T)
            {
                return instance as T;
            }
            return instance.GetComponent(typeof(T)) as T;
        }

        private static Transform PoolRoot()
        {
            if (poolRoot == null)
            {
                var root = new GameObject("PrefabPool");
                Object.DontDestroyOnLoad(root);
                root.SetActive(false);
                poolRoot = root.transform;
            }
            return poolRoot;
        }
    }
}
