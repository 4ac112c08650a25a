/*
 * Shows either the Phone or the Tablet child splash on wake, choosing by screen aspect ratio, and
 * hides the other.
 */
using UnityEngine;

namespace view {
    public class SplashScreenChooser : MonoBehaviour
    {
        private void Awake() {
            #pragma warning disable 0618
            float tabletAspectRatio = 10.0f / 16.0f;
            float aspectRatio = (float)Screen.width / (float)Screen.height;

            // A 1080x1920 screen gives 0.5625, below 0.625, so the Phone splash shows.
            bool needTabletSplash = aspectRatio > tabletAspectRatio;

            transform.Find("Phone").gameObject.SetActive(!needTabletSplash);
            transform.Find("Tablet").gameObject.SetActive(needTabletSplash);
        }
    }
}
