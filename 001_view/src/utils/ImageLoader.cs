using System;
using System.Collections.Generic;
using BestHTTP;
using services;
using UnityEngine;
using UnityEngine.UI;

namespace utils
{
    /// <summary>
    /// Shows a picture from the web (user avatars) in the Image or SpriteRenderer of its object; pictures are kept
    /// once loaded. "loaded" is called after each picture that loaded.
    /// </summary>
    public class ImageLoader : MonoBehaviour
    {
        private static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();

        public Action loaded;

        private string currentUrl;

        /// <param name="showDefaultWhileLoading">show the default avatar until the picture is there</param>
        /// <param name="callback">whether the picture loaded</param>
        public void LoadImage(string url, bool showDefaultWhileLoading = true, Action<bool> callback = null)
        {
            currentUrl = url;
            if (string.IsNullOrEmpty(url))
            {
                SetToDefault();
                Done(false, callback);
                return;
            }

            Sprite sprite;
            if (cache.TryGetValue(url, out sprite))
            {
                SetSprite(sprite);
                Done(true, callback);
                return;
            }

            if (showDefaultWhileLoading)
            {
                SetToDefault();
                currentUrl = url;
            }

            new HTTPRequest(new Uri(url), HTTPMethods.Get, (request, response) =>
            {
                if (this == null || currentUrl != url)
                {
                    return;
                }
                if (response == null || !response.IsSuccess)
                {
                    Debug.LogWarningFormat("ImageLoader: could not load {0}", url);
                    Done(false, callback);
                    return;
                }
                var texture = new Texture2D(2, 2);
                texture.LoadImage(response.Data);
                cache[url] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                SetSprite(cache[url]);
                Done(true, callback);
            }).Send();
        }

        public void SetToDefault()
        {
            currentUrl = null;
            SetSprite(SharedSpritesMap.GetSprite("default_avatar"));
        }

        private void SetSprite(Sprite sprite)
        {
            var image = GetComponent<Image>();
            if (image != null)
            {
                image.sprite = sprite;
                return;
            }
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.sprite = sprite;
            }
        }

        private void Done(bool success, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(success);
            }
            if (success && loaded != null)
            {
                loaded();
            }
        }
    }
}
