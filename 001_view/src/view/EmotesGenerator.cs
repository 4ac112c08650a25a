using Match3Engine.Data;
using DG.Tweening;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace view
{
    public class EmotesGenerator : MonoBehaviour
    {
        private const float POP_DURATION = 1f;
        private const float PAUSE_BETWEEN_EMOTES = 1f;

        public bool isBlue = true;

        public Dictionary<EmoteType, string> emoteToTextLabelDictionary = new Dictionary<EmoteType, string>
        {
            {EmoteType.UP,        "Thumbs"},
            {EmoteType.SAD,       "Sad"},
            {EmoteType.ANGRY,     "Angry"},
            {EmoteType.LAUGH,     "Laugh"},
            {EmoteType.LOL,       "LOL"},
            {EmoteType.HI,        "Hi!"},
            {EmoteType.THANKS,    "Thanks!"},
            {EmoteType.SORRY,     "Sorry!"},
            {EmoteType.WELL_PLAYED,"Well Played!"},
            {EmoteType.WOW,       "Wow!"},
            {EmoteType.OOPS,      "Oops..."},
            {EmoteType.LUCKY,     "Lucky!"},
            {EmoteType.GOOD_LUCK, "Good luck"},
            {EmoteType.GOOD_GAME, "Good game"},
            {EmoteType.BYE,       "Bye"},
            {EmoteType.YEAH,       "Yeah"},
            {EmoteType.NO,       "No"}
        };

        private Vector3 spineScale = Vector3.one * .25f;

        private Queue<EmoteType> emotesStack = new Queue<EmoteType>();

        private bool isShowing;

        private SkeletonAnimation skeletonAnimation;

        private Transform messageTransform;
        private Text messageText;

        void Awake()
        {
            var redEmoteObject = transform.Find("EmotesRed").gameObject;
            var blueEmoteObject = transform.Find("EmotesBlue").gameObject;

            messageTransform = transform.Find("TextBubble");
            messageText = messageTransform.gameObject.GetComponentInChildren<Text>();

            redEmoteObject.SetActive(!isBlue);
            blueEmoteObject.SetActive(isBlue);

            skeletonAnimation = isBlue ?
                blueEmoteObject.GetComponent<SkeletonAnimation>() :
                redEmoteObject.GetComponent<SkeletonAnimation>();
        }

        public void ShowEmote(EmoteType emote)
        {
            emotesStack.Enqueue(emote);
            ShowCurrentEmote();
        }

        private void ShowCurrentEmote()
        {
            if (!isShowing && emotesStack.Count > 0)
            {
                isShowing = true;
                EmoteType emote = emotesStack.Dequeue();

                if (emote == EmoteType.ANGRY ||
                    emote == EmoteType.SAD ||
                    emote == EmoteType.UP ||
                    emote == EmoteType.LAUGH)
                {
                    PlaySpineAnimation(emote);
                }
                else
                {
                    PlayMessageAnimation(emote);
                }
            }
        }


        public void PlaySpineAnimation(EmoteType emoteToShow)
        {
            float duration = 0.2f;

            Sequence seq = DOTween.Sequence();

            skeletonAnimation.AnimationName = emoteToShow.ToString();
            skeletonAnimation.Initialize(true);

            seq.Append(
                skeletonAnimation.transform
                .DOScale(spineScale, duration)
            );
            seq.AppendInterval(1.2f);
            seq.Append(
                skeletonAnimation.transform
                .DOScale(Vector3.zero, duration)
            );

            seq.AppendCallback(() =>
            {
                isShowing = false;
                ShowCurrentEmote();
            });
        }

        public void PlayMessageAnimation(EmoteType emoteToShow)
        {
            var center = new Vector3(0.0f, 0.7f);
            var end = new Vector3(0.0f, 0.6f);
            

            messageText.text = emoteToTextLabelDictionary[emoteToShow];
            messageTransform.localPosition = center;

            float duration = 0.2f;
            Sequence seq = DOTween.Sequence();
            seq.Insert(0, messageTransform.DOScale(Vector3.one, duration));
            seq.Insert(0, messageTransform.DOLocalMove(end, duration));
            seq.Insert(POP_DURATION + PAUSE_BETWEEN_EMOTES - (2 * duration), messageTransform.DOScale(Vector3.zero, duration));
            seq.Insert(POP_DURATION + PAUSE_BETWEEN_EMOTES - (2 * duration), messageTransform.DOLocalMove(center, duration));
            seq.InsertCallback(POP_DURATION + PAUSE_BETWEEN_EMOTES, () =>
            {
                isShowing = false;
                ShowCurrentEmote();
            });
        }

        public void TestEmotes()
        {
            DOVirtual.DelayedCall(10f, () =>
            {
                ShowEmote(EmoteType.UP);
                ShowEmote(EmoteType.SAD);
                ShowEmote(EmoteType.ANGRY);
                ShowEmote(EmoteType.LAUGH);
                ShowEmote(EmoteType.GOOD_LUCK);
                ShowEmote(EmoteType.THANKS);
                ShowEmote(EmoteType.GOOD_GAME);
                ShowEmote(EmoteType.WELL_PLAYED);
                ShowEmote(EmoteType.WOW);
                ShowEmote(EmoteType.OOPS);
            });
        }
    }
}
