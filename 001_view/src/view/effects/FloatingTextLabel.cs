/*
 * Shows one floating two-line text at a time over a coloured background by playing the
 * TurnTextInOut animation. The object's active state serves as the busy flag: a Show that arrives
 * while it is active is queued. OnAnimationEnd hides the object and shows the next queued item, so
 * queued texts play in order. Clear drops waiting texts but leaves the current one running.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using controls;
using models;
using UnityEngine;
using UnityEngine.UI;
using utils;
using services;
using TMPro;
// using core.models.vo;
// using core.signal;
// using game.models;
// using signals;

namespace view.effects
{
    public class FloatingTextLabel : MonoBehaviour
    {
        /// <summary>
        /// Holds a copy of a queued Show call's arguments.
        /// </summary>
        class FloatingTextData
        {
            public bool isUser;
            public string textSmall;
            public string textLarge;
            public float speed;

        };

        private Queue<FloatingTextData> queue;

        private Text smallText, largeText;
        private Image background;
        private CanvasGroup canvasGroup;
        private new Animation animation;

        private void Awake ()
        {
            queue = new Queue<FloatingTextData>();

            smallText = transform.Find("smallText").GetComponent<Text>();
            largeText = transform.Find("largeText").GetComponent<Text>();
            background = transform.Find("background").GetComponent<Image>();
            canvasGroup = GetComponent<CanvasGroup>();
            animation = GetComponent<Animation>();
            // The label starts inactive, so the first Show plays at once instead of being queued.
            gameObject.SetActive(false);
        }

        public void Show(bool isUser, string textSmall, string textLarge, float speed = 1f)
        {
            // if its active, queue the effect
            if ( gameObject.activeSelf == true )
            {
                queue.Enqueue( new FloatingTextData
                {
                    isUser = isUser,
                    textSmall = textSmall,
                    textLarge = textLarge,
                    speed = speed,
                });
                return;
            }

            gameObject.SetActive(true);

			int textColor, outlineColor;
			// isUser chooses between two text and outline colour pairs.
			if (isUser)
			{
				textColor		= 0x6176F6;
				outlineColor	= 0x10207F;
			}
			else
			{	
				textColor		= 0xEB4513;
				outlineColor	= 0x4A1100;
			}

			Color col1 = Helpers.FromHexRGB(textColor);
			Color col2 = Helpers.FromHexRGB(outlineColor);
			Color bkg = col1;
			// The background uses the text colour at 70% alpha.
			bkg.a = 0.7f;
			
			smallText.text = textSmall;
			smallText.color = col1;
			smallText.transform.GetComponent<Outline>().effectColor = col2;

			largeText.text = textLarge;
			largeText.color = col1;
			largeText.transform.GetComponent<Outline>().effectColor = col2;

			background.color = bkg;

            string animationName = "TurnTextInOut";
            // Speed scales playback; for example, 2 plays the animation twice as fast.
            animation[animationName].speed = speed;
            animation.Play(animationName);
        }

        private void OnAnimationEnd()
        {
            gameObject.SetActive(false);

            // if we have queue items, show them
            if ( queue.Count > 0 )
            {
                FloatingTextData data = queue.Dequeue();
                // The object was just deactivated, so this Show plays the dequeued item instead of
                // queueing it again.
                Show(data.isUser, data.textSmall, data.textLarge, data.speed);
            }
        }

        public void Clear()
        {
            // Only waiting texts are dropped; the one on screen finishes normally.
            queue.Clear();
        }
    }
}
