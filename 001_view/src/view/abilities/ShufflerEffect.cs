using DG.Tweening;
using services;

namespace view.abilities
{
    public class ShufflerEffect : AbilityGenericEffect
    {
        public override Sequence GetEffect(bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(isLeft, out time);
            sequence.InsertCallback(0f, () => SoundsManager.PlaySound(SFX.SFX_SHUFFLE_EFFECT, 0f, 0.9f));
            sequence.AppendCallback(() => Destroy(gameObject, 1f));
            return sequence;
        }
    }
}
