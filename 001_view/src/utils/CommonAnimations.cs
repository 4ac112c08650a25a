using DG.Tweening;
using UnityEngine;

namespace utils
{
    public static class CommonAnimations
    {
        /// <summary>A short bump of a pressed button.</summary>
        public static Tween DOButtonBump(Transform button)
        {
            button.DOKill(true);
            return button.DOPunchScale(Vector3.one * 0.15f, 0.3f, 6, 0.5f);
        }
    }
}
