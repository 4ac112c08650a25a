/*
 * Runs the end-of-season popup for the master league in two animated phases, then claims the
 * rewards. Init takes the season-end message, fills the rewards panel, logo and optional rank, and
 * resets the elements to their hidden start state. Init must run before Enter, because Enter fades
 * the popup in and then calls ShowResults, which reads the message and the timing objects that
 * Init creates. ShowResults also starts ShowLights. The continue button runs ShowPrizes, which
 * moves the results aside, counts trophies toward the next-season value while rewards appear one
 * by one, and then reveals the collect and share buttons.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Match3Engine.Models;
using utils;
using network;
using services;
using view.effects;
using view.chests;
using Match3Engine;

namespace ui.screens
{
    public class PopupMasterLeagueSeasonEnd : PopupItem
    {
        /// <summary>
        /// The same file name is used both to capture the screenshot and to share it, so Share
        /// sends whichever capture was taken most recently.
        /// </summary>
        const string screenshotName = "screenshot";

        Transform titleContainer;
        Transform masterLeagueTitle, seasonTitle;
        Transform rewardsTitle;
        SpecialEventRewardsPanel rewardsPanel;
        Transform rewardsPanelContent;
        Transform logoContainer;
        /// <summary>
        /// Editor layout positions are recorded in Awake, because ShowPrizes moves these containers
        /// and InitSequence puts them back.
        /// </summary>
        Vector3 logoContainerLayoutPosition;
        Image logoImage;
        Transform trophiesContainer;
        Vector3 trophiesContainerLayoutPosition;
        Transform rankContainer;
        Vector3 rankContainerLayoutPosition;
        TMP_Text trophiesText, trophiesNextSeasonText;
        CanvasGroup mainCanvasGroup;

        /// <summary>
        /// This is set by Init and read by the sequences, by the trophy countdown and by
        /// ClaimSeasonChest, so none of those may run before Init.
        /// </summary>
        PendingSeasonEndMessage seasonEndMessage;

        Button continueButton, collectButton, shareButton;
        /// <summary>
        /// This is the share button's scale as set in the prefab; InitSequence sets the scale to
        /// zero, and both sequences grow the button back to this value rather than to one.
        /// </summary>
        Vector3 shareButtonScale;

        Image centerLight, mainLeftLight, mainRightLight, passLeftLight, passRightLight;
        /// <summary>
        /// These are the starting colours of the four side lights, captured once in Awake.
        /// ShowPrizes fades some of them out, so InitSequence restores them from here. The centre
        /// light is not stored; its alpha is reset on its own.
        /// </summary>
        Dictionary<Image, Color> lightColors = new Dictionary<Image, Color>();

        /// <summary>
        /// Each object holds named TweenParams entries (start, duration, value, ease) for one
        /// phase. They are loaded from prefabs in InitSequence, so timing changes are made in data
        /// rather than here.
        /// </summary>
        AnimationSequenceParams resultsSequenceParams,
                                prizesSequenceParams,
                                lightsSequenceParams;

        #region trophyPS

        // array params: [0] = side PS, [1] = side PS start time
        static float[][] trophyPSParams = new float[][] {
            new float[] { 170, 0.3f },
            new float[] { 200, 0.3f },
            new float[] { 222, 0.45f },
        };

        #endregion


        /// <summary>
        /// Builds the rewards panel and caches the child transforms by path. It also wires the
        /// buttons and records the layout positions and light colours. Everything here happens
        /// once, before Init, and Init and InitSequence depend on it all.
        /// </summary>
        void Awake()
        {
            appPlace = AppPlace.PopupMasterLeagueStudioRewards;

            mainCanvasGroup = GetComponent<CanvasGroup>();
            isExitBackdrop = false;

            // reward panel
            rewardsPanel = PrefabManager.InstantiatePrefab<SpecialEventRewardsPanel>(PrefabTypes.MasterLeague.SpecialEventRewardsPanel);
            // SetParent keeps the world position by default, so the scale and local position are
            // reset afterwards to seat the panel at the origin of the content.
            rewardsPanel.transform.SetParent(content);
            rewardsPanel.transform.localScale = Vector3.one;
            rewardsPanel.transform.localPosition = Vector3.zero;
            // The Content child's VerticalLayoutGroup is switched on in InitSequence and off in
            // ShowPrizes. The relative row moves there only hold while the layout is not
            // recomputing positions.
            rewardsPanelContent = rewardsPanel.transform.Find("Content");

            // cache components
            titleContainer = content.Find("Title");
            masterLeagueTitle = titleContainer.Find("MasterLeagueTitle");
            seasonTitle = titleContainer.Find("SeasonResultsTitle");

            rewardsTitle = content.Find("RewardsTitle");

            trophiesContainer = content.Find("Trophies");
            trophiesText = trophiesContainer.Find("Text").GetComponent<TMP_Text>();
            trophiesNextSeasonText = trophiesContainer.Find("NextSeasonText").GetComponent<TMP_Text>();

            logoContainer = content.Find("LogoContainer");
            rankContainer = content.Find("RankContainer");

            centerLight = content.Find("Lights/Center").GetComponent<Image>();
            mainLeftLight = content.Find("Lights/MainLeft").GetComponent<Image>();
            mainRightLight = content.Find("Lights/MainRight").GetComponent<Image>();
            passLeftLight = content.Find("Lights/PassLeft").GetComponent<Image>();
            passRightLight = content.Find("Lights/PassRight").GetComponent<Image>();

            // buttons
            continueButton = content.Find("ContinueButton").GetComponent<Button>();
            // The continue button advances to the prize phase, the collect button claims the
            // rewards, and the share button shares the captured screenshot.
            continueButton.onClick.AddListener(ShowPrizes);

            collectButton = content.Find("CollectButton").GetComponent<Button>();
            collectButton.onClick.AddListener(ClaimSeasonChest);

            shareButton = content.Find("ShareButton").GetComponent<Button>();
            // The scale is read before anything sets it to zero, so later sequences have a real
            // target size to grow back to.
            shareButtonScale = shareButton.transform.localScale;
            shareButton.onClick.AddListener(Share);

            // store container layout position
            logoContainerLayoutPosition = logoContainer.localPosition;
            trophiesContainerLayoutPosition = trophiesContainer.localPosition;
            rankContainerLayoutPosition = rankContainer.localPosition;

            // light init
            Image[] lights = new Image[] { mainLeftLight, mainRightLight, passLeftLight, passRightLight };
            foreach(var light in lights)
            {
                lightColors[light] = light.color;
            }
        }

        /// <summary>
        /// Keeps the message, fills the rewards, places the logo and optional rank, and then resets
        /// the animation start state. Calling it again creates another rank object and another set
        /// of sequence-parameter objects.
        /// </summary>
        public void Init(PendingSeasonEndMessage seasonEndMessage)
        {
            this.seasonEndMessage = seasonEndMessage;

            // rewards
            rewardsPanel.Init(seasonEndMessage.rewards, false);

            // rearrange
            collectButton.transform.SetParent(rewardsPanel.transform.Find("Content"));
            collectButton.transform.localScale = Vector3.one;

            rewardsTitle.SetParent(rewardsPanel.transform.Find("Content"));
            // Sibling index 0 puts the rewards title above every reward row in the vertical
            // layout.
            rewardsTitle.SetSiblingIndex(0);
            rewardsTitle.localScale = Vector3.one;

            // title
            content.Find("Title/SeasonResultsTitle").GetComponent<TMP_Text>().text = seasonEndMessage.seasonName + " Results";

            // master league logo
            MasterLeagueRankLogos.CreateMasterLeagueLogo(seasonEndMessage.finalStudioId, logoContainer);
            // This is the first Image under the logo container, found after CreateMasterLeagueLogo
            // has built the logo there.
            logoImage = logoContainer.GetComponentInChildren<Image>();

            // rank
            if (seasonEndMessage.seasonRank != 0)
            {
                MastersLeagueRank rank = PrefabManager.InstantiatePrefab<MastersLeagueRank>(PrefabTypes.MasterLeague.MasterLeagueRank);
                rank.transform.SetParent(rankContainer);
                rank.transform.localPosition = Vector3.zero;
                rank.transform.localScale = Vector3.one;
                // The rank is built with the season rank and 0 as its second argument, and then
                // adjusted for the season-end layout.
                rank.Init(seasonEndMessage.seasonRank, 0);
                // modify for season results
                rank.AdjustForSeasonEnd();
            }

            InitSequence();
        }

        /// <summary>
        /// Loads the three timing prefabs and sets every animated element to its hidden starting
        /// pose. The sequences then animate from these exact values, so changing a start value here
        /// changes how that element enters.
        /// </summary>
        void InitSequence()
        {
            // results sequence
            resultsSequenceParams = (Instantiate(Resources.Load("Prefabs/SequenceParams/SeasonEnd_results")) as GameObject).GetComponent<AnimationSequenceParams>();
            // The instances are parented to the popup, so they are destroyed along with it.
            resultsSequenceParams.transform.SetParent(transform);

            // prizes sequence
            prizesSequenceParams = (Instantiate(Resources.Load("Prefabs/SequenceParams/SeasonEnd_prizes")) as GameObject).GetComponent<AnimationSequenceParams>();
            prizesSequenceParams.transform.SetParent(transform);

            // lights sequence
            lightsSequenceParams = (Instantiate(Resources.Load("Prefabs/SequenceParams/SeasonEnd_lights")) as GameObject).GetComponent<AnimationSequenceParams>();
            lightsSequenceParams.transform.SetParent(transform);

            // set initial positions
            titleContainer.localPosition = new Vector3(0, -620);

            masterLeagueTitle.localScale = Vector3.zero;
            seasonTitle.localScale = Vector3.zero;

            // The rewards panel starts 2000 units below the origin. The layout group is enabled so
            // the rows and buttons are laid out before ShowPrizes moves them by relative offsets.
            rewardsPanel.transform.localPosition = new Vector3(0, -2000);
            rewardsPanelContent.GetComponent<VerticalLayoutGroup>().enabled = true;

            continueButton.gameObject.SetActive(true);
            continueButton.transform.localScale = Vector3.zero;
            collectButton.transform.localScale = Vector3.zero;
            shareButton.transform.localScale = Vector3.zero;

            logoContainer.localScale = Vector3.zero;
            logoContainer.localPosition = logoContainerLayoutPosition;

            trophiesContainer.localScale = Vector3.zero;
            trophiesContainer.localPosition = trophiesContainerLayoutPosition;

            rankContainer.localScale = Vector3.zero;
            rankContainer.localPosition = rankContainerLayoutPosition;

            // The centre light keeps its colour but its alpha is set to zero; ShowLights fades it
            // to the "center fade" value.
            Color c = centerLight.color;
            centerLight.color = new Color(c.r, c.g, c.b, 0f);
            foreach (var kvp in lightColors)
            {
                kvp.Key.color = kvp.Value;
            }
            // These starting angles are the base for the relative rotations in ShowLights. For
            // example, a "main left rotate 1" value of 90 turns the left light from -90 to 0
            // degrees.
            mainLeftLight.transform.localEulerAngles = new Vector3(0, 0, -90f);
            mainRightLight.transform.localEulerAngles = new Vector3(0, 0, 90f);
            passLeftLight.transform.localEulerAngles = new Vector3(0, 0, 180f);
            passRightLight.transform.localEulerAngles = new Vector3(0, 0, 180f);

            // Each active reward starts at zero scale; ShowPrizes grows them one at a time.
            foreach(var item in rewardsPanel.activeRewards)
            {
                item.localScale = Vector3.zero;
            }

            // trophies
            if (seasonEndMessage != null)
            {
                trophiesText.text = seasonEndMessage.seasonFinalScore.ToString();
            }
            // The next-season label starts hidden, transparent and at 1.5 scale. ShowPrizes
            // activates it, fades it to full alpha and scales it to 2 with an OutBack ease.
            trophiesNextSeasonText.gameObject.SetActive(false);
            trophiesNextSeasonText.color = new Color(1, 1, 1, 0);
            trophiesNextSeasonText.transform.localScale = 1.5f * Vector3.one;
        }

        /// <summary>
        /// Fades the whole popup in over 0.2 seconds on a grey backdrop. When the fade finishes,
        /// the entered event fires and the results phase starts.
        /// </summary>
        public override Tween Enter()
        {
            InitEnter();

            backdrop.color = new Color(0.35f, 0.35f, 0.35f, 1f);

            mainCanvasGroup.alpha = 0;

            // Setting this popup as the target lets DOTween calls that take a target, such as
            // DOKill(this), reach this sequence.
            Sequence s = DOTween.Sequence().SetTarget(this);
            s.Append(mainCanvasGroup.DOFade(1, 0.2f));
            s.AppendCallback(() =>
            {
                if (entered != null) entered();
                ShowResults();
            });

            return s;
        }

        /// <summary>
        /// Starts a 0.2 second fade on every child SpriteRenderer and switches off all particle
        /// objects, then returns the base exit tween. The fades are not part of the returned tween
        /// and run on their own.
        /// </summary>
        public override Tween Exit()
        {
            SpriteRenderer[] ss = GetComponentsInChildren<SpriteRenderer>();
            foreach(var s in ss)
            {
                s.DOFade(0, 0.2f);
            }
            ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
            foreach(var ps in pss)
            {
                ps.gameObject.SetActive(false);
            }
            
            return base.Exit();
        }

        /// <summary>
        /// Builds the results timeline. Every step is placed at an absolute time from its params
        /// entry, so the order of the code does not decide the order on screen. A missing entry
        /// just leaves that element untouched.
        /// </summary>
        void ShowResults()
        {
            Sequence s = DOTween.Sequence();
            AnimationSequenceParams p = resultsSequenceParams;
            TweenParams tp;

            tp = p["title1 scale"];
            if (tp != null)
            {
                s.Insert(tp.start, masterLeagueTitle.DOScale(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
            if (tp != null)
            {
                s.InsertCallback(tp.start, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_SEASON_END_TITLE, 0f, 0.9f);
                });
            }

            tp = p["title2 scale"];
            if (tp != null)
            {
                s.Insert(tp.start, seasonTitle.DOScale(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }

            tp = p["title move"];
            if (tp != null)
            {
                s.Insert(tp.start, titleContainer.DOLocalMoveY(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
            if (tp != null)
            {
                s.InsertCallback(tp.start, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_SEASON_END_TRANSITION_CONFETTI, 0f, 0.9f);
                });
            }

            tp = p["logo scale 1"];
            if (tp != null)
            {
                s.Insert(tp.start, logoContainer.DOScale(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }

            tp = p["show confetti"];
            if (tp != null)
            {
                // The confetti and lights entries use floatValue as their trigger time instead of
                // start. For example, a "show lights" value of 1.2 calls ShowLights 1.2 seconds
                // into the sequence.
                s.InsertCallback(tp.floatValue, () =>
                {
                    view.effects.OnScreenEffects.ShowConfettiBlast2();
                });
            }
            tp = p["show lights"];
            if (tp != null)
            {
                s.InsertCallback(tp.floatValue, ShowLights);
            }

            tp = p["trophies scale 1"];
            if (tp != null)
            {
                s.Insert(tp.start, trophiesContainer.DOScale(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
            if (tp != null)
            {
                s.InsertCallback(tp.start, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_SEASON_END_TROPHY_SCORE, 0f, 0.9f);
                });
            }

            tp = p["rank scale 1"];
            // The rank container is only animated when a rank object exists; its AnimateSeasonEnd
            // call is scheduled at the same moment the container starts to grow.
            if (tp != null && seasonEndMessage.seasonRank != 0)
            {
                s.Insert(tp.start, rankContainer.DOScale(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                s.InsertCallback(tp.start, rankContainer.GetComponentInChildren<MastersLeagueRank>().AnimateSeasonEnd);
            }

            // On platforms other than iPhone, a screenshot is captured 0.5 seconds after the rank
            // scale entry would end, whether or not a rank is shown. For example, a start of 2.0
            // and a duration of 0.4 capture at 2.9 seconds.
            if (Application.platform != RuntimePlatform.IPhonePlayer && tp != null)
            {
                s.InsertCallback(tp.start + tp.duration + 0.5f, () =>
                {
                    NativeShare.Instance.StartCaptureScreenshotCoroutine(screenshotName);
                });
            }

            tp = p["continue button scale"];
            if (tp != null)
            {
                s.Insert(tp.start, continueButton.transform.DOScale(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
            if (tp != null)
            {
                s.InsertCallback(tp.start, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_SEASON_END_GET_REWARDS, 0f, 0.9f);
                });
            }

            // The share button grows 0.2 seconds after the continue button, back to its stored
            // prefab scale. On iPhone it stays at zero scale.
            if (Application.platform != RuntimePlatform.IPhonePlayer && tp != null)
            {
                s.Insert(tp.start + 0.2f, 
                    shareButton.transform.DOScale(shareButtonScale, tp.duration)
                    .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y)
                );
            }

        }


        /// <summary>
        /// Moves from the results view to the prizes. It hides the continue and share buttons and
        /// fades three of the lights; the pass lights are left as they are. It then repositions the
        /// results, counts the trophies and reveals each reward in turn. Finally it shows the
        /// next-season label and the collect and share buttons.
        /// </summary>
        void ShowPrizes()
        {
            continueButton.gameObject.SetActive(false);
            shareButton.transform.localScale = Vector3.zero;

            centerLight.DOFade(0, 0.5f);
            mainLeftLight.DOFade(0, 0.5f);
            mainRightLight.DOFade(0, 0.5f);

            // Turning off the layout group stops it from resetting the rows, title and collect
            // button, which are moved below by relative offsets.
            rewardsPanelContent.GetComponent<VerticalLayoutGroup>().enabled = false;

            Sequence s = DOTween.Sequence();
            AnimationSequenceParams p = prizesSequenceParams;
            TweenParams tp;

            {   // preliminary movement
                    // logo scale
                tp = p["logo scale 1"];
                if (tp != null) {
                    s.Insert(tp.start, logoContainer.DOScale(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }
                if (tp != null)
                {
                    s.InsertCallback(tp.start, () =>
                    {
                        SoundsManager.PlaySound(SFX.SFX_SEASON_END_SECOND_TRANSITION, 0f, 0.9f);
                    });
                }

                    // logo move
                tp = p["logo move 1"];
                if (tp != null) {
                    // The logo, trophies and rank moves go to absolute local Y values. The rewards
                    // title, rows and collect button further down use SetRelative, so their
                    // offsets add to wherever the layout placed them.
                    s.Insert(tp.start, logoContainer.DOLocalMoveY(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }

                    // logo scale
                tp = p["logo scale 2"];
                if (tp != null) {
                    s.Insert(tp.start, logoContainer.DOScale(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }

                    // logo move
                tp = p["logo move 2"];
                if (tp != null) {
                    s.Insert(tp.start, logoContainer.DOLocalMoveY(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }

                    // trophies move
                tp = p["trophies move 1"];
                if (tp != null)
                {
                    s.Insert(tp.start, trophiesContainer.DOLocalMoveY(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }
    
                    // trophies move
                tp = p["trophies move 2"];
                if (tp != null)
                {
                    s.Insert(tp.start, trophiesContainer.DOLocalMoveY(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }
    
                    // trophies scale 1
                tp = p["trophies scale 1"];
                if (tp != null)
                {
                    s.Insert(tp.start, trophiesContainer.DOScale(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }
    
                    // trophies scale 2
                tp = p["trophies scale 2"];
                if (tp != null)
                {
                    s.Insert(tp.start, trophiesContainer.DOScale(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }

                    // rank move 1
                tp = p["rank move 1"];
                if (tp != null)
                {
                    s.Insert(tp.start, rankContainer.DOLocalMoveY(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }

                    // rank scale 1
                tp = p["rank scale 1"];
                if (tp != null)
                {
                    s.Insert(tp.start, 
                        rankContainer.DOScale(tp.floatValue, tp.duration)
                            .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y)
                    );
                }
    
                    // reward title move
                tp = p["rewards title move"];
                if (tp != null)
                {
                    s.Insert(tp.start, rewardsTitle.DOLocalMoveY(tp.floatValue, tp.duration).SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }
    
                    // reward row 1 move
                tp = p["rewards row1 move"];
                if (tp != null)
                {
                    s.Insert(tp.start, rewardsPanel.row1.DOLocalMoveY(tp.floatValue, tp.duration).SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }

                    // reward row 2 move
                tp = p["rewards row2 move"];
                if (tp != null)
                {
                    s.Insert(tp.start, rewardsPanel.row2.DOLocalMoveY(tp.floatValue, tp.duration).SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }

                    // claim button move
                tp = p["collect button move"];
                if (tp != null)
                {
                    s.Insert(tp.start, collectButton.transform.DOLocalMoveY(tp.floatValue, tp.duration).SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                }

            }

            // These entries are read without a null check, so the prizes params must define
            // "rewards interval", "trophies countdown start", "reward scale", "reward ps start"
            // and both glow entries.
            float rewardsInterval = p["rewards interval"].floatValue;
            // The countdown runs one second less than the total reward stagger. For example, 3
            // rewards at an interval of 0.8 give 3 × 0.8 − 1 = 1.4 seconds.
            float trophiesCountdownDuration = rewardsPanel.activeRewards.Count * rewardsInterval - 1;
                // trophies countdown start
            float trophiesTime = p["trophies countdown start"].floatValue;

            Vector3 initPos = Vector3.zero;
            // nextTween begins at the time of this call, so the first countdown update always
            // passes the throttle check and shakes at once.
            float nextTween = Time.time;
            // The resting position is captured just before the countdown starts, after the
            // preliminary moves, so every shake returns the container to where those moves left
            // it.
            s.InsertCallback(trophiesTime - MINIMUM_ACTION_DURATION, () =>
            {
                initPos = trophiesContainer.localPosition;
            });
            s.Insert(trophiesTime, DOVirtual.Float(0, 1, trophiesCountdownDuration, t =>
            {
                // The shakes are throttled to one every MINIMUM_ACTION_DURATION. Each one stops
                // the last, snaps back to the resting position and dips downward by an amount that
                // shrinks with t. For example, t = 0.5 gives −10 × Lerp(1, 0.2, 0.5) = −6 units.
                if (Time.time >= nextTween)
                {
                    nextTween = Time.time + MINIMUM_ACTION_DURATION;
                    trophiesContainer.DOKill();
                    trophiesContainer.localPosition = initPos;
                    trophiesContainer.
                        DOLocalMoveY(-10 * Mathf.Lerp(1f, 0.2f, t), MINIMUM_ACTION_DURATION).
                        SetRelative().
                        OnComplete (() => {
                            trophiesContainer.localPosition = initPos;
                        });
                }
                // The scale eases from 2 to 1, and the label counts linearly from seasonFinalScore
                // to newSeasonTrophyCount. For example, going from 1200 to 900 at t = 0.5 floors
                // 1050 to "1050".
                trophiesContainer.localScale = Mathf.Lerp(2f, 1f, t) * Vector3.one;
                trophiesText.text = Mathf.FloorToInt(Mathf.Lerp(seasonEndMessage.seasonFinalScore, seasonEndMessage.newSeasonTrophyCount, t)).ToString();
            }).SetEase(Ease.Linear));

            for (int i = 0; i < rewardsPanel.activeRewards.Count; i++)
            {
                Transform reward = rewardsPanel.activeRewards[i];
                // create a reward ps
                GameObject rewardPS = PrefabManager.InstantiatePrefab(PrefabTypes.MasterLeague.SeasonEndRewardPS);
                rewardPS.SetActive(false);
                Transform glowStripes = rewardPS.transform.Find("GlowStripes");
                // Rewards that contain a Chest get glow stripes half again as large, and the glow
                // moves 1.5 times as far.
                float glowScaleMultiplier = reward.GetComponentInChildren<Chest>() != null // perhaps not the best way to get a chest
                    ? 1.5f
                    : 1f;

				UnityEngine.ParticleSystem trophiesPS = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.MasterLeague.SeasonEndTrophyPS);
                trophiesPS.gameObject.SetActive(false);
                // Each reward gets a trophy particle burst at trophiesTime + i × interval. The
                // burst is aimed from the trophy image to a point 0.3 units below the reward.
                s.InsertCallback(trophiesTime + i * rewardsInterval, () =>
                {
                    Vector3 start = trophiesContainer.Find("Image").position;
                    Vector3 target = reward.position - 0.3f * Vector3.up;
                    Vector3 diff = target - start;
                    // SignedAngle measures from the direction to the target toward up, about the
                    // back axis, and the result becomes the burst's Z rotation so it points at the
                    // reward.
                    float angle = Vector3.SignedAngle(diff, Vector3.up, Vector3.back);

					ParticleSystem.MainModule main = trophiesPS.main;					

					// The particle size follows the container's current scale, which the countdown
					// is shrinking from 2 to 1. The lifetime is the distance divided by the
					// constant start speed, so particles die on arrival. For example, a distance
					// of 3 at a speed of 6 gives 0.5 seconds.
					main.startSize = trophiesContainer.localScale.x;
					main.startLifetime = diff.magnitude / main.startSpeed.constant;
					trophiesPS.transform.transform.localEulerAngles = new Vector3(0, 0, angle);
                    trophiesPS.transform.position = start;
                    trophiesPS.gameObject.SetActive(true);

                    SoundsManager.PlaySound(SFX.SFX_SEASON_END_TROPHY_COUNTING, 0f, 0.9f);
                });

                float rewardScaleStart = p["reward scale"].start + i * rewardsInterval;
                // Destroy's delay counts from this call, not from the sequence, so the object
                // lives 10 seconds past the time its reward starts to scale.
                Destroy(rewardPS, rewardScaleStart + 10f);
				Destroy(trophiesPS, rewardScaleStart + 10f);
                tp = p["reward scale"];
                // The reward scale, particle start and glow times are all offset by i × interval.
                // For example, with an interval of 0.8, the third reward (i = 2) runs 1.6 seconds
                // after the first.
                s.Insert(rewardScaleStart, reward.transform.DOScale(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));

                float rewardScaleStart2 = p["reward ps start"].floatValue + i * rewardsInterval;
                s.InsertCallback(rewardScaleStart2, () =>
                {
                    rewardPS.transform.position = reward.transform.position - 0.3f * Vector3.up;
                    rewardPS.SetActive(true);

                    // The sound is chosen from the lowercase object name. Outfit and chest exclude
                    // each other, while coins and trophy are checked on their own, so one name can
                    // trigger more than one sound.
                    if(reward.name.ToLower().Contains("outfit"))
                    {
                        SoundsManager.PlaySound(SFX.SFX_SEASON_END_PRIZE_APPEAR_OUTFIT, 0f, 0.9f);
                    }
                    else if(reward.name.ToLower().Contains("chest"))
                    {
                        SoundsManager.PlaySound(SFX.SFX_SEASON_END_PRIZE_APPEAR_CHEST, 0f, 0.9f);
                    }
                    if(reward.name.ToLower().Contains("coins"))
                    {
                        SoundsManager.PlaySound(SFX.SFX_SEASON_END_PRIZE_APPEAR_COINS, 0f, 0.9f);
                    }
                    if(reward.name.ToLower().Contains("trophy"))
                    {
                        SoundsManager.PlaySound(SFX.SFX_SEASON_END_PRIZE_APPEAR_CUP, 0f, 0.9f);
                    }
                });
                tp = p["reward ps glow scale"];
                s.Insert(tp.start + i * rewardsInterval, glowStripes.DOScale(glowScaleMultiplier * tp.vector3Value, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
                tp = p["reward ps glow move"];
                s.Insert(tp.start + i * rewardsInterval, glowStripes.DOLocalMoveY(glowScaleMultiplier * tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }

            // next season message
            s.AppendInterval(0.5f);
            s.AppendCallback(() =>
            {
                trophiesNextSeasonText.gameObject.SetActive(true);
            });

            if (tp != null)
            {
                s.AppendCallback(() =>
                {
                    SoundsManager.PlaySound(SFX.SFX_SEASON_END_GET_REWARDS, 0f, 0.9f);
                });
            }

            s.Append(trophiesNextSeasonText.DOFade(1, 0.3f));
            s.Join(trophiesNextSeasonText.transform.DOScale(2f, 0.5f).SetEase(Ease.OutBack));

            s.AppendInterval(0.2f);

            // share
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                s.AppendCallback(() =>
                {
                    NativeShare.Instance.StartCaptureScreenshotCoroutine(screenshotName);
                });
            }

            // collect button
            s.AppendInterval(0.3f);
            // The collect button grows last, with its sound played just before. The share button
            // follows 0.2 seconds later, using the same ease, back to its prefab scale.
            tp = p["collect button scale"];
            if (tp != null)
            {
                s.AppendCallback(() =>
                {
                    SoundsManager.PlaySound(SFX.SFX_SEASON_END_TROPHY_SCORE, 0f, 0.9f);
                });
            }
            if (tp != null)
            {
                s.Append(collectButton.transform.DOScale(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
            if (tp != null)
            {
                s.AppendInterval(0.2f);
            }
            if (Application.platform != RuntimePlatform.IPhonePlayer && tp != null)
            {
                s.Append(shareButton.transform.DOScale(shareButtonScale, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
        }

        /// <summary>
        /// Sweeps the five lights from params: the centre light fades to a target alpha, and each
        /// side light turns twice, relative to its current Z angle. A missing entry leaves that
        /// light still.
        /// </summary>
        void ShowLights()
        {
            Sequence s = DOTween.Sequence();
            AnimationSequenceParams p = lightsSequenceParams;
            TweenParams tp;

            tp = p["center fade"];
            if (tp != null)
            {
                s.Insert(tp.start, centerLight.DOFade(tp.floatValue, tp.duration).SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
            tp = p["main left rotate 1"];
            if (tp != null)
            {
                tp = p["main left rotate 1"];
                s.Insert(tp.start, 
                    mainLeftLight.transform.DORotate(tp.floatValue * Vector3.forward, tp.duration)
                    .SetRelative()
                    .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y)
                );
            }
            tp = p["main left rotate 2"];
            if (tp != null)
            {
                s.Insert(tp.start, 
                    mainLeftLight.transform.DORotate(tp.floatValue * Vector3.forward, tp.duration)
                    .SetRelative()
                    .SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y)
                );
            }
            tp = p["main right rotate 1"];
            if (tp != null)
            {
                s.Insert(tp.start, 
                    mainRightLight.transform.DORotate(tp.floatValue * Vector3.forward, tp.duration)
                    .SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y)
                );
            }
            tp = p["main right rotate 2"];
            if (tp != null)
            {
                s.Insert(tp.start, 
                    mainRightLight.transform.DORotate(tp.floatValue * Vector3.forward, tp.duration)
                    .SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
            tp = p["pass left rotate 1"];
            if (tp != null)
            {
                s.Insert(tp.start, 
                    passLeftLight.transform.DORotate(tp.floatValue * Vector3.forward, tp.duration)
                    .SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y));
            }
            tp = p["pass left rotate 2"];
            if (tp != null)
            {
                s.Insert(tp.start, 
                    passLeftLight.transform.DORotate(tp.floatValue * Vector3.forward, tp.duration)
                    .SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y)
                );
            }
            tp = p["pass right rotate 1"];
            if (tp != null)
            {
                s.Insert(tp.start, 
                    passRightLight.transform.DORotate(tp.floatValue * Vector3.forward, tp.duration)
                    .SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y)
                );
            }
            tp = p["pass right rotate 2"];
            if (tp != null)
            {
                s.Insert(tp.start, 
                    passRightLight.transform.DORotate(tp.floatValue * Vector3.forward, tp.duration)
                    .SetRelative().SetEase(tp.ease, tp.easeParams.x, tp.easeParams.y)
                );
            }
        }

        /// <summary>
        /// The button is disabled while the server request is pending, so the message cannot be
        /// deleted twice.
        /// </summary>
        public void ClaimSeasonChest()
        {
            collectButton.interactable = false;

            MetaGameServerManager.Instance.DeletePendingServerMessage(seasonEndMessage.id,
                (response) =>
                {
                    // On failure the button is turned back on so the player can try again, and the
                    // popup stays open.
                    if (!response.isSuccessful)
                    {
                        collectButton.interactable = true;
                        return;
                    }

                    // If the rewards include at least one chest, the chest-opening flow is
                    // started. Otherwise the popup closes through BackClicked.
                    if (seasonEndMessage.rewards.chests != null &&
                        seasonEndMessage.rewards.chests.Count > 0)
                    {
                        ChestOpenView.ClaimMultipleChests(seasonEndMessage.rewards.chests);
                    }
                    else
                    {
                        BackClicked();
                    }
                });
        }

        /// <summary>
        /// Shares the screenshot saved under screenshotName, together with the link from
        /// PopupInviteFriends.
        /// </summary>
        public void Share()
        {
            NativeShare.Instance.StartScreenshotShareCoroutine(screenshotName, PopupInviteFriends.Link());
        }
    }
}
