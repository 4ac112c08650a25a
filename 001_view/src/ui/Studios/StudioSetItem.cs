/*
 * Drives one studio card: Awake finds the lamps, sign, progress bar, main image and an optional
 * season rewards button through child paths, and hides the button. Init fills in the sign from the
 * studio index and trophy config. For configs with a master-league season reward, it also attaches
 * a Countdown whose ticks replace the sign text with the time left, and it creates a master-league
 * logo when a LogoPosition child exists. TurnLights lights or dims the images, lamps and logo
 * together. Awake has to run before Init, which reads sign and seasonRewardsButton.
 */
using System;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using controls;
using utils;

namespace ui.Studios
{
    public class StudioSetItem : MonoBehaviour
    {
        [SerializeField] public Sprite playButtonSprite;
        public Transform leftLamp, rightLamp, sign;
        public Image mainImage;
        GenericProgressBar progressBar;
        private TMP_Text signText;
        private Button seasonRewardsButton;
        /// <summary>
        /// Set by EnableRewardsInfo. The listener added in Awake reads it only at click time, so it
        /// can be assigned later.
        /// </summary>
        Action OnSeasonRewardsClicked;
        MasterLeagueRankLogos masterLeagueLogo;

        protected virtual void Awake()
        {
            leftLamp = transform.Find("LightsHolder/LeftLamp");
            rightLamp = transform.Find("LightsHolder/RightLamp");
            sign = transform.Find("LightsHolder/Sign");
            progressBar = GetComponentInChildren<GenericProgressBar>();
            if (transform.Find("MainImage") != null)
            {
                mainImage = transform.Find("MainImage").GetComponent<Image>();
            }

            if (transform.Find("SeasonRewardsButton") != null)
            {
                seasonRewardsButton = transform.Find("SeasonRewardsButton").GetComponent<Button>();
                // The button stays hidden until EnableRewardsInfo shows it.
                seasonRewardsButton.gameObject.SetActive(false);
                seasonRewardsButton.onClick.AddListener(() =>
                {
                    OnSeasonRewardsClicked?.Invoke();
                });
            }
        }

        public virtual void AnimateLamps()
        {
            // Each lamp swings forever, yoyo-style, with 4 s per direction. The right lamp starts
            // 0.3 s later so the two don't move in step. SetTarget(this) ties the tweens to this
            // component.
            leftLamp.DORotate(new Vector3(0, 0, -45), 4).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetTarget(this);
            rightLamp.DORotate(new Vector3(0, 0, 45), 4).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(0.3f).SetTarget(this);
        }

        public void Init(int studioIndex, ArenaTrophiesConfig trophyConfig, bool allStudiosView = false)
        {
            // The sign needs a SignText child.
            signText = sign.Find("SignText").GetComponent<TMP_Text>();
            if (sign != null)
            {
                // Index 0 gets a fixed "academy" label and no trophy range.
                if (studioIndex == 0)
                {
                    signText.text = "academy";
                }
                else
                {
                    var trophiesRangeText = sign.Find("TrophiesText").GetComponent<TMP_Text>();
                    var config = controls.Configurations.GetArenaById(trophyConfig.arenaId);
                    if(trophyConfig.masterLeagueSeasonReward != null)
                    {
                        signText.text = config.name;
                        var c = GetComponent<Countdown>();
                        if (c == null)
                            c = gameObject.AddComponent<Countdown>();
                        // The handler is removed before it is added, so calling Init again leaves
                        // one subscription instead of two.
                        c.onCountdownUpdate-=OnCountdownUpdate;
                        c.onCountdownUpdate+=OnCountdownUpdate;
                        c.StartCountdown(Configurations.general.GetCurrentMasterSeason().endTime, false);
                    }
                    else
                    {
                        signText.text = "studio " + studioIndex;
                    }
                    // In the all-studios view a master-league card shows an open range such as
                    // "3000+", and its rewards button is labelled. Other cards show min-max, such
                    // as "400-799".
                    if(trophyConfig.masterLeagueSeasonReward!=null && allStudiosView)
                    {
                        trophiesRangeText.text = string.Format("<sprite name=trophy>{0}+", trophyConfig.minTrophies);
                        seasonRewardsButton.GetComponentInChildren<TMP_Text>().text = config.name + " Rewards";
                    }
                    else
                    {
                        trophiesRangeText.text = string.Format("<sprite name=trophy>{0}-{1}", trophyConfig.minTrophies, trophyConfig.maxTrophies);
                    }
                }
            }

            if (progressBar != null)
            {
                // The bar takes max first, then min.
                progressBar.Init(trophyConfig.maxTrophies, trophyConfig.minTrophies);
            }

            var masterLogoLocation = transform.Find("LogoPosition");
            if (masterLogoLocation != null)
            {
                // The logo is kept so TurnLights can light or dim it with the card.
                masterLeagueLogo = MasterLeagueRankLogos.CreateMasterLeagueLogo(trophyConfig.arenaId, masterLogoLocation);
            }
        }

        public void SetLogoScale(float newScale)
        {
            // Scaling the LogoPosition holder also scales the logo created under it.
            var masterLogoLocation = transform.Find("LogoPosition");
            if (masterLogoLocation != null)
            {
                masterLogoLocation.localScale = newScale * Vector3.one;
            }
        }

        private void OnCountdownUpdate(int time, string timeText)
        {
            // Each tick overwrites the arena name that Init put on the sign.
            signText.text = "Season ends in " + utils.Helpers.SecondsToTimerString4(time);
        }

        public void EnableRewardsInfo(Action rewardsClickCallback)
        {
            if (seasonRewardsButton != null)
            {
                seasonRewardsButton.gameObject.SetActive(true);
                OnSeasonRewardsClicked = rewardsClickCallback;
            }
        }

        public void UpdateProgressBar(int newAmount)
        {
            if (progressBar != null)
            {
                progressBar.UpdateBar(newAmount);
            }
        }

        public void SetProgressBarFillAmount(float percent)
        {
            if (progressBar != null)
            {
                progressBar.SetFillAmount(percent);
            }
        }

        public virtual void TurnLights(bool on, float? color = null)
        {
            // An explicit grey level wins; otherwise 1 when on and 0.3 when off. Example:
            // TurnLights(true, 0.6f) greys the images to 0.6 while the lamps still light up.
            var col = color == null ? (on ? 1f : 0.3f) : color.Value;
            if (mainImage != null)
            {
                // Passing true includes inactive child images, so hidden ones match when they are
                // shown later.
                var _images = mainImage.GetComponentsInChildren<Image>(true);

                foreach (var img in _images)
                {
                    img.color = new Color(col, col, col, 1);
                }
            }

            // A zero-duration fade sets the light alpha straight to 0.2 when on or 0 when off.
            leftLamp.Find("LeftLight").GetComponent<Image>().DOFade(on ? 0.2f : 0f, 0);
            rightLamp.Find("RightLight").GetComponent<Image>().DOFade(on ? 0.2f : 0f, 0);

            leftLamp.GetComponent<Image>().color = on ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
            rightLamp.GetComponent<Image>().color = on ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);

            if(masterLeagueLogo!=null)
            {
                masterLeagueLogo.TurnLights(on);
            }
        }

        public void DarkenSign()
        {
            sign.GetComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f, 1);
            var text = sign.GetComponentInChildren<TextMeshProUGUI>();
            // Each channel is scaled by 0.3 and alpha stays 1. Repeated calls keep darkening, for
            // example 1 → 0.3 → 0.09.
            text.color = new Color(text.color.r * 0.3f, text.color.g * 0.3f, text.color.b * 0.3f, 1);
            // The text goes back to the font asset's default material.
            text.fontSharedMaterial = text.font.material;
        }
    }
}
