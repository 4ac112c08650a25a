/*
 * Base for menu screens: it holds back-navigation state and gives default enter and exit tweens
 * that subclasses override. OnBackClicked fires at most once between an Enter, which resets the
 * guard, and the next back press.
 */
using System;

namespace ui.screens
{
    using UnityEngine;
    using DG.Tweening;
    using services;

    [Serializable]
    public abstract class MenuItem : MonoBehaviour
    {
        protected const float MINIMUM_ACTION_DURATION = 0.1f;
        public event Action OnBackClicked;
        protected bool hasBackCLicked;
        public bool blockBack;
        
        public bool isDestroyed;

        public AppPlace back = AppPlace.Home;
        public AppPlace appPlace;

        /// <summary>
        /// The back sound plays even when back is blocked. Later presses after the first are
        /// swallowed until hasBackCLicked is cleared.
        /// </summary>
        protected virtual void BackClicked()
        {
            SoundsManager.PlaySound(SFX.UI_BACK);
            if(blockBack)
            {
                return;
            }
            if (!hasBackCLicked && this.OnBackClicked != null)
            {
                Debug.Log("On back clicked" + this.gameObject.name);
                this.OnBackClicked();
            }
            hasBackCLicked = true;
        }

        public virtual void FirstInit()
        {
        }

        public virtual void OnDestroy()
        {
            isDestroyed = true;
        }

        public virtual Tween Enter()
        {
            hasBackCLicked = false;
            return DOVirtual.DelayedCall(MINIMUM_ACTION_DURATION, () => { });
        }

        /// <summary>
        /// By default, leaving acts like a back press after MINIMUM_ACTION_DURATION.
        /// </summary>
        public virtual Tween Exit()
        {
            return DOVirtual.DelayedCall(MINIMUM_ACTION_DURATION, BackClicked);
        }
        
        public virtual void OnHiddenByAnotherMenuItem()
        {
            Debug.Log("Hidden by other");
        }

        public virtual void OnReturnToFocus()
        {
            Debug.Log("return to focus");
        }
    }
}
