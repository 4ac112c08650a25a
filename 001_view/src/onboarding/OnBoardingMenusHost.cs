using System;
using controls;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using view.player;

namespace onboarding
{
    /// <summary>
    /// The onboarding host: a character that walks in over a dark shade and tells the step's text in a bubble, sentence by sentence
    /// </summary>
    public class OnBoardingMenusHost : MonoBehaviour
    {
        private const string DEFAULT_SKIN = "koala-80s";
        private const char SENTENCE_SEPARATOR = '|';
        private const float MOVE_DURATION = 0.4f;
        private const float BUBBLE_DURATION = 0.25f;
        private const float AUTO_CLOSE_DELAY = 2.5f;
        private const float OFF_SCREEN_X = 900f;

        public bool reactToClicks = true;
        public bool autoCloseBubble;
        public int sentenceIndex;
        public Action OnCloseBubbleStart;
        public Action OnSentenceSwitch;

        private CharacterControl character;
        private Transform bubble;
        private TMP_Text bubbleText;
        private GameObject tapToContinue;
        private Image shade;
        private Vector3 hostPosition;
        private string[] sentences = new string[0];
        private bool isBubbleOpen;
        private bool isSkinSet;
        private Tween autoCloseTween;

        private void Awake()
        {
            character = transform.Find("Host").GetComponent<CharacterControl>();
            bubble = transform.Find("Bubble");
            bubbleText = bubble.Find("Text").GetComponent<TMP_Text>();
            tapToContinue = bubble.Find("TapToContinue").gameObject;
            shade = transform.Find("Shade").GetComponent<Image>();
            hostPosition = character.transform.localPosition;
            bubble.localScale = Vector3.zero;
        }

        private void Update()
        {
            if (reactToClicks && isBubbleOpen && Input.GetMouseButtonDown(0))
            {
                ShowNextSentence();
            }
        }

        public void SetSkin(string skinId)
        {
            character.Init(Configurations.GetPlayerSkin(skinId), true, true);
            isSkinSet = true;
        }

        /// <summary>
        /// Shows the shade (when showShade) and the host walking in (when showHost)
        /// </summary>
        public Tween Enter(bool showHost = true, bool showShade = true)
        {
            gameObject.SetActive(true);
            Sequence sequence = DOTween.Sequence().SetTarget(this);
            shade.gameObject.SetActive(showShade);
            if (showShade)
            {
                shade.color = new Color(0, 0, 0, 0);
                sequence.Insert(0, shade.DOFade(0.6f, MOVE_DURATION));
            }
            if (showHost)
            {
                sequence.Insert(0, ShowHost());
            }
            return sequence;
        }

        public Tween ShowHost()
        {
            if (!isSkinSet)
            {
                SetSkin(DEFAULT_SKIN);
            }
            character.gameObject.SetActive(true);
            character.transform.localPosition = hostPosition + Vector3.left * OFF_SCREEN_X;
            return character.transform.DOLocalMove(hostPosition, MOVE_DURATION).SetEase(Ease.OutBack).SetTarget(this);
        }

        public Tween HideHost()
        {
            return character.transform.DOLocalMove(hostPosition + Vector3.left * OFF_SCREEN_X, MOVE_DURATION).SetEase(Ease.InBack).SetTarget(this);
        }

        public void HideShade(float duration)
        {
            shade.DOFade(0, duration).SetTarget(this).OnComplete(() => shade.gameObject.SetActive(false));
        }

        public void Exit()
        {
            Sequence sequence = DOTween.Sequence().SetTarget(this);
            sequence.Insert(0, HideHost());
            sequence.Insert(0, shade.DOFade(0, MOVE_DURATION));
            sequence.Insert(0, bubble.DOScale(0, BUBBLE_DURATION));
            sequence.AppendCallback(() => gameObject.SetActive(false));
        }

        public void PlayAnimation(string animationName)
        {
            character.ShowEmote(animationName, false);
        }

        /// <summary>
        /// Opens the bubble with the first sentence of the step's text ('|' separates sentences)
        /// </summary>
        public void ParseAndPlayText(OnboardingStep step, bool showTapToContinue = true)
        {
            sentences = (step.hostText ?? string.Empty).Split(SENTENCE_SEPARATOR);
            sentenceIndex = 0;
            bubbleText.text = sentences[0];
            isBubbleOpen = true;
            bubble.DOScale(1, BUBBLE_DURATION).SetEase(Ease.OutBack).SetTarget(this);
            if (showTapToContinue)
            {
                ShowTapToContinue();
            }
            else
            {
                HideTapToContinue();
            }
            ScheduleAutoClose();
        }

        /// <summary>
        /// Shows the next sentence, or closes the bubble after the last one
        /// </summary>
        public void ShowNextSentence()
        {
            if (sentenceIndex + 1 >= sentences.Length)
            {
                CloseBubble();
                return;
            }

            sentenceIndex++;
            bubbleText.text = sentences[sentenceIndex];
            if (OnSentenceSwitch != null)
            {
                OnSentenceSwitch();
            }
            ScheduleAutoClose();
        }

        public void CloseBubble()
        {
            if (!isBubbleOpen)
            {
                return;
            }
            isBubbleOpen = false;
            if (autoCloseTween != null)
            {
                autoCloseTween.Kill();
            }
            HideTapToContinue();
            // a step's handler is for the bubble it opened
            Action onCloseBubbleStart = OnCloseBubbleStart;
            OnCloseBubbleStart = null;
            if (onCloseBubbleStart != null)
            {
                onCloseBubbleStart();
            }
            bubble.DOScale(0, BUBBLE_DURATION).SetEase(Ease.InBack).SetTarget(this);
        }

        public void ShowTapToContinue()
        {
            tapToContinue.SetActive(true);
        }

        public void HideTapToContinue()
        {
            tapToContinue.SetActive(false);
        }

        private void ScheduleAutoClose()
        {
            if (autoCloseTween != null)
            {
                autoCloseTween.Kill();
            }
            if (autoCloseBubble && sentenceIndex == sentences.Length - 1)
            {
                autoCloseTween = DOVirtual.DelayedCall(AUTO_CLOSE_DELAY, CloseBubble);
            }
        }
    }
}
