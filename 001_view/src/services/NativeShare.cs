using System.Collections;
using System.IO;
using UnityEngine;

namespace services
{
    /// <summary>
    /// The device's share sheet for texts, links and screenshots. Without one (desktop), a link is opened instead.
    /// </summary>
    public class NativeShare : Singleton<NativeShare>
    {
        private string ScreenshotPath(string name)
        {
            return Path.Combine(Application.persistentDataPath, name + ".png");
        }

        public void Share(string text, string imagePath = null, string url = null)
        {
            Debug.LogFormat("Share: {0} {1} {2}", text, imagePath, url);
            if (url != null)
            {
                Application.OpenURL(url);
            }
        }

        public void StartCaptureScreenshotCoroutine(string name)
        {
            StartCoroutine(CaptureScreenshot(name));
        }

        public void StartScreenshotShareCoroutine(string name, string url)
        {
            StartCoroutine(ShareScreenshot(name, url));
        }

        private IEnumerator CaptureScreenshot(string name)
        {
            yield return new WaitForEndOfFrame();
            var screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            screenshot.Apply();
            File.WriteAllBytes(ScreenshotPath(name), screenshot.EncodeToPNG());
            Destroy(screenshot);
        }

        private IEnumerator ShareScreenshot(string name, string url)
        {
            var path = ScreenshotPath(name);
            if (!File.Exists(path))
            {
                yield return CaptureScreenshot(name);
            }
            Share(null, path, url);
        }
    }
}
