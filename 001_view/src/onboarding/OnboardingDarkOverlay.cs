using System.Collections.Generic;
using Match3Engine.Data;
using SoftMasking;
using UnityEngine;
using view.effects;

namespace onboarding
{
    /// <summary>
    /// Dark overlay of the tutorial games, with holes over the board cells and UI parts being explained
    /// </summary>
    public class OnboardingDarkOverlay : MonoBehaviour
    {
        public SoftMask leftScoreMask;
        public SoftMask rightScoreMask;
        public SoftMask leftMovesPanelMask;
        public SoftMask rightMovesPanelMask;
        public BoardHighlight boardHighlight;

        public void Init()
        {
            leftScoreMask = transform.Find("LeftScoreMask").GetComponent<SoftMask>();
            rightScoreMask = transform.Find("RightScoreMask").GetComponent<SoftMask>();
            leftMovesPanelMask = transform.Find("LeftMovesPanelMask").GetComponent<SoftMask>();
            rightMovesPanelMask = transform.Find("RightMovesPanelMask").GetComponent<SoftMask>();
            boardHighlight = transform.Find("BoardHighlight").GetComponent<BoardHighlight>();
            transform.SetParent(view.GameBuilder.targetTransform);
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Shows the overlay with only the given cells (if any) left bright
        /// </summary>
        public void Show(bool showBoard, List<Point> highlightedCells = null)
        {
            gameObject.SetActive(true);
            leftScoreMask.enabled = rightScoreMask.enabled = false;
            leftMovesPanelMask.enabled = rightMovesPanelMask.enabled = false;
            boardHighlight.gameObject.SetActive(showBoard);
            if (showBoard)
            {
                boardHighlight.Highlight(highlightedCells);
            }
        }

        public void Hide()
        {
            boardHighlight.HideBoardHighlight();
            gameObject.SetActive(false);
        }
    }
}
