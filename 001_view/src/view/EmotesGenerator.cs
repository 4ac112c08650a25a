/*
 * Queues emotes and plays them one at a time on a character. Four emote kinds run a Spine
 * animation on the blue or red skeleton chosen in Awake, and every other kind shows a text bubble
 * labelled from the dictionary. ShowEmote enqueues an emote and tries to start it, but the
 * isShowing flag blocks a second start. Each animation's final callback clears the flag and starts
 * the next queued emote, so the queue drains in order without overlap.
 */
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

        /// <summary>
        /// Read once in Awake to pick which skeleton child is shown and animated, so it must be set
        /// before Awake runs, for example in the Inspector.
        /// </summary>
        public bool isBlue = true;

        /// <summary>
        /// Every emote routed to the text bubble needs an entry here, because PlayMessageAnimation
        /// reads it with the indexer, which throws for a missing key.
        /// </summary>
        public Dictionary<EmoteType, string> emoteToTextLabelDictionary = new Dictionary<EmoteType, string>
        {
            {EmoteType.Thumbs,        "Thumbs"},
            {EmoteType.Sad,       "Sad"},
            {EmoteType.Angry,     "Angry"},
            {EmoteType.Laugh,     "Laugh"},
            {EmoteType.LOL,       "LOL"},
            {EmoteType.Hi,        "Hi!"},
            {EmoteType.Thanks,    "Thanks!"},
            {EmoteType.Sorry,     "Sorry!"},
            {EmoteType.WellPlayed,"Well Played!"},
            {EmoteType.Wow,       "Wow!"},
            {EmoteType.Oops,      "Oops..."},
            {EmoteType.Lucky,     "Lucky!"},
            {EmoteType.GoodLuck, "Good luck"},
            {EmoteType.GoodGame, "Good game"},
            {EmoteType.Bye,       "Bye"},
            {EmoteType.Yeah,       "Yeah"},
            {EmoteType.No,       "No"}
        };

        /// <summary>
        /// Full size of the Spine emote after it pops in; it shrinks back to zero when finished.
        /// </summary>
        private Vector3 spineScale = Vector3.one * .25f;

        private Queue<EmoteType> emotesStack = new Queue<EmoteType>();

        /// <summary>
        /// True from dequeue until the running animation's final callback, which keeps emotes from
        /// overlapping.
        /// </summary>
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

            // Only the active skeleton is kept, so every later Spine animation runs on the chosen
            // colour alone.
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
            // Does nothing while an emote plays; the end-of-animation callback calls back here to
            // take the next one.
            if (!isShowing && emotesStack.Count > 0)
            {
                isShowing = true;
                EmoteType emote = emotesStack.Dequeue();

                // These four kinds play Spine animations named after the enum values; all other
                // kinds become text.
                if (emote == EmoteType.Angry ||
                    emote == EmoteType.Sad ||
                    emote == EmoteType.Thumbs ||
                    emote == EmoteType.Laugh)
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

            // The enum's name selects the animation, so the skeleton data needs an animation with
            // exactly that name.
            skeletonAnimation.AnimationName = emoteToShow.ToString();
            skeletonAnimation.Initialize(true);

            // Grows for 0.2 s, holds 1.2 s, then shrinks for 0.2 s, so each Spine emote takes 1.6
            // s before the next one starts.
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
            // The bubble starts at y 0.7 and drops to 0.6 while growing, then rises back to 0.7
            // while shrinking.
            var center = new Vector3(0.0f, 0.7f);
            var end = new Vector3(0.0f, 0.6f);
            

            messageText.text = emoteToTextLabelDictionary[emoteToShow];
            messageTransform.localPosition = center;

            float duration = 0.2f;
            Sequence seq = DOTween.Sequence();
            seq.Insert(0, messageTransform.DOScale(Vector3.one, duration));
            seq.Insert(0, messageTransform.DOLocalMove(end, duration));
            // Shrinking starts at 1 + 1 - 2 * 0.2 = 1.6 s and ends at 1.8 s, so the callback at
            // 2.0 s leaves a 0.2 s gap before the next emote.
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
            // After 10 s, queues ten emotes that play back to back: four Spine emotes at 1.6 s
            // each and six bubbles at 2 s each, about 18.4 s in all.
            DOVirtual.DelayedCall(10f, () =>
            {
                ShowEmote(EmoteType.Thumbs);
                ShowEmote(EmoteType.Sad);
                ShowEmote(EmoteType.Angry);
                ShowEmote(EmoteType.Laugh);
                ShowEmote(EmoteType.GoodLuck);
                ShowEmote(EmoteType.Thanks);
                ShowEmote(EmoteType.GoodGame);
                ShowEmote(EmoteType.WellPlayed);
                ShowEmote(EmoteType.Wow);
                ShowEmote(EmoteType.Oops);
            });
        }
    }
}
