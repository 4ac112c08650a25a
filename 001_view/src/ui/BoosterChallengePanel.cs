/*
 * Forwards this panel's loading-indicator show and hide calls to the shared booster challenge
 * popup.
 */
using ui.boosterChallenge;

namespace ui
{
    public class BoosterChallengePanel : UIPanel
    {
        protected override void ShowLoading()
        {
            PopupBoosterChallenge.Instance.ShowLoading();
        }

        protected override void HideLoading()
        {
            PopupBoosterChallenge.Instance.HideLoading();
        }
    }
}
