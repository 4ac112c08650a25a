using DG.Tweening;
using UnityEngine;
using view.effects;

namespace view.abilities
{
    /// <summary>
    /// Base of the ability effects that stay on the board while the ability is active (hidden when it ends)
    /// </summary>
    public class AbilityGenericEffect : MonoBehaviour
    {
        protected const float HIDE_DURATION = 0.3f;

        public bool HideCalled;

        /// <summary>
        /// Shows the ability's label
        /// </summary>
        public virtual Sequence GetEffect(bool isLeft, out float time)
        {
            ShinyLabelEffect shiny = GetComponent<ShinyLabelEffect>();
            shiny.transform.SetParent(transform);
            Sequence sequence = shiny.Init(null, 0.7f);
            time = sequence.Duration();
            return sequence;
        }

        public virtual Tween Hide()
        {
            HideCalled = true;
            Sequence sequence = DOTween.Sequence().SetTarget(this);
            sequence.Append(transform.DOScale(Vector3.zero, HIDE_DURATION).SetEase(Ease.InBack));
            sequence.AppendCallback(() => Destroy(gameObject));
            return sequence;
        }
    }
}
