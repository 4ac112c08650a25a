/*
 * Plays the celebration shown when a new arena studio is unlocked. Init reads the arena's
 * configuration: the studio prefab, the trophy threshold and any newly unlocked board ability. It
 * then calls InternalInit, which spawns the studio under StudioPlace, puts every animated element
 * in its hidden or dark starting pose, and subscribes Show to entered. Enter fades the canvas in
 * and then invokes entered. That runs Show, which schedules the trophy count-up, the light
 * flicker, the spotlight sweep, the unlock reveal and the back button on one sequence at fixed
 * start times. Update lets the inspector flags replay each part through InitTest without any
 * configuration.
 */
using System;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using controls;
using DG.Tweening;
using TMPro;
using utils;
using UnityEngine;
using UnityEngine.UI;
using services;
using System.Collections.Generic;
using view.effects;

namespace ui.screens
{
    public class PopupStudioUnlocked : PopupItem
    {
        private CanvasGroup mainCanvasGroup;
        /// <summary>
        /// Start times in seconds on Show's sequence for each sub-sequence; closeButtonStart also
        /// places ShowUnlocks.
        /// </summary>
        public float trophiesStart = 0.5f;
        public float lightsStart = 5f;
        public float spotlightsStart = 6f;
        public float closeButtonStart = 10f;

        private Image newShow;
        /// <summary>
        /// Resting position recorded in Awake; InternalInit moves newShow up to (0, 500), and
        /// ShowTrophies tweens it back here.
        /// </summary>
        private Vector3 newShowPosition;

        private Transform studioPlace;
        private Image cameraLeft;
        private Image cameraRight;

        private Image studioImage;
        private Image studioImageAdditive;

        private Transform trophies;
        private Image trophiesIcon;
        private float trophiesIconTargetX;

        private Transform studioSign;

        private TMP_Text trophiesText;
        /// <summary>
        /// Base positions taken in Awake, so InternalInit's digit offset is applied to the original
        /// layout each time instead of piling up across calls.
        /// </summary>
        private Vector3 trophiesTextPosition;
        private Vector3 trophiesIconPosition;

        private Transform frontLightLeft;
        private Transform frontLightRight;
        private Transform backLightLeft;
        private Transform backLightRight;

        /// <summary>
        /// Offsets inside ShowLights, so they are relative to lightsStart rather than to Show's
        /// timeline.
        /// </summary>
        public float backLightStart = 1.1f;
        public float backLightDuration = 1f;
        public Ease backLightEase = Ease.Linear;

        public float studioLightDuration = 0.5f;
        public Ease studioLightEase = Ease.Linear;

        /// <summary>
        /// Settings for ShowTrophies: the scale-up of the trophy group, the count-up, and the text
        /// pulse that grows toward targetScale.
        /// </summary>
        public float trophiesIconScale1Duration = 0.5f;
        public Ease trophiesIconScale1Ease;
        public float trophiesIconScale2Delay = 0.5f;
        public float trophiesIconScale2Duration = 0.5f;
        public Ease trophiesIconScale2Ease;
        public float textTweenStart = 0f;
        public float textTweenDuration = 0.5f;
        public Ease textTweenEase;
        public float targetScale = 2.3f;
        public float scaleBackRatio = 0.3f;
        public float additiveInDuration = 0.7f;
        public float additiveOutDuration = 3;

        /// <summary>
        /// Offsets inside the ShowTrophies sequence, which itself begins at trophiesStart in Show.
        /// </summary>
        public float newShowScaleStart;
        public float newShowScaleDuration;
        public Ease newShowScaleEase;
        public float newShowMoveStart;
        public float newShowMoveDuration;
        public Ease newShowMoveEase;
        public float newShowScaleBackDuration;
        public Ease newShowScaleBackEase;
        public float signScaleStart;
        public float signScaleDuration;
        public Ease signScaleEase;
        public float confettiStart;

        /// <summary>
        /// Offsets inside ShowSpotlights; the back pair swings twice, at spotsBackStart and at
        /// spotsBack2Start.
        /// </summary>
        public float spotsFrontStart;
        public float spotsFrontDuration;
        public Ease spotsFrontEase;
        public float spotsBackStart;
        public float spotsBack2Start;
        public float spotsBackDuration;
        public Ease spotsBackEase;

        private TextMeshProUGUI unlockedText;
        private Transform unlockedImage;
        private Transform studioTransform;
        private Transform boardAbilityUnlockedTemplate;
        private Transform unlockedSection;

        /// <summary>
        /// Set by Init, or by InitTest for studioType and trophiesThreshold, and read by
        /// InternalInit and ShowTrophies.
        /// </summary>
        private int arenaIndex;
        private int trophiesThreshold;
        private PrefabTypes.Studios studioType;


        /// <summary>
        /// Caches the children of content by their hierarchy names. A renamed child makes Find
        /// return null, and the GetComponent call that follows then throws. The unlock section
        /// starts hidden; Init turns it on only when it finds something to show.
        /// </summary>
        void Awake()
        {
            mainCanvasGroup = GetComponent<CanvasGroup>();

            newShow = content.Find("NewShow").GetComponent<Image>();
            newShowPosition = newShow.transform.localPosition;

            cameraLeft = content.Find("CameraLeft").GetComponent<Image>();
            cameraRight = content.Find("CameraRight").GetComponent<Image>();

            frontLightLeft = content.Find("FrontLightLeft");
            frontLightRight = content.Find("FrontLightRight");

            backLightLeft = content.Find("BackLightLeft");
            backLightRight = content.Find("BackLightRight");

            studioPlace = content.Find("StudioPlace");

            trophies = content.Find("Trophies");
            trophiesIcon = trophies.Find("Image").GetComponent<Image>();
            trophiesText = trophies.Find("Text").GetComponent<TMP_Text>();

            trophiesTextPosition = trophiesText.transform.localPosition;
            trophiesIconPosition = trophiesIcon.transform.localPosition;

            unlockedSection = content.Find("UnlockedSection");
            unlockedImage = unlockedSection.Find("Unlocks");
            unlockedText = unlockedSection.Find("UnlockedText").GetComponent<TextMeshProUGUI>();
            boardAbilityUnlockedTemplate = unlockedSection.Find("BoardAbilityUnlockedItem");
            unlockedSection.gameObject.SetActive(false);
        }


        /// <summary>
        /// Inspector toggles polled by Update; trophyCount stands in for the trophy threshold in
        /// InitTest.
        /// </summary>
        public bool init = false;
        public bool show = false;
        public bool showTrophies = false;
        public bool showSpotlights = false;
        public int trophyCount;

        /// <summary>
        /// Starts from alpha 0, fades in over 0.2 s, then raises entered, which InternalInit has
        /// wired to Show.
        /// </summary>
        public override Tween Enter()
        {
            InitEnter();

            backdrop.color = Color.white;
            mainCanvasGroup.alpha = 0;

            Sequence s = DOTween.Sequence().SetTarget(this);
            SoundsManager.PlaySound(SFX.SFX_ONBOARDING_BUBBLE_APPEAR);
            s.Append(mainCanvasGroup.DOFade(1, 0.2f));
            s.AppendCallback(() =>
            {
                entered?.Invoke();
            });
            return s;
        }

        /// <summary>
        /// Needs a valid arenaIndex into trophiesForArena. First throws if no arena has a matching
        /// id.
        /// </summary>
        public void Init(int arenaIndex)
        {
            this.arenaIndex = arenaIndex;
            ArenaTrophiesConfig arenaTrophies = Configurations.general.trophiesForArena[arenaIndex];
            ArenaItemConfig arenaItem = Configurations.general.arenas.First(arena => arena.id == arenaTrophies.arenaId);

            // Enum.Parse throws unless prefabName is exactly a Studios member name.
            studioType = (PrefabTypes.Studios)Enum.Parse(typeof(PrefabTypes.Studios), arenaItem.prefabName);
            trophiesThreshold = arenaTrophies.minTrophies;

            InternalInit();

            // studioTransform exists only after InternalInit has instantiated the prefab, so this
            // order is required.
            StudioSetItem ssi = studioTransform.GetComponent<StudioSetItem>();
            ssi.Init(arenaIndex, arenaTrophies);
            // Empty bar and lights off, so that ShowLights can flicker the lights on later.
            ssi.SetProgressBarFill(0, string.Empty);
            ssi.TurnLights(false);

            var matchRuleModel = Configurations.general.GetMatchRulesByGameModeId(arenaTrophies.gameModeId);
            // Works out which abilities are new to this arena. It takes this arena's ability keys
            // and removes any key found in the rules of arenas 0 to arenaIndex-1. For example, {A,
            // B} here with A at arena 0 leaves only B.
            if (matchRuleModel.boardAbilities != null)
            {
                var boardAbilities = new List<BoardAbilityType>(matchRuleModel.boardAbilities.Keys);

                for (int i = 0; i < arenaIndex; i++)
                {
                    ArenaTrophiesConfig prevArenaTrophies = Configurations.general.trophiesForArena[i];
                    MatchRulesModel prevMatchRules = Configurations.general.GetMatchRulesByGameModeId(prevArenaTrophies.gameModeId);

                    if (prevMatchRules.boardAbilities != null)
                    {
                        boardAbilities.RemoveAll(bat => prevMatchRules.boardAbilities.Keys.Contains(bat));
                    }
                }

                // Only the first new ability is shown: each child of Unlocks is active only if its
                // name equals that ability's name.
                if (boardAbilities.Count > 0)
                {
                    unlockedSection.gameObject.SetActive(true);

                    BoardAbilityType bat = boardAbilities[0];
                    foreach(Transform child in unlockedSection.Find("Unlocks"))
                    {
                        child.gameObject.SetActive(bat.ToString() == child.name);
                    }
                    UIOnboarding.Instance.SetShowHelperOverlay(bat.ToString());
                }
                else
                {
                    // With no new ability, a child of Unlocks named after the studio prefab is
                    // used. If there is no such child, the section stays hidden as Awake left it.
                    Transform newFeatureTransform = unlockedSection.Find("Unlocks/" + arenaItem.prefabName);
                    if (newFeatureTransform != null)
                    {
                        newFeatureTransform.gameObject.SetActive(true);
                        unlockedSection.gameObject.SetActive(true);
                        if (arenaIndex > 1 && arenaItem.prefabName != "MasterLeague1")
                        {
                            unlockedText.text = "Mixer";
                        }
                    }
                }
            }

            // AppsFlyer gets the arena event only for indices up to 3; the other services get it
            // for every arena.
            TipScreen.CheckForceNextTip(arenaIndex);

            //segmentation
            if (arenaIndex <= 3)
            {
                AppsFlyer.trackRichEvent("arena_unlocked_" + arenaIndex, new Dictionary<string, string>());
            }
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "arena_unlocked_" + arenaIndex);
            FirebaseWrapper.LogEvent("arena_unlocked_" + arenaIndex);
            Dictionary<string, object> level = new Dictionary<string, object>();
            level["fb_level"] = arenaIndex;
            Facebook.Unity.FB.LogAppEvent("fb_mobile_level_achieved", null, level);
            OneSignal.SendTag("arena_unlocked", arenaIndex.ToString());
        }

        /// <summary>
        /// Preview path for Update: a fixed studio and trophyCount as the threshold. It skips the
        /// config lookup, StudioSetItem.Init, the unlock section and analytics.
        /// </summary>
        public void InitTest()
        {
            studioType = PrefabTypes.Studios.PlunderPirates;
            trophiesThreshold = trophyCount;
            InternalInit();
        }

        private void InternalInit()
        {
            // Shifts the text and icon 25 units for each digit short of three. A threshold of 50
            // (2 digits) gives (-2 + 3) * 25 = 25 to the right; 1000 gives -25.
            float xOffset = (-trophiesThreshold.ToString().Length + 3) * 25;
            trophiesText.transform.localPosition = trophiesTextPosition + xOffset * Vector3.right;
            trophiesIcon.transform.localPosition = trophiesIconPosition + xOffset * Vector3.right;


            // Clears any studio from an earlier init; Unity's Destroy takes effect at the end of
            // the frame.
            foreach (Transform child in studioPlace)
            {
                Destroy(child.gameObject);
            }

            studioTransform = PrefabManager.InstantiatePrefab(studioType).transform;
            studioTransform.SetParent(studioPlace);
            studioTransform.localPosition = Vector3.zero;
            studioTransform.localScale = Vector3.one;

            StudioSetItem ssi = studioTransform.GetComponent<StudioSetItem>();
            ssi.TurnLights(false);

            studioImage = ssi.mainImage;

            studioSign = studioTransform.Find("LightsHolder/Sign");

            // Duplicates the main studio image as a child with an additive material and alpha 0.
            // ShowLights pulses this copy to brighten the studio.
            Material simpleAdditive = Resources.Load<Material>("Prefabs/effects/SimpleAdditive");
            studioImageAdditive = UnityEngine.Object.Instantiate(studioImage.gameObject).GetComponent<Image>();
            studioImageAdditive.material = simpleAdditive;
            studioImageAdditive.transform.parent = studioImage.transform;
            studioImageAdditive.transform.localPosition = Vector3.zero;
            studioImageAdditive.transform.localScale = Vector3.one;
            studioImageAdditive.color = new Color(1, 1, 1, 0);

            // The lamp glows also use the additive material.
            studioTransform.Find("LightsHolder/LeftLamp/LeftLight").GetComponent<Image>().material = simpleAdditive;
            studioTransform.Find("LightsHolder/RightLamp/RightLight").GetComponent<Image>().material = simpleAdditive;

            // Starting angles of plus or minus 100 degrees. ShowSpotlights adds plus or minus 200
            // to these, so the front left light sweeps from 100 to -100 and the back left from
            // -100 to 100 and back to -100.
            frontLightLeft.localEulerAngles = new Vector3(0, 0, 100);
            backLightLeft.localEulerAngles = new Vector3(0, 0, -100);

            frontLightRight.localEulerAngles = new Vector3(0, 0, -100);
            backLightRight.localEulerAngles = new Vector3(0, 0, 100);

            // Every element that pops in later starts at zero scale.
            buttonBack.transform.localScale = Vector3.zero;

            newShow.transform.localScale = Vector3.zero;
            newShow.transform.localPosition = new Vector3(0, 500);

            unlockedSection.localScale = Vector3.zero;
            unlockedImage.localScale = Vector3.zero;

            studioSign.localScale = Vector3.zero;


            //backLight darker in the beginning
            backdrop.color = new Color(0.8f, 0.8f, 0.8f, 1);
            // Dark tints; ShowLights tweens the backdrop and both cameras back to white.
            cameraRight.color = cameraLeft.color = new Color(0.5f, 0.5f, 0.5f, 1);
            studioImage.color = new Color(0.08f, 0.08f, 0.08f, 1);

            trophies.localScale = Vector3.zero;

            // Show runs when Enter's fade completes and entered is raised.
            entered += Show;
        }

        /// <summary>
        /// Each part is placed with Insert at an absolute time, so the parts overlap rather than
        /// queue. The sequence is not returned; it is tied to this object through SetTarget.
        /// </summary>
        public void Show()
        {
            Sequence s = DOTween.Sequence().SetTarget(this);

            s.Append(mainCanvasGroup.DOFade( 1, 0.5f));
            s.Insert(trophiesStart, ShowTrophies());
            s.Insert(lightsStart, ShowLights());
            s.Insert(spotlightsStart, ShowSpotlights());
            if (unlockedSection.gameObject.activeSelf)
            {
                // When unlocks are shown, the back button appears 0.2 s after they begin.
                s.Insert(closeButtonStart, ShowUnlocks());
                closeButtonStart += 0.2f;
            }
            s.Insert(closeButtonStart, buttonBack.transform.DOScale(new Vector3(1, 1, 1), 0.3f).SetEase(Ease.OutBack));
        }

        

        /// <summary>
        /// The section pops in first; the unlock image follows MINIMUM_ACTION_DURATION later.
        /// </summary>
        private Sequence ShowUnlocks()
        {
            Sequence s = DOTween.Sequence();
            s.Insert(0, unlockedSection.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack));
            s.Insert(MINIMUM_ACTION_DURATION, unlockedImage.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack));
            return s;
        }


        /// <summary>
        /// Flicker schedule from cumulative time: on at 0, off 0.05, on 0.35, off 0.40, on 0.60,
        /// off 0.65, on 0.85, off 0.92, and on for good at 1.27. The time += values are computed
        /// when each callback is inserted, not when it runs.
        /// </summary>
        public Sequence ShowLights()
        {
            Sequence sequence = DOTween.Sequence();

            float time = 0f;
            var ssi = studioTransform.GetComponent<StudioSetItem>();

            sequence.InsertCallback(time, () =>
            {
                ssi.TurnLights(true, 0.15f);
            });
            sequence.InsertCallback(time += 0.05f, () =>
            {
                ssi.TurnLights(false, 0.08f);
            });
            sequence.InsertCallback(time += 0.3f, () =>
            {
                ssi.TurnLights(true, 0.2f);
            });
            sequence.InsertCallback(time += 0.05f, () =>
            {
                ssi.TurnLights(false, 0.08f);
            });
            sequence.InsertCallback(time += 0.2f, () =>
            {
                ssi.TurnLights(true, 0.15f);
            });
            sequence.InsertCallback(time += 0.05f, () =>
            {
                ssi.TurnLights(false, 0.08f);
            });
            sequence.InsertCallback(time += 0.2f, () =>
            {
                ssi.TurnLights(true, 0.2f);
            });
            sequence.InsertCallback(time += 0.07f, () =>
            {
                ssi.TurnLights(false, MINIMUM_ACTION_DURATION);
            });
            sequence.InsertCallback(time += 0.35f, () =>
            {
                ssi.TurnLights(true, 1f);
            });

            // From the final switch-on, the additive copy brightens to 0.5 over additiveInDuration
            // and then fades out. With the defaults that ends at 1.27 + 0.7 + 3 = 4.97 s.
            sequence.Insert(time, studioImageAdditive.DOFade(0.5f, additiveInDuration));
            sequence.Insert(time + additiveInDuration, studioImageAdditive.DOFade(0, additiveOutDuration));

            // The brightening of the backdrop and cameras runs on its own timing and does not
            // follow the flicker.
            sequence.Insert(backLightStart, backdrop.DOColor(Color.white, backLightDuration).SetEase(backLightEase));
            sequence.Insert(backLightStart, cameraLeft.DOColor(Color.white, backLightDuration).SetEase(backLightEase));
            sequence.Insert(backLightStart, cameraRight.DOColor(Color.white, backLightDuration).SetEase(backLightEase));

            return sequence;
        }


        /// <summary>
        /// LocalAxisAdd rotates relative to the current angle, so the end angles depend on the
        /// start angles set in InternalInit.
        /// </summary>
        public Sequence ShowSpotlights()
        {
            Sequence sequence = DOTween.Sequence();

            sequence.Insert(spotsFrontStart, frontLightLeft.DORotate(new Vector3(0, 0, -200), spotsFrontDuration, RotateMode.LocalAxisAdd).SetEase(spotsFrontEase));
            sequence.Insert(spotsFrontStart, frontLightRight.DORotate(new Vector3(0, 0, 200), spotsFrontDuration, RotateMode.LocalAxisAdd).SetEase(spotsFrontEase));

            sequence.Insert(spotsBackStart, backLightLeft.DORotate(new Vector3(0, 0, 200), spotsBackDuration, RotateMode.LocalAxisAdd).SetEase(spotsBackEase));
            sequence.Insert(spotsBackStart, backLightRight.DORotate(new Vector3(0, 0, -200), spotsBackDuration, RotateMode.LocalAxisAdd).SetEase(spotsBackEase));

            sequence.Insert(spotsBack2Start, backLightLeft.DORotate(new Vector3(0, 0, -200), spotsBackDuration, RotateMode.LocalAxisAdd).SetEase(spotsBackEase));
            sequence.Insert(spotsBack2Start, backLightRight.DORotate(new Vector3(0, 0, 200), spotsBackDuration, RotateMode.LocalAxisAdd).SetEase(spotsBackEase));

            return sequence;
        }


        /// <summary>
        /// The trophy group scales to 2 and then waits. The count-up is inserted at textTweenStart.
        /// Because Append places the shake after the whole sequence so far, the shake starts after
        /// whichever of these ends later.
        /// </summary>
        public Sequence ShowTrophies()
        {
            Sequence sequence = DOTween.Sequence();

            sequence.Append(trophies.DOScale(new Vector3(2, 2, 2), trophiesIconScale1Duration).SetEase(trophiesIconScale1Ease));

            sequence.AppendInterval(trophiesIconScale2Delay);
            sequence.InsertCallback(0.4f, () => SoundsManager.PlaySound(SFX.SFX_STUDIO_UNLOCK));

            // Counts up over at most the last 300 trophies: a threshold of 1000 counts 700 to
            // 1000, and 200 counts 0 to 200.
            int minTrophies = Mathf.Max(0, trophiesThreshold - 300);
            // Starting at 0 means the text is written only when the rounded value changes, and a
            // starting value of 0 is skipped.
            int prevTrophies = 0;

            Sequence textScaleSequence = null;

            Tween t = DOVirtual.Float(0f, 1f, textTweenDuration, (float v) => {
                int currentValue = Mathf.RoundToInt(Mathf.Lerp(minTrophies, trophiesThreshold, v));
                if (currentValue != prevTrophies)
                {
                    prevTrophies = currentValue;
                    trophiesText.text = currentValue.ToString();

                    // Reaching the threshold scales the group to 2.2. Before that, past the
                    // halfway point, a short two-step pulse runs. For example, v = 0.75 with
                    // targetScale 2.3 gives 2.15, then back to 0.3 * 2 + 0.7 * 2.15 = 2.105. A new
                    // pulse starts only after the callback clears textScaleSequence.
                    if (currentValue == trophiesThreshold)
                    {
                        trophies.DOScale(new Vector3(2.2f, 2.2f, 2.2f), MINIMUM_ACTION_DURATION);
                    }
                    else if (textScaleSequence == null && v > 0.5)
                    {
                        float scale = Mathf.Lerp(2, targetScale, Mathf.InverseLerp(0.5f, 1f, v));
                        textScaleSequence = DOTween.Sequence().SetTarget(trophiesText.transform);
                        textScaleSequence.Append(trophiesText.transform.DOScale(scale, 0.05f));
                        textScaleSequence.Append(trophiesText.transform.DOScale(scaleBackRatio * 2 + (1 - scaleBackRatio) * scale, 0.05f));
                        textScaleSequence.AppendCallback(() => textScaleSequence = null);
                    }
                }
            }).SetEase(textTweenEase);
            sequence.Insert(textTweenStart, t);

            // Seven left-right cycles of ±10 units at 0.07 s per move, 0.98 s in all. Then the
            // explosion particles play at the trophies and the group is hidden.
            Sequence trophyShake = DOTween.Sequence();

            float trophiesStartingPosition = trophies.localPosition.x;
            float amplitude = 10;
            float shakeDuration = 0.07f;

            for (int i = 0; i < 7; i++)
            {
                trophyShake.Append(trophies.DOLocalMoveX(trophiesStartingPosition - amplitude, shakeDuration));
                trophyShake.Append(trophies.DOLocalMoveX(trophiesStartingPosition + amplitude, shakeDuration));
            }

            trophyShake.AppendCallback(() =>
            {
                ParticleSystem ps = content.Find("TrophyExplosion").GetComponent<ParticleSystem>();
                ps.Play();
                ps.transform.position = trophies.position;
                trophies.localScale = Vector3.zero;
            });

            sequence.Append(trophyShake);


            // "New show" overshoots to 1.2 scale, then moves back to its Awake position while
            // settling to 1. The sign pops in, and confetti fires at its own offset.
            sequence.Insert(newShowScaleStart, newShow.transform.DOScale(1.2f, newShowScaleDuration).SetEase(newShowScaleEase));
            sequence.Insert(newShowMoveStart, newShow.transform.DOLocalMove(newShowPosition, newShowMoveDuration).SetEase(newShowMoveEase));
            sequence.Insert(newShowMoveStart, newShow.transform.DOScale(1, newShowScaleBackDuration).SetEase(newShowScaleBackEase));

            sequence.Insert(signScaleStart, studioSign.transform.DOScale(1, signScaleDuration).SetEase(signScaleEase));
            sequence.InsertCallback(confettiStart, () => OnScreenEffects.ShowConfettiBlast());

            return sequence;
        }

        /// <summary>
        /// Each flag is cleared first so it fires once. The studio is rebuilt through InitTest
        /// before the chosen part plays; the standalone sequences play on their own because DOTween
        /// starts new tweens automatically.
        /// </summary>
        private void Update()
        {
            if (init)
            {
                init = false;
                InitTest();
            }
            if (show)
            {
                show = false;
                InitTest();
                Show();
            }
            if (showTrophies)
            {
                showTrophies = false;
                InitTest();
                ShowTrophies();
            }
            if (showSpotlights)
            {
                showSpotlights = false;
                InitTest();
                ShowSpotlights();
            }
        }
    }
}
