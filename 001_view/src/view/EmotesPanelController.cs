/*
 * Drives the emote picker panel. On Start it moves under the CameraUI object, finds its parts and
 * wires the close, mute and emote buttons, cloning one button per configured emote. Clicking an
 * emote raises EmoteSelected with the button's object name and closes the panel. Opening and
 * closing both pass through TogglePanel(bool), which scales the panel with a tween and records the
 * new state only when the tween completes. On opening it then either enables scrolling or arms a 3
 * s auto-close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view
{
    public class EmotesPanelController : MonoBehaviour
    {
        private const string EMOTES_PANEL = "EmotesPanel";
        private const string OPEN_BUTTON_RIGHT = "ButtonRight";
        private const string EMOTES_BUTTONS_CONTAINER = "EmotesPanel/EmoteButtons";
        private const string CLOSE_BUTTON = "EmotesPanel/CloseButton";

        private const float POP_DURATION = .2f;

        private Tween delayedClose;

        public event Action<string> EmoteSelected;
        
        private Button muteOpponentButton;
        private Transform panelTransform;
        private bool isOpen;
        private Transform mutedSprite;
        private Transform unmutedSprite;
        public Action OnMuteClickedCallback;
        private bool isOpponentMuted;
        private ScrollRect scrollRect;
        private List<Button> emoteButtons = new List<Button>();

        void Start()
        {
            // Keeps the world position while reparenting, then resets local scale and position so
            // the panel sits at the parent's origin.
            transform.SetParent(GameObject.Find("CameraUI").transform, true);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;

            panelTransform = transform.Find(EMOTES_PANEL);
            transform.Find(CLOSE_BUTTON).gameObject.GetComponent<Button>().onClick.AddListener(ClosePanel);

            muteOpponentButton = panelTransform.Find("MuteButton").GetComponent<Button>();
            muteOpponentButton.onClick.AddListener(OnMuteClicked);
            mutedSprite = panelTransform.Find("MuteButton/Muted");

            scrollRect = transform.Find(EMOTES_BUTTONS_CONTAINER + "/ScrollView").GetComponent<ScrollRect>();

            SetMuteButtonState();
            RegisterEmoteButtons();
        } 

        /// <summary>
        /// Flips the mute flag, updates the icon, and passes the new state to the right-hand
        /// player's character when one exists.
        /// </summary>
        private void OnMuteClicked()
        {
            Debug.Log("On mute clicked!");
            isOpponentMuted = !isOpponentMuted;
            SetMuteButtonState();

            if (GameUI.PlayerRight.Character != null)
            {
                GameUI.PlayerRight.Character.SetMuteState(isOpponentMuted);
            }
        }

        private void SetMuteButtonState()
        {
            mutedSprite.gameObject.SetActive(isOpponentMuted);
        }

        private void EmoteClicked(Button buttonClicked)
        {
            // The object name serves as the emote id: clones take theirs from config, while scene
            // buttons keep whatever name they were given.
            var emoteId = buttonClicked.gameObject.name;
            Debug.Log(emoteId);
            EmoteSelected?.Invoke(emoteId);
            ClosePanel();
        }

        private void RegisterEmoteButtons()
        {
            var rawButtons = transform.Find(EMOTES_BUTTONS_CONTAINER).gameObject.GetComponentsInChildren<Button>();
            foreach (var but in rawButtons)
            {
                var tempButton = but;
                emoteButtons.Add(but);
                but.onClick.AddListener(() =>
                {
                    EmoteClicked(tempButton);
                });
            }
            // The last scene button is the template, so the container must hold at least one
            // button or this index is out of range.
            var templateButton = rawButtons[rawButtons.Length - 1];

            foreach (EmoteConfigModel emoteConfig in controls.Configurations.general.emotes)
            {
                var newBtn = Instantiate(templateButton, templateButton.transform.parent).GetComponent<Button>();
                newBtn.GetComponentInChildren<TMP_Text>().text = emoteConfig.buttonText;
                newBtn.gameObject.name = emoteConfig.emoteId;
                newBtn.onClick.AddListener(() => {
                    EmoteClicked(newBtn);
                });
                emoteButtons.Add(newBtn);
            }
        }

        private void TogglePanel(bool open)
        {
            //Prevents to double-open from the same side
            if (open != isOpen)
            {
                Vector3 scale = open ? Vector3.one : Vector3.zero;

                // Stops tweens on this transform and kills any pending auto-close, so an earlier
                // close timer cannot fire after a new open.
                DOTween.Kill(transform, false);
                if (delayedClose != null)
                {
                    delayedClose.Kill();
                    delayedClose = null;
                }

                // Scrolling stays off while the panel animates; completion may turn it back on.
                scrollRect.vertical = false;

                // Activated before scaling so a close tween can still play; the object is
                // deactivated only after shrinking ends.
                gameObject.SetActive(true);
                panelTransform
                .DOScale(scale, POP_DURATION)
                .OnComplete(() =>
                {
                    isOpen = open;
                    if (isOpen)
                    {
                        // With 14 or more buttons the list scrolls and stays open; with 13 or
                        // fewer the panel closes itself after 3 s.
                        if (emoteButtons.Count > 13)
                        {
                            scrollRect.vertical = true;
                        }
                        else
                            delayedClose = DOVirtual.DelayedCall(3f, () => ClosePanel())
                                .SetId("ClosePanel");
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                });
            }
        }

        void OnDestroy()
        {
            // Kills the auto-close by its id so it does not call into a destroyed panel.
            DOTween.Kill("ClosePanel");
        }


        public void TogglePanel()
        {
            TogglePanel(!isOpen);
        }

        public void ClosePanel()
        {
            TogglePanel(false);
        }

        public void OpenPanel()
        {
            TogglePanel(true);
        }
    }
}
