/*
 * Sizes the child images TopImage and BottomImage once in Awake so they fill the full-width screen
 * strips below and above the safe area given by SuperThinHeightPatch.
 */
using UnityEngine;
using UnityEngine.UI;

namespace utils
{
    public class OutOfMainArea : MonoBehaviour
    {
        Image TopImage;
        Image BottomImage;
        void Awake()
        {
            TopImage = transform.Find("TopImage").GetComponent<Image>();
            BottomImage = transform.Find("BottomImage").GetComponent<Image>();
            Rect area = SuperThinHeightPatch.SafeArea;

            float bottomHeight = area.position.y;
            // Gap between the safe area's top edge and the screen top, e.g. screen height 2436
            // with area y 102 and height 2202 gives 2436 - 2304 = 132.
            float topHeight = Screen.height - (area.position + area.size).y;
            BottomImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width);
            BottomImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, bottomHeight);

            TopImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width);
            TopImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, topHeight);
        }
    }
}
