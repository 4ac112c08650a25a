/*
 * Builds a timed ability effect in which a title pops in, a hammer grows and starts animating,
 * particles and a punch on the target slot fire at a fixed time, and both sprites fade.
 * SetHammerHitPosition must run before that callback, since it supplies the slot.
 */
using DG.Tweening;
using services;
using UnityEngine;

namespace view.abilities
{
    public class HammerEffect : AbilityGenericEffect
    {
        private Transform hammerHitPosition;
        private Animator hammerAnimator;
        private SpriteRenderer titleSprite;
        private SlotView targetSlot;

		/// <summary>
		/// Both sprites start at zero scale so the elastic tweens grow them from nothing, and the
		/// animator stays off until a sequence callback enables it.
		/// </summary>
		private void Awake()
		{
            titleSprite = transform.Find("TitleSprite").GetComponent<SpriteRenderer>();
            hammerHitPosition = transform.Find("HammerHitPosition");
            hammerAnimator = hammerHitPosition.Find("HammerAnimation").GetComponent<Animator>();

			titleSprite.transform.localScale = Vector3.zero;
			hammerAnimator.transform.localScale = Vector3.zero;
            hammerAnimator.enabled = false;
        }

		public void SetHammerHitPosition(Vector3 hitPosition, SlotView targetSlot)
        {
            hammerHitPosition.position = hitPosition;
            this.targetSlot = targetSlot;
        }

		public void FlipHammer() {
			// Negative x scale mirrors the hit point and its children.
			hammerHitPosition.localScale = new Vector3(-1, 1, 1);
		}

        public override Sequence GetEffect(bool isLeft, out float time)
        {
            var hammerFx = hammerHitPosition.Find("PS1").GetComponent<ParticleSystem>();

            var seq = DOTween.Sequence().SetTarget(this);

			seq.Append(titleSprite.transform.DOScale(Vector3.one, 0.6f).SetEase(Ease.OutElastic,1f,0.3f));

			// This starts at 0.5 s, overlapping the title's last 0.1 s.
			seq.Insert(0.5f, hammerAnimator.transform.DOScale(Vector3.one, 0.6f).SetEase(Ease.OutElastic,1.2f,0.3f));
			// The sound plays when GetEffect is called, not when the sequence plays.
			SoundsManager.PlaySound(SFX.SFX_HAMMER_EFFECT, 0.5f, 0.9f);
			seq.AppendInterval(0.2f);
			seq.AppendCallback(() =>
			{
				hammerAnimator.enabled = true;
			});
			seq.InsertCallback(1.8f,() =>
			{
				hammerFx.Play();
				targetSlot.Content.DOPunchScale(Vector3.one * -0.2f, 0.3f, 10);
			});          
            seq.AppendInterval(0.3f);
			seq.Append(titleSprite.DOFade(0, 1));
			seq.Join(hammerAnimator.GetComponent<SpriteRenderer>().DOFade(0, 1));
			seq.Insert(seq.Duration() + 3, Hide());

			time = seq.Duration();
            return seq;
        }

        public override Tween Hide()
        {
			HideCalled = true;

			return DOTween.Sequence();
        }
    }
}
