using DG.Tweening;
using services;
using UnityEngine;

namespace ui
{
    /// <summary>A tab of the navigation bar: the section it goes to, and its icon growing when selected.</summary>
    public class NavigationUIButton : MonoBehaviour
    {
        private const float SELECTED_SCALE = 1.2f;

        public AppPlace Place { get; private set; }

        private Transform icon;

        public void Init(AppPlace place)
        {
            Place = place;
            icon = transform.Find("Icon");
        }

        public void SetSelection(bool selected, bool animate)
        {
            var scale = selected ? SELECTED_SCALE : 1f;
            icon.DOKill();
            if (animate)
            {
                icon.DOScale(scale, 0.25f).SetEase(Ease.OutBack);
            }
            else
            {
                icon.localScale = Vector3.one * scale;
            }
        }
    }
}
