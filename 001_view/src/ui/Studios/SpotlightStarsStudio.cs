/*
 * Extends StudioSetItem with four small spotlights under LightsHolder. They swing along with the
 * two main lamps when AnimateLamps runs and turn grey or white together with TurnLights. Awake
 * runs the base lookup first and then finds the four extra transforms.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// Set item version with four additional small spotlights

namespace ui.Studios
{
    public class SpotlightStarsStudio : StudioSetItem
    {
        private Transform smallSpot1Left;
        private Transform smallSpot2Left;
        private Transform smallSpot1Right;
        private Transform smallSpot2Right;

        protected override void Awake()
        {
            base.Awake();

            this.smallSpot1Left = transform.Find("LightsHolder/SmallSpot1Left");
            this.smallSpot2Left = transform.Find("LightsHolder/SmallSpot2Left");
            this.smallSpot1Right = transform.Find("LightsHolder/SmallSpot1Right");
            this.smallSpot2Right = transform.Find("LightsHolder/SmallSpot2Right");
        }

        public override void AnimateLamps()
        {
            base.AnimateLamps();

            // SetRelative turns each spot by 45 degrees from its starting rotation, unlike the
            // base lamps, which go to an absolute angle. Delays of 0.1 to 0.5 seconds stagger all
            // six swings, and every tween targets this component so one Kill stops them all.
            smallSpot1Left.DORotate(new Vector3(0, 0, -45), 4.0f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(0.1f).SetTarget(this);
            smallSpot2Left.DORotate(new Vector3(0, 0, -45), 4.0f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(0.2f).SetTarget(this);
            smallSpot1Right.DORotate(new Vector3(0, 0, 45), 4.0f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(0.4f).SetTarget(this);
            smallSpot2Right.DORotate(new Vector3(0, 0, 45), 4.0f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(0.5f).SetTarget(this);
        }

        public override void TurnLights(bool on, float? color = null)
        {
            base.TurnLights(on, color);

            // The small spots only change their image color; unlike the main lamps, they have no
            // light glow to fade.
            var lightTrans = new Transform[] { smallSpot1Left, smallSpot2Left, smallSpot1Right, smallSpot2Right };
            foreach(var spot in lightTrans)
            {
                var lampImg = spot.GetComponent<Image>();
                lampImg.color = on ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
            }
        }
    }
}
