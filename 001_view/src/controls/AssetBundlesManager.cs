using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace controls
{
    /// <summary>
    /// Loads the assets that the game gets outside its build (special offer templates), one bundle at a time,
    /// and keeps the loaded ones. With DEVELOPMENT_USE_LOCAL_ASSETS the bundles are read from Resources.
    /// </summary>
    public class AssetBundlesManager : Singleton<AssetBundlesManager>
    {
        private readonly Dictionary<string, Object> cached = new Dictionary<string, Object>();
        private readonly Dictionary<string, float> downloading = new Dictionary<string, float>();

        /// <summary>Average progress (0..1) of the bundles being loaded; 1 when nothing is loading.</summary>
        public float AvargeDownloadingProgress()
        {
            return downloading.Count == 0 ? 1f : downloading.Values.Average();
        }

        public void GetAssetAsync<T>(string bundleName, string assetName, Action<T> callback) where T : Object
        {
            var key = bundleName + "/" + assetName;
            Object asset;
            if (cached.TryGetValue(key, out asset))
            {
                callback(asset as T);
                return;
            }
            StartCoroutine(LoadAsset(bundleName, assetName, callback));
        }

        private IEnumerator LoadAsset<T>(string bundleName, string assetName, Action<T> callback) where T : Object
        {
            var key = bundleName + "/" + assetName;
            downloading[key] = 0f;
            yield return null;

            T asset = null;
            if (Configurations.DEVELOPMENT_USE_LOCAL_ASSETS)
            {
                var loaded = Resources.Load<T>(Path.Combine(bundleName, Path.GetFileNameWithoutExtension(assetName)));
                if (loaded != null)
                {
                    asset = Instantiate(loaded);
                    DontDestroyOnLoad(asset);
                }
            }
            downloading.Remove(key);

            if (asset != null)
            {
                cached[key] = asset;
            }
            else
            {
                Debug.LogWarningFormat("AssetBundlesManager: {0} not found", key);
            }
            callback(asset);
        }

        public void ClearCached(string bundleName)
        {
            foreach (var key in cached.Keys.Where(key => key.StartsWith(bundleName + "/")).ToList())
            {
                if (cached[key] != null)
                {
                    Destroy(cached[key]);
                }
                cached.Remove(key);
            }
        }
    }
}
