using DG.Tweening;
using UnityEngine;

namespace ui.screens
{
    /// <summary>
    /// The screen between menus and game. Its children under "Tips" are the tips; one is shown each time,
    /// the one asked for (a tournament round, a newly unlocked studio) or else a random one.
    /// </summary>
    public class TipScreen : MonoBehaviour
    {
        private static string sessionNextTip;
        private static string forcedNextTip;

        /// <summary>Tip to show before each game of this session (null: random tips again).</summary>
        public static void SetSessionNextTip(string tipId)
        {
            sessionNextTip = tipId;
        }

        /// <summary>After a studio unlocks, the next game opens with that studio's tip.</summary>
        public static void CheckForceNextTip(int arenaIndex)
        {
            forcedNextTip = "Arena" + arenaIndex;
        }

        public Sequence ChooseTip()
        {
            var tips = transform.Find("Tips");
            var tipId = forcedNextTip ?? sessionNextTip;
            forcedNextTip = null;

            Transform chosen = null;
            for (int i = 0; i < tips.childCount; i++)
            {
                if (tips.GetChild(i).name == tipId)
                {
                    chosen = tips.GetChild(i);
                }
            }
            if (chosen == null && tips.childCount > 0)
            {
                chosen = tips.GetChild(Random.Range(0, tips.childCount));
            }

            for (int i = 0; i < tips.childCount; i++)
            {
                tips.GetChild(i).gameObject.SetActive(tips.GetChild(i) == chosen);
            }

            var animator = chosen != null ? chosen.GetComponent<TipAnimator>() : null;
            return animator != null ? animator.GetSequence() : DOTween.Sequence();
        }
    }
}
