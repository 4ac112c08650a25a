/*
 * Shows the turns remaining in a match as two rows of lights, one per side, and opens the moves
 * panel of the side whose turn it is. Awake finds both sides' panels, and Init picks the normal or
 * small layout, builds one TurnLight per turn pair and fills the lights. SetTurns then splits the
 * remaining turns between the sides by who moved first. TurnLight wraps one slot, scaling its
 * filled child in and out over the empty image.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace view.player
{
    public class TurnsView : MonoBehaviour
    {
        private int totalTurns;
        private int currentTurnsRemaining; 

        private List<TurnLight> leftTurns;
        private List<TurnLight> rightTurns;

        public MovesPanelView leftMovesPanel;
        public MovesPanelView rightMovesPanel;

        public Transform leftTurnsPanel;
        public Transform rightTurnsPanel;


        const string EMPTY = "turn_empty";
        const string BLUE = "turn_user";
        const string RED = "turn_opponent";

        bool localIsFirst = true;

        void Awake()
        {
            leftTurnsPanel = GameBuilder.PlayerLeft.Find("Podium/Turns/Lights");
            rightTurnsPanel = GameBuilder.PlayerRight.Find("Podium/Turns/Lights");

            leftMovesPanel = GameBuilder.PlayerLeft.Find("Podium/Turns/Panel").GetComponent<MovesPanelView>();
            leftMovesPanel.opponent = false;
            rightMovesPanel = GameBuilder.PlayerRight.Find("Podium/Turns/Panel").GetComponent<MovesPanelView>();
            rightMovesPanel.opponent = true;

            leftTurns = new List<TurnLight>();
            rightTurns = new List<TurnLight>();
        }

        public void Init(int totalTurns, bool isSingleMove, bool localIsFirst)
        {
            this.localIsFirst = localIsFirst;

            this.totalTurns = totalTurns;
            // int.MaxValue never matches a real count, so the first SetTurns is not skipped; the
            // filling call below leaves it unchanged too.
            currentTurnsRemaining = int.MaxValue;

            string singlePath = "Podium/Turns/Lights/Normal";
            string doublePath = "Podium/Turns/Lights/Small";

            GameBuilder.PlayerLeft.Find(singlePath).gameObject.SetActive(isSingleMove);
            GameBuilder.PlayerLeft.Find(doublePath).gameObject.SetActive(!isSingleMove);

            GameBuilder.PlayerRight.Find(singlePath).gameObject.SetActive(isSingleMove);
            GameBuilder.PlayerRight.Find(doublePath).gameObject.SetActive(!isSingleMove);

            // Each side gets one light per pair: 10 turns give five lights t1 to t5 on each side,
            // and an odd 11 also gives five.
            int turnPairs = totalTurns / 2;
            string chosenPath = isSingleMove ? singlePath : doublePath;

            for (int i = 0; i < turnPairs; i++)
            {
                Image img = GameBuilder.PlayerLeft.Find(string.Format(chosenPath + "/t{0}", i + 1)).GetComponent<Image>();
                leftTurns.Add(new TurnLight(img));

                Image ig = GameBuilder.PlayerRight.Find(string.Format(chosenPath + "/t{0}", i + 1)).GetComponent<Image>();
                rightTurns.Add(new TurnLight(ig));
            }

            // Hides the unused slots up to t6; with 10 turns only t6 is hidden on each side.
            for (int i = leftTurns.Count; i < 6; i++)
            {
                GameBuilder.PlayerLeft.Find(string.Format(chosenPath + "/t{0}", i + 1)).gameObject.SetActive(false);
                GameBuilder.PlayerRight.Find(string.Format(chosenPath + "/t{0}", i + 1)).gameObject.SetActive(false);
            }

            // Below 12 turns the left player's normal row moves 0.25 units right and the right
            // player's moves 0.25 units left.
            if (totalTurns < 12)
            {
                GameBuilder.PlayerLeft.Find(singlePath).position += Vector3.right * 0.25f;
                GameBuilder.PlayerRight.Find(singlePath).position += Vector3.left * 0.25f;
            }

            SetTurns(totalTurns, true);
        }

        public void SetTurns(int turnsLeft, bool justFillTurns = false)
        {
            // Repeats of the last recorded count are ignored; justFillTurns calls neither record
            // the count nor open or close panels.
            if (this.currentTurnsRemaining == turnsLeft) return; 

            if (justFillTurns == false) 
                this.currentTurnsRemaining = turnsLeft; 

            int turnPairs = turnsLeft / 2;
            int firstBonus = localIsFirst ? 0 : 1;

            // When localIsFirst the left side gets the rounded-down half, otherwise the right
            // does: with localIsFirst and 7 turns left, turnPairs is 3, so left shows 3 lights and
            // right 4.
            int leftLights = localIsFirst ? turnPairs : turnsLeft - turnPairs;
            int rightLights = !localIsFirst ? turnPairs : turnsLeft - turnPairs;

            // Abs keeps the remainder at 0 or 1, since C# gives -1 % 2 as -1. With localIsFirst, 6
            // turns left gives 0, so the left side bounces and opens its panel; 7 gives 1, so the
            // right does.
            bool leftIsBouncing = Mathf.Abs(turnsLeft) % 2 == firstBonus;

            SetLights(leftTurns, BLUE, leftLights, leftIsBouncing);
            SetLights(rightTurns, RED, rightLights, !leftIsBouncing);

            // Show / hide the panels
            if (justFillTurns)
                return;

            if (leftIsBouncing)
            {
                leftMovesPanel.Open(leftLights);
                rightMovesPanel.Close();
            }
            else
            {
                rightMovesPanel.Open(rightLights);
                leftMovesPanel.Close();
            }
        }

        public void ClosePanels()
        {
            rightMovesPanel.Close();
            leftMovesPanel.Close();
        }

        public void ShowMoves(bool isLeft) { }

        public void CloseMovesPanels()
        {
            leftMovesPanel.Close();
            rightMovesPanel.Close();
        }

        public void ToggleMovesPanel(bool hide)
        {
            leftMovesPanel.Hide = hide;
            rightMovesPanel.Hide = hide;
        }

        public void SetMoves(bool left, int moves)
        {
            MovesPanelView panel = left ? leftMovesPanel : rightMovesPanel;
            panel.SetMoves(moves);
        }

        public void SetEndGame() { }

        void SetLights(List<TurnLight> images, string onString, int count, bool bounce)
        {
            // Walks every slot built by Init, lighting those below count instantly and bouncing
            // the last lit one; count 3 lights slots 0 to 2 and bounces slot 2.
            for (int i = 0; i < totalTurns / 2; i++)
            {
                bool toggleOn = i < count;
                bool bounceIt = (count > 0 && bounce && i == count - 1);

                images[i].Toggle(toggleOn, true);

                if (bounceIt)
                    images[i].Bounce();
            }
        }


        #region Test animation 
        /// <summary>
        /// t and animateLeft are copied per iteration so each callback keeps its own values; every
        /// 2 seconds the count drops from 12 towards 0 and the side alternates.
        /// </summary>
        void TestCountDown()
        {
            int turnsLeft = 12;

            Sequence sequence = DOTween.Sequence();

            for (int i = 0; i <= 12; i++)
            {
                int t = turnsLeft - i;
                float f = i * 2;
                bool animateLeft = i % 2 == 0;

                sequence.InsertCallback(f, delegate { SetTurns(t); });
                sequence.InsertCallback(f + 0.5f, delegate { SetMoves(animateLeft, 1); });
                sequence.InsertCallback(f + 1, delegate { SetMoves(animateLeft, 0); });
            }
        }
        #endregion

        class TurnLight
        {
            Tween tween;

            const float SCALE_DURATION = .5f;
            public Image empty;
            public Transform full;
            bool isOn;

            public TurnLight(Image baseImage)
            {
                empty = baseImage;

                // The filled child starts hidden at zero scale, matching isOn starting false.
                full = baseImage.transform.Find("On");
                full.gameObject.SetActive(false);
                full.localScale = Vector3.zero;
            }

            public void Toggle(bool on, bool instant = false)
            {
                float duration = instant ? 0f : SCALE_DURATION;

                if (on == isOn)
                    return;

                // Killing with completion runs the old tween's OnComplete first, so a reversed
                // toggle starts from a settled state.
                if (tween != null)
                    tween.Kill(true);

                if (on)
                {
                    full.gameObject.SetActive(true);
                    // The empty image is disabled only once the fill has fully grown, and
                    // re-enabled at once when shrinking starts, so the slot is never left with
                    // neither image.
                    tween = full.DOScale(1f, duration).OnComplete(delegate { empty.enabled = false; });
                }
                else
                {
                    empty.enabled = true;
                    tween = full.DOScale(0f, duration).OnComplete(delegate { full.gameObject.SetActive(false); });
                }

                isOn = on;
            }

            public void SetActive(bool val)
            {
                full.parent.gameObject.SetActive(val);
            }

            public void Bounce()
            {
                // Grows the fill to 1.5 and back to 1 over 0.4 seconds; this sequence is not
                // stored in tween, so Toggle does not kill it.
                Sequence sequence = DOTween.Sequence();

                sequence.Append(full.DOScale(1.5f, 0.2f).SetEase(Ease.OutCirc));
                sequence.Append(full.DOScale(1, 0.2f).SetEase(Ease.InCirc));
            }
        }
    }
}
