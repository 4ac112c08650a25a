/*
 * Gives avatar images a shared default sprite when they wake, and can rescale a SpriteRenderer
 * avatar so any sprite shows at the default sprite's width.
 */
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace utils
{
    public class AvatarImage : MonoBehaviour
    {
        /// <summary>
        /// Loaded once by the first instance to wake and shared by all instances; defaultSize is
        /// the bounds width of that sprite.
        /// </summary>
        static Sprite defaultSprite;
        static float defaultSize;

        void Awake()
        {
            if (defaultSprite == null)
            {
                defaultSprite = SharedSpritesMap.GetSprite("default_avatar");
                defaultSize = defaultSprite.bounds.size.x;
            }

            var image = GetComponent<Image>();
            if (image != null)
            {
                image.sprite = defaultSprite;
            }
            else
            {
                var sp = GetComponent<SpriteRenderer>();
                if (sp != null)
                {
                    sp.sprite = defaultSprite;
                }
            }
        }

        public void FitToSize()
        {
            // Only SpriteRenderer avatars are resized; a UI Image avatar returns here unchanged.
            if (GetComponent<SpriteRenderer>() == null)
            {
                return;
            }

            var spRenderer = GetComponent<SpriteRenderer>();
            if(spRenderer.sprite == null)
            {
                spRenderer.sprite = SharedSpritesMap.GetSprite("default_avatar");
            }

            var size = transform.localScale.x;
            // Example: defaultSize 2, a sprite 4 wide and a scale of 1 give newSize 0.5, so the
            // sprite draws 2 wide like the default; the position then shifts back by half of that
            // scaled size on x and y.
            var newSize = (defaultSize / spRenderer.sprite.bounds.size.x) * size;
            transform.localScale = Vector3.one * newSize;
            transform.localPosition -= new Vector3(spRenderer.sprite.bounds.size.x * newSize, spRenderer.sprite.bounds.size.y * newSize, 0) * 0.5f;
        }
    }
}
