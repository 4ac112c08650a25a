/*
 * On Awake, sizes an Image to its sprite's size in pixels and then scales it uniformly to cover
 * both the full-screen width and the parent's height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace view
{
    public class FitScreen : MonoBehaviour
    {
        void Awake()
        {
            SetSize();
        }

        void SetSize()
        {
            var image = GetComponent<Image>();
            RectTransform rt = GetComponent<RectTransform>();
            // Sprite bounds are in world units; the factor 100 converts them to pixels at 100
            // pixels per unit.
            var width = image.sprite.bounds.size.x * 100;
            var height = image.sprite.bounds.size.y * 100;

            var scaleFootball = utils.SuperThinHeightPatch.GetFullScreenSize().x / width;
            var scaleParent = transform.parent.GetComponent<RectTransform>().rect.height / height;
            // Taking the larger factor keeps either dimension from falling short, at the cost of
            // overflow in the other.
            var scale = scaleFootball > scaleParent ? scaleFootball : scaleParent;

            rt.sizeDelta = new Vector2(width, height);

            rt.transform.localScale = new Vector3(scale, scale, 1);
        }
    }
}
