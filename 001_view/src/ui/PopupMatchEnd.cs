/*
 * Shows the end-of-match popup. Init fills in scores, names, avatars, flags, trophies and stars
 * from a MatchEndModel, then picks a DOTween timeline by match type: one for tournaments, one for
 * challenges, and a win or lose timeline for every other type. Only the win and lose timelines are
 * kept in mainSequence, so leaving can slow them to a stop. When the model enables rematch, the
 * rematch controls appear, the class subscribes to PhotonNetworkManager's rematch decisions and a
 * countdown starts. Both players saying yes opens the booster selection popup, while the cancel
 * button, Escape and an expired countdown all leave through CancelClick. Leaving notifies
 * gameMatchConcluded once, after a short delay.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using models;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ui.matchEnd;
using ui.screens;
using controls;
using services;
using utils;
using view.effects;


namespace ui
{
    /// <summary>
    /// A MenuItem whose Exit fades it out and destroys it. Awake must run before Init, because
    /// every UI reference is looked up there by fixed child path; a renamed or missing child makes
    /// Find return null, and the chained GetComponent call then throws a NullReferenceException.
    /// </summary>
    public class PopupMatchEnd : MenuItem
    {
        /// <summary>
        /// Id shared by the delayed rematch calls so that OnDestroy can kill them. Those calls
        /// carry no target, so DOTween.Kill(this) alone would not reach them.
        /// </summary>
        public const string REMATCH_BUTTON_CLICKED_TWEEN_ID = "REMATCH_BUTTON_CLICKED";
        /// <summary>
        /// Called by ConcludeGame, which clears it right after the first call. The cancel path,
        /// both Back handlers and an opponent's refusal can each reach ConcludeGame, but the
        /// listener runs only once per assignment.
        /// </summary>
        public Action gameMatchConcluded;

        //UI Elements
        private CanvasGroup mainCanvasGroup;
        /// <summary>
        /// Set by Init and read by every animation and by the rematch and cancel handlers, so none
        /// of them may run before Init.
        /// </summary>
        private MatchEndModel model;
        private Transform resultContainer;
        private TextMeshProUGUI textPlayer1Score;
        private Transform starsContainer;
        private Transform tournamentPhaseContainer;
        private TextMeshProUGUI textPlayer2Score;
        private Image player2Flag;
        private Image player1Flag;

        private Transform player1;
        private MMText player1Name;
        private ImageLoader player1Avatar;

        private Transform player2;
        private MMText player2Name;
        private ImageLoader player2Avatar;

        /// <summary>
        /// Local positions of the two player blocks, recorded in Awake before any animation moves
        /// them.
        /// </summary>
        private Vector3 player1Position;
        private Vector3 player2Position;


        private Button cancelButton;

        /// <summary>
        /// These four are assigned by the win or lose timeline from whichever result container it
        /// shows. They stay null for tournament and challenge matches, and CancelClick checks
        /// trophiesEarnedContainer for null before reading its position.
        /// </summary>
        private Transform trophiesEarnedContainer;
        private Transform coinsEarnedContainer;
        private TMP_Text trophiesEarnedText;
        private TMP_Text coinsEarnedText;
        /// <summary>
        /// Win or lose timeline built by Init. CancelClick ramps its timeScale down to zero, and
        /// OnDestroy kills it.
        /// </summary>
        private Sequence mainSequence;
        /// <summary>
        /// Set by the first CancelClick. Any later call returns at once, so the refusal message,
        /// the home-view handoff and the conclude call each happen only once.
        /// </summary>
        private bool isLeaving;

        private TMP_Text vsText;

        /// <summary>
        /// Rematch controls, revealed by RematchAvailableAnimation only when the model enables
        /// rematch.
        /// </summary>
        private Transform rematchContainer;
        private PlayerRematchIndicator player1Indicator;
        private PlayerRematchIndicator player2Indicator;
        private Button rematchButton;
        private RematchTimer rematchTimer;
        private Transform rematchParticles;
        private Transform rematchTextBubble;
        /// <summary>
        /// Set when the opponent sends a rematch decision, whether yes or no.
        /// </summary>
        private bool opponentRematch;

        /// <summary>
        /// Editor hook: when this is ticked, Update clears it and runs RunTest once. The test
        /// fields below feed the fake model that RunTest builds.
        /// </summary>
        public bool runTest;
        public bool testDidWin = true;
        public bool testIsOnFire;
        public int testCoinsWon;
        public int testTrophiesWon;
        public string testCoinBonusText = "Test test test";
        public MatchType testMatchType = MatchType.RANDOM;
        public int testRank;
        public int testLastRank;
        public int testTrophiesBonus;
        public SpecialAbilityType testBoosterUsed = SpecialAbilityType.VWAP;

        /// <summary>
        /// Fades the whole popup to transparent over 0.3 s and destroys the GameObject when the
        /// fade ends. The returned sequence lets the caller wait for the fade to finish.
        /// </summary>
        public override Tween Exit()
        {
            bool leavingRematch = player1Indicator.IsYes && opponentRematch;

            Sequence seq = DOTween.Sequence();
            seq.Append(mainCanvasGroup.DOFade(0, 0.3f));
            seq.AppendCallback(() =>
            {
                // Unity's overloaded null check is true once the object has been destroyed, so a
                // popup already torn down is not destroyed twice.
                if (gameObject != null)
                {
                    Destroy(gameObject);
                }
            });
            return seq;
        }

        /// <summary>
        /// Resolves every UI reference by child path and wires up the cancel and rematch buttons.
        /// The rematch timer's timedUp event is routed to CancelClick, so an expired countdown
        /// behaves exactly like declining.
        /// </summary>
        private void Awake()
        {
            cancelButton = transform.Find("ButtonCancel").GetComponent<Button>();
            cancelButton.onClick.AddListener(CancelClick);
            mainCanvasGroup = GetComponent<CanvasGroup>();

            resultContainer = transform.Find("ResultContainer");
            textPlayer1Score = resultContainer.Find("Player1Score").GetComponent<TextMeshProUGUI>();
            textPlayer2Score = resultContainer.Find("Player2Score").GetComponent<TextMeshProUGUI>();

            player1 = resultContainer.Find("Player1");
            player2 = resultContainer.Find("Player2");

            player1Position = player1.localPosition;
            player2Position = player2.localPosition;

            player1Name = player1.Find("PlayerName").GetComponent<MMText>();
            player1Avatar = player1.Find("PlayerImage").GetComponent<ImageLoader>();

            player2Name = player2.Find("PlayerName").GetComponent<MMText>();
            player2Avatar = player2.Find("PlayerImage").GetComponent<ImageLoader>();
            player1Flag = player1.Find("Flag/FlagMask/Country").GetComponent<Image>();
            player2Flag = player2.Find("Flag/FlagMask/Country").GetComponent<Image>();

            tournamentPhaseContainer = transform.Find("TournamentResult");

            rematchContainer = transform.Find("RematchContainer");
            player1Indicator = rematchContainer.Find("Player1Indicator").GetComponent<PlayerRematchIndicator>();
            player2Indicator = rematchContainer.Find("Player2Indicator").GetComponent<PlayerRematchIndicator>();
            rematchTextBubble = rematchContainer.Find("RematchBubble");
            // The speech bubble starts collapsed; OnRemoteRematchDecision scales it up when the
            // opponent answers.
            rematchTextBubble.transform.localScale = Vector3.zero;

            rematchButton = rematchContainer.Find("ButtonRematch").GetComponent<Button>();
            rematchButton.onClick.AddListener(RematchButtonClicked);
            rematchTimer = rematchButton.GetComponentInChildren<RematchTimer>();
            rematchTimer.timedUp += CancelClick;
            // Particle object under the rematch button, switched on by RematchButtonClicked.
            rematchParticles = rematchButton.transform.Find("RematchParticles");

            starsContainer = resultContainer.Find("Stars");

            vsText = transform.Find("VsText").GetComponent<TMP_Text>();
        }

        /// <summary>
        /// Escape acts as the cancel button. Because CancelClick checks isLeaving, repeated presses
        /// or a press after the countdown has fired do nothing.
        /// </summary>
        private void Update()
        {
            if (runTest)
            {
                runTest = false;
                RunTest();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelClick();
            }
        }

        /// <summary>
        /// Kills the stored timeline, the id-tagged rematch calls and every tween targeted at this
        /// object, so no queued callback touches destroyed UI. It then stops the countdown and
        /// calls Unregister, which unsubscribes from rematch events and turns event relaying off.
        /// </summary>
        void OnDestroy()
        {
            if (mainSequence != null)
            {
                mainSequence.Kill();
            }
            DOTween.Kill(REMATCH_BUTTON_CLICKED_TWEEN_ID);
            DOTween.Kill(this);
            rematchTimer.StopCounting();
            Unregister();
        }

        /// <summary>
        /// Must be called once after Awake with a populated model. Its gameResultModel is read
        /// without any null checks.
        /// </summary>
        public void Init(MatchEndModel model)
        {
            // Stops the SFX_TIME_RUNNING_OUT sound in case it is still playing when the popup
            // opens.
            SoundsManager.StopSound(SFX.SFX_TIME_RUNNING_OUT);

            this.model = model;
            // Records the outcome in MainUser's static lastGameWon before anything is shown.
            MainUser.lastGameWon = model.didUserWon;

            textPlayer1Score.text = model.userScore.ToString();
            textPlayer2Score.text = model.opponentScore.ToString();

            resultContainer.Find("TextGaveUp").gameObject.SetActive(model.isConcedeWin);

            // A winner's trophy count is shown without this match's gain. For example, 1223
            // trophies with 30 just earned shows 1193, and the result is clamped at 0 if the
            // earned amount is larger than the total. A loser's count is shown exactly as the
            // model gives it.
            if (model.didUserWon)
            {
                player1.Find("Trophies/TextLevel").GetComponent<TMP_Text>().text = Mathf.Max(model.userTrophies - model.gameResultModel.trophiesEarned, 0).ToString();
            }
            else
            {
                player1.Find("Trophies/TextLevel").GetComponent<TMP_Text>().text = model.userTrophies.ToString();
            }

            // The opponent's side shows opponentOldTrophies, not opponentNewTrophies.
            player2.Find("Trophies/TextLevel").GetComponent<TMP_Text>().text = model.opponentOldTrophies.ToString();

            player1Name.text = "You";
            player2Name.text = model.opponentName;

            player1Avatar.LoadImage(model.userAvatar);

            // A tutorial opponent gets a sprite from the onboarding sprite map, keyed by
            // opponentAvatar. Every other opponent's avatar is loaded through ImageLoader.
            if (model.isOpponentTutorialAvatar)
            {
                Sprite avatarSprite = onboarding.OnBoardingSpriteMap.GetAvatar(model.opponentAvatar);
                player2Avatar.GetComponent<Image>().sprite = avatarSprite;
            }
            else
            {
                player2Avatar.LoadImage(model.opponentAvatar);
            }

            player1Flag.sprite = CountrySprites.GetSprite(model.userCountry);
            player2Flag.sprite = CountrySprites.GetSprite(model.opponentCountry);

            resultContainer.Find("TextWin").gameObject.SetActive(model.didUserWon);
            resultContainer.Find("TextLose").gameObject.SetActive(!model.didUserWon);

            // Win headline: a give-up by either side reads TECHNICAL WIN!, exactly three stars
            // reads LANDSLIDE WIN!, and anything else reads YOU WIN!. On a loss only a give-up
            // changes the text; otherwise TextLose keeps the text it was authored with.
            if (model.didUserWon)
            {
                if (model.gameResultModel.resultState == GameState.PLAYER_GIVE_UP || model.gameResultModel.resultState == GameState.OPPONENT_GIVE_UP)
                {
                    resultContainer.Find("TextWin").GetComponent<TMP_Text>().text = "TECHNICAL WIN!";
                }
                else if (model.gameResultModel.starsCollected == 3)
                {
                    resultContainer.Find("TextWin").GetComponent<TMP_Text>().text = "LANDSLIDE WIN!";
                }
                else
                {
                    resultContainer.Find("TextWin").GetComponent<TMP_Text>().text = "YOU WIN!";
                }
            }
            else
            {
                if (model.gameResultModel.resultState == GameState.PLAYER_GIVE_UP || model.gameResultModel.resultState == GameState.OPPONENT_GIVE_UP)
                {
                    resultContainer.Find("TextLose").GetComponent<TMP_Text>().text = "TECHNICAL LOSS";
                }
            }

            // Star i is shown when starsCollected >= i. With 2 stars, star1 and star2 show and
            // star3 is hidden; any value of 3 or more shows all three.
            for (int i = 1; i <= 3; i++)
            {
                starsContainer.Find("star" + i).gameObject.SetActive(model.gameResultModel.starsCollected >= i);
            }

            // The cancel button has two child looks, Rematch and Normal, and exactly one of them
            // is active depending on whether rematch is offered.
            cancelButton.transform.Find("Normal").gameObject.SetActive(!model.isRematchEnabled);
            cancelButton.transform.Find("Rematch").gameObject.SetActive(model.isRematchEnabled);

            Debug.Log("match type is " + model.matchType);
            // Tournament and challenge matches play their own timelines, and the return values are
            // not kept. Every other match type plays the win or lose timeline, which is stored in
            // mainSequence.
            if (model.matchType == MatchType.Tournament)
            {
                PlayTournamentAnimation();
            }
            else if (model.matchType == MatchType.Challenge)
            {
                PlayChallengeAnimation();
            }
            else
            {
                if (model.didUserWon)
                {
                    mainSequence = PlayWinAnimation();
                }
                else
                {
                    mainSequence = PlayLoseAnimation();
                }
            }

            // Stars are hidden only for challenge matches.
            starsContainer.gameObject.SetActive(model.matchType != MatchType.Challenge);
        }

        /// <summary>
        /// Builds the loss timeline. The screen fades in starting at 0.3 s, and the LoseContainer
        /// fades in over 0.2 s at a start time equal to the enter sequence's own length. The
        /// container shows trophies lost, the lost booster card and any coins earned, and the
        /// rematch controls are added at that same time when enabled.
        /// </summary>
        private Sequence PlayLoseAnimation()
        {
            GetComponent<CanvasGroup>().alpha = 0;

            Sequence mainSequence = DOTween.Sequence().SetTarget(this);

            Sequence enterTweenSequence = ScreenEnterAnimation();
            mainSequence.Insert(0.3f, enterTweenSequence);

            // The start time is the enter sequence's own length, which is 0.3 s because
            // ScreenEnterAnimation holds a single 0.3 s fade. It is not measured from the 0.3 s
            // point where that sequence was inserted.
            float animationStartTime = enterTweenSequence.Duration(true);

            CanvasGroup container = transform.Find("LoseContainer").GetComponent<CanvasGroup>();
            container.gameObject.SetActive(true);
            trophiesEarnedContainer = container.transform.Find("EarnedTrophies");
            trophiesEarnedText = trophiesEarnedContainer.Find("Text").GetComponent<TMP_Text>();
            // The trophies block is shown only when trophiesEarned is negative. The number keeps
            // its own minus sign, so -12 displays as " -12".
            trophiesEarnedText.text = " " + model.gameResultModel.trophiesEarned;
            trophiesEarnedContainer.gameObject.SetActive(model.gameResultModel.trophiesEarned < 0);

            Transform boosterLostContainer = container.transform.Find("BoosterLost");
            // The booster card appears only when an ability was used and the result says the
            // booster was lost. Otherwise the trophies block is moved to x = 0 so it sits alone in
            // the middle.
            if (model.abilityUsed == SpecialAbilityType.None || !model.gameResultModel.lostBooster)
            {
                boosterLostContainer.gameObject.SetActive(false);
                trophiesEarnedContainer.localPosition = new Vector3(0f, trophiesEarnedContainer.localPosition.y, trophiesEarnedContainer.localPosition.z);
            }
            else
            {
                // A generic card prefab is given an AbilityCard component at runtime, tilted by 2
                // degrees, and placed at CardPosition at 0.6 scale.
                AbilityCard card = PrefabManager.InstantiatePrefab(PrefabTypes.UI.ItemCard).AddComponent<AbilityCard>();
                card.Init(model.abilityUsed);
                card.SetCardRotation(new Vector3(0, 0, 2));
                card.Show(false);
                card.transform.SetParent(boosterLostContainer.Find("CardPosition"));
                card.transform.localPosition = Vector3.zero;
                card.transform.localScale = Vector3.one * 0.6f;
            }

            Transform coinsEarnedContainer = container.transform.Find("EarnedCoins");
            coinsEarnedContainer.Find("Text").GetComponent<TMP_Text>().text = model.gameResultModel.coinsEarned.ToString();
            // The coins block is shown only for a positive coin amount.
            coinsEarnedContainer.gameObject.SetActive(model.gameResultModel.coinsEarned > 0);

            container.alpha = 0;

            mainSequence.Insert(animationStartTime, container.DOFade(1, 0.2f));

            if (model.isRematchEnabled)
            {
                mainSequence.Insert(animationStartTime, RematchAvailableAnimation());
            }

            return mainSequence;
        }

        /// <summary>
        /// Builds the win timeline as absolute insert times on one sequence, with
        /// animationStartTime acting as a moving cursor. The order is: result panel scale-in, stars
        /// one by one, the trophy and coin containers with their count-ups, an optional on-fire
        /// multiplier phase, an optional rank reveal, the rematch controls, and finally the cancel
        /// button. Each step adds a fixed gap to the cursor, so changing one step's length only
        /// moves the later steps if that gap is changed too.
        /// </summary>
        private Sequence PlayWinAnimation()
        {
            UserState userState = MainUser.Instance.GetUserState();

            GetComponent<CanvasGroup>().alpha = 0;

            Sequence mainSequence = DOTween.Sequence().SetTarget(this);

            Sequence enterTweenSequence = ScreenEnterAnimation();
            mainSequence.Insert(0.3f, enterTweenSequence);

            float animationStartTime = enterTweenSequence.Duration(true);

            resultContainer.localScale = Vector3.zero;

            mainSequence.Insert(animationStartTime,
                resultContainer.DOScale(1, 0.3f)
                    .SetEase(Ease.OutBack));

            CanvasGroup container = transform.Find("WonContainer").GetComponent<CanvasGroup>();
            trophiesEarnedContainer = container.transform.Find("EarnedTrophies");
            coinsEarnedContainer = container.transform.Find("EarnedCoins");
            Transform onFireItem = transform.Find("WonContainer/OnFire");

            // Everything that pops in later starts at scale zero or inactive, so the first frames
            // show only the result panel.
            cancelButton.transform.localScale = Vector3.zero;
            trophiesEarnedContainer.localScale = Vector3.zero;
            coinsEarnedContainer.localScale = Vector3.zero;
            onFireItem.gameObject.SetActive(false);
            Transform rank = container.transform.Find("Rank");
            rank.gameObject.SetActive(false);

            container.gameObject.SetActive(true);
            container.alpha = 0;

            TMP_Text trophiesBonusText = trophiesEarnedContainer.Find("BonusText").GetComponent<TMP_Text>();
            // The BonusText on the prefab works as a template: every '5' character in it is
            // replaced with the bonus value, so a bonus of 10 turns each 5 into 10. When the bonus
            // is not positive, the text is cleared.
            if (model.gameResultModel.trophiesBonus > 0)
            {
                trophiesBonusText.text = trophiesBonusText.text.Replace("5", model.gameResultModel.trophiesBonus.ToString());
            }
            else
            {
                trophiesBonusText.text = string.Empty;
            }

            TMP_Text coinBonusText = coinsEarnedContainer.Find("BonusText").GetComponent<TMP_Text>();
            // A null coin bonus text is shown as empty.
            coinBonusText.text = model.gameResultModel.coinsEarnedText != null ? model.gameResultModel.coinsEarnedText : string.Empty;

            trophiesEarnedText = trophiesEarnedContainer.Find("Text").GetComponent<TMP_Text>();
            coinsEarnedText = coinsEarnedContainer.Find("Text").GetComponent<TMP_Text>();

            // The count-ups write these texts later; they start blank so no stale value shows
            // before that.
            trophiesEarnedText.text = string.Empty;
            coinsEarnedText.text = string.Empty;

            animationStartTime += 0.2f;

            for (int i = 1; i <= model.gameResultModel.starsCollected; i++)
            {
                Transform star = starsContainer.Find("star" + i);
                star.localScale = Vector3.zero;

                // With the 0.3 s enter length, the cursor is 0.5 s at this point, so star i starts
                // at 0.5 + 0.3·i: 0.8, 1.1 and 1.4 s for three stars.
                float starAnimationStart = animationStartTime + i * 0.3f;

                // Each of the three stars lands with its own sound.
                if (i == 1)
                {
                    mainSequence.InsertCallback(starAnimationStart, () => SoundsManager.PlaySound(SFX.SFX_NEW_MATCH_END_STAR_LAND_01, 0, 0.9f));
                }
                else if (i == 2)
                {
                    mainSequence.InsertCallback(starAnimationStart, () => SoundsManager.PlaySound(SFX.SFX_NEW_MATCH_END_STAR_LAND_03, 0, 0.9f));
                }
                else if (i == 3)
                {
                    mainSequence.InsertCallback(starAnimationStart, () => SoundsManager.PlaySound(SFX.SFX_NEW_MATCH_END_STAR_LAND_05, 0, 0.9f));
                }

                // Each star grows to 1.6 over 0.3 s and then settles back to 1, while its matching
                // StarPS particle system fires 0.2 s after the star starts.
                mainSequence.Insert(
                    starAnimationStart,
                    star.DOScale(1.6f, 0.3f)
                        .SetEase(Ease.OutQuad));
                mainSequence.Insert(
                    starAnimationStart + 0.3f,
                    star.DOScale(1.0f, MINIMUM_ACTION_DURATION)
                        .SetEase(Ease.InQuad));

                ParticleSystem particleSystem = starsContainer.Find("StarPS" + i).GetComponent<ParticleSystem>();
                mainSequence.InsertCallback(starAnimationStart + 0.2f, particleSystem.Play);
            }

            // Moves the cursor past the star phase plus one extra 0.3 s slot. With 2 stars it goes
            // from 0.5 to 1.4 s; with 0 stars it still moves forward 0.3 s.
            animationStartTime += 0.3f * (model.gameResultModel.starsCollected + 1);

            mainSequence.Insert(animationStartTime, container.DOFade(1, 0.2f));

            animationStartTime += 0.3f;

            mainSequence.InsertCallback(
                animationStartTime, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_MATCH_END_ON_FIRE_TROPHY, 0, 0.9f);
                });
            mainSequence.Insert(
                animationStartTime,
                trophiesEarnedContainer.DOScale(1, 0.3f)
                    .SetEase(Ease.OutBack));

            animationStartTime += 0.4f;

            float countUpDuration = 0.6f;

            // When on fire, the first count-up stops at the base prize, which is the earned amount
            // divided by the multiplier in integer math. For example, 30 with x2 gives 15, and 31
            // also gives 15. The multiplier phase later counts on from there to the full amount.
            int targetTrophies = model.gameResultModel.trophiesEarned;
            if (model.gameResultModel.isOnFire)
            {
                targetTrophies /= model.gameResultModel.onFireMultiplier;
            }

            mainSequence.InsertCallback(
                animationStartTime, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_MATCH_END_ON_FIRE_COUNTUP, 0, 0.9f);
                });
            mainSequence.Insert(
                animationStartTime,
                CountUpTrophies(0, targetTrophies, countUpDuration));

            animationStartTime += countUpDuration + 0.3f;

            mainSequence.InsertCallback(
                animationStartTime, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_MATCH_END_ON_FIRE_TROPHY, 0, 0.9f);
                });
            mainSequence.Insert(
                animationStartTime,
                coinsEarnedContainer.DOScale(1, 0.3f)
                    .SetEase(Ease.OutBack));

            animationStartTime += 0.4f;

            int targetCoins = model.gameResultModel.coinsEarned;
            if (model.gameResultModel.isOnFire)
            {
                targetCoins /= model.gameResultModel.onFireMultiplier;
            }

            mainSequence.InsertCallback(
                animationStartTime, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_MATCH_END_ON_FIRE_COUNTUP, 0, 0.9f);
                });

            mainSequence.Insert(
                animationStartTime,
                CountUpCoins(0, targetCoins, countUpDuration));

            animationStartTime += countUpDuration + 0.2f;

            // The rank block is revealed only when rank is positive.
            bool hasRankUpdate = model.gameResultModel.rank > 0;

            // On-fire phase: the coin bonus text fades out, the OnFire badge springs in with an
            // elastic ease, and its label reads, for example, X2 PRIZES. Then, 1.7 s after the
            // badge appears, both counters run from their base amounts to the full amounts over
            // 1.5 s with particle bursts.
            if (model.gameResultModel.isOnFire)
            {
                mainSequence.Insert(animationStartTime + 0.2f, coinBonusText.DOFade(0, 0.2f));

                animationStartTime += 0.4f;

                mainSequence.InsertCallback(
                    animationStartTime, () =>
                    {
                        onFireItem.gameObject.SetActive(true);
                        SoundsManager.PlaySound(SFX.SFX_MATCH_END_ON_FIRE, 0, 0.9f);
                    });
                // The badge starts from MINIMUM_ACTION_DURATION used as a uniform scale, rather
                // than from zero, before its elastic pop to 1.15.
                onFireItem.localScale = Vector3.one * MINIMUM_ACTION_DURATION;
                mainSequence.Insert(
                    animationStartTime,
                    onFireItem.DOScale(1.15f, 1f)
                        .SetEase(Ease.OutElastic, 0.3f));

                animationStartTime += 1.1f;

                TMP_Text onFireText = onFireItem.Find("Text").GetComponent<TMP_Text>();
                onFireText.text = $"X{model.gameResultModel.onFireMultiplier} PRIZES";

                onFireText.color = new Color(onFireText.color.r, onFireText.color.g, onFireText.color.b, 0);
                mainSequence.Insert(animationStartTime, onFireText.DOFade(1, 0.2f));

                animationStartTime += 0.6f;

                mainSequence.InsertCallback(
                    animationStartTime, () =>
                    {
                        SoundsManager.PlaySound(SFX.SFX_MATCH_END_ON_FIRE_DOUBLING_PRIZE, 0, 0.9f);
                    });

                mainSequence.Insert(
                    animationStartTime,
                    CountUpTrophies(targetTrophies, model.gameResultModel.trophiesEarned, 1.5f));
                mainSequence.Insert(
                    animationStartTime,
                    CountUpCoins(targetCoins, model.gameResultModel.coinsEarned, 1.5f));

                ParticleSystem coinsParticleSystem = coinsEarnedContainer.Find("Particles").GetComponent<ParticleSystem>();
                mainSequence.InsertCallback(animationStartTime, coinsParticleSystem.Play);
                ParticleSystem trophiesParticleSystem = trophiesEarnedContainer.Find("Particles").GetComponent<ParticleSystem>();
                mainSequence.InsertCallback(animationStartTime, trophiesParticleSystem.Play);

                // The cursor moves forward 1.0 s while the multiplied count-ups last 1.5 s, so
                // whatever comes next starts during their final 0.5 s.
                animationStartTime += countUpDuration + 0.4f;

                // When a rank follows, the multiplier label fades out 0.5 s after the cursor, at
                // the same moment the rank block starts to scale in.
                if (hasRankUpdate)
                {
                    mainSequence.Insert(animationStartTime + 0.5f, onFireText.DOFade(0, 0.2f));
                }
            }

            // The rematch controls are placed at the cursor before the rank phase moves it, so
            // they appear alongside the rank reveal.
            if (model.isRematchEnabled)
            {
                mainSequence.Insert(animationStartTime, RematchAvailableAnimation());
            }

            // When on fire, the rank block is lifted 50 units up front. Without on fire, the whole
            // won container instead slides up 120 units while the rank block scales in to 1.5.
            if (hasRankUpdate)
            {
                rank.gameObject.SetActive(true);
                if (model.gameResultModel.isOnFire)
                {
                    rank.localPosition += 50 * Vector3.up;
                }

                // The rank prefab is placed at MasterLeagueRankPosition and initialized with the
                // current rank and the last rank.
                MastersLeagueRank rankItem = PrefabManager.InstantiatePrefab<MastersLeagueRank>(PrefabTypes.MasterLeague.MasterLeagueRank);
                rankItem.transform.SetParent(rank.Find("MasterLeagueRankPosition"));
                rankItem.transform.localPosition = Vector3.zero;
                rankItem.transform.localScale = Vector3.one;

                int playerMasterRank = model.gameResultModel.rank;
                int playerOldMasterRank = model.gameResultModel.lastRank;
                rankItem.Init(playerMasterRank, playerOldMasterRank);


                rank.transform.localScale = Vector3.zero;

                animationStartTime += 0.5f;

                if (!model.gameResultModel.isOnFire)
                {
                    mainSequence.Insert(
                        animationStartTime,
                        container.transform.DOLocalMoveY(container.transform.localPosition.y + 120, 0.3f)
                            .SetEase(Ease.OutExpo));
                }

                mainSequence.Insert(
                    animationStartTime,
                    rank.transform.DOScale(Vector3.one * 1.5f, 0.3f)
                        .SetEase(Ease.OutBack));

                animationStartTime += 0.3f;

                // A non-zero last rank triggers the rank item's own animation and adds 2.5 s
                // before the cancel button appears. A last rank of 0 only plays the no-animation
                // sound, with no extra wait.
                if (playerOldMasterRank != 0)
                {
                    mainSequence.InsertCallback(
                        animationStartTime,
                        () =>
                        {
                            rankItem.Animate();
                        });
                    animationStartTime += 2.5f;
                }
                else
                {
                    mainSequence.InsertCallback(
                        animationStartTime,
                        () =>
                        {
                            SoundsManager.PlaySound(SFX.SFX_MATCH_END_RANK_NO_ANIMATION, 0, 0.9f);
                        });
                }
            }

            // The cancel button pops in last, at the final cursor position, with its sound. When
            // rematch is on, RematchAvailableAnimation has already scaled it to 0.85 earlier, and
            // this later tween takes it to 1.
            mainSequence.Insert(
                animationStartTime,
                cancelButton.transform.DOScale(1, 0.3f)
                    .SetEase(Ease.OutBack));

            mainSequence.InsertCallback(
                animationStartTime, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_MATCH_END_OK_BUTTON, 0, 0.9f);
                });

            return mainSequence;
        }

        /// <summary>
        /// Returns a sub-sequence that the caller places on its own timeline. A float tween from
        /// 'from' to 'target' writes the truncated value into coinsEarnedText on every update,
        /// while three short punches at 0, 0.15 and 0.3 s pulse the container. coinsEarnedText and
        /// coinsEarnedContainer must already be set, which PlayWinAnimation does first.
        /// </summary>
        private Sequence CountUpCoins(int from, int target, float countUpDuration)
        {
            Sequence mainSequence = DOTween.Sequence();

            mainSequence.Insert(0, DOTween.To(value =>
                                     {
                                         coinsEarnedText.text = $"{(int) value}";
                                     },
                                 from, target, countUpDuration));

            for (int i = 0; i < 3; i++)
            {
                mainSequence.Insert(0.15f * i,
                    coinsEarnedContainer.DOPunchScale(Vector3.one * 0.07f, 0.15f, 2, 0.7f));
            }

            return mainSequence;
        }

        /// <summary>
        /// Same as the coin count-up, but it writes into trophiesEarnedText with a '+' prefix and
        /// uses four punches, at 0 through 0.45 s. A target below 'from' counts downward.
        /// </summary>
        private Sequence CountUpTrophies(int from, int target, float countUpDuration)
        {
            Sequence mainSequence = DOTween.Sequence();

            mainSequence.Insert(0, DOTween.To(value =>
                                     {
                                         trophiesEarnedText.text = $"+{(int) value}";
                                     },
                                 from, target, countUpDuration));

            for (int i = 0; i < 4; i++)
            {
                mainSequence.Insert(0.15f * i,
                    trophiesEarnedContainer.DOPunchScale(Vector3.one * 0.07f, 0.15f, 2, 0.7f));
            }

            return mainSequence;
        }

        /// <summary>
        /// Shows the tournament panel, faded in over 0.3 s starting at 0.8 s. Only the child whose
        /// name equals TournamentTree.TournamentStage is enabled; if no child's name matches, every
        /// stage stays hidden.
        /// </summary>
        private Sequence PlayTournamentAnimation()
        {
            tournamentPhaseContainer.gameObject.SetActive(true);
            GetComponent<CanvasGroup>().alpha = 0;

            Sequence mainSequence = DOTween.Sequence().SetTarget(this);

            Sequence enterTweenSequence = ScreenEnterAnimation();
            mainSequence.Insert(0.3f, enterTweenSequence);

            CanvasGroup container = tournamentPhaseContainer.GetComponent<CanvasGroup>();
            container.alpha = 0;
            mainSequence.Insert(0.8f, container.DOFade(1, 0.3f));

            foreach (Transform stage in tournamentPhaseContainer)
            {
                stage.gameObject.SetActive(stage.name == TournamentTree.TournamentStage);
            }

            return mainSequence;
        }

        /// <summary>
        /// Challenge timeline: it starts 0.3 s after the enter fade's length. The booster exchange
        /// plays only when challenge boosters are enabled in Configurations, the user used an
        /// ability, and the result says the winner gets boosters. The rematch controls then follow
        /// 1.2 s after the exchange ends, or right at the start point when there is no exchange.
        /// </summary>
        private Sequence PlayChallengeAnimation()
        {
            GetComponent<CanvasGroup>().alpha = 0;

            Sequence mainSequence = DOTween.Sequence().SetTarget(this);

            Sequence enterTweenSequence = ScreenEnterAnimation();
            mainSequence.Insert(0.3f, enterTweenSequence);

            float animationStartTime = enterTweenSequence.Duration(true);
            animationStartTime += 0.3f;

            if (model.abilityUsed == SpecialAbilityType.None)
                Debug.Log("No boosters used in this match, skipping card animtions");

            if (Configurations.general.boosterChallengeEnabled && model.abilityUsed != SpecialAbilityType.None && model.gameResultModel.winnerGetBoosters)
            {
                Sequence earnCardSequence = EarnCardAnimation();
                mainSequence.Insert(animationStartTime, earnCardSequence);

                animationStartTime += earnCardSequence.Duration(true) + 1.2f;
            }

            if (model.isRematchEnabled)
            {
                mainSequence.Insert(animationStartTime, RematchAvailableAnimation());
            }

            return mainSequence;
        }

        /// <summary>
        /// Builds both players' cards in ChallengeResultContainer and animates the exchange. The
        /// loser's card moves to one world unit beside the winner's card while the winner's card
        /// nudges one unit the other way, and an explosion particle plays on the winner's slot at
        /// 0.9 s. The target x values are read when the sequence is built.
        /// </summary>
        private Sequence EarnCardAnimation()
        {
            Debug.Log("Player ability " + model.abilityUsed);
            Debug.Log("Opponent ability " + model.opponentAbilityUsed);

            CanvasGroup container = transform.Find("ChallengeResultContainer").GetComponent<CanvasGroup>();
            container.gameObject.SetActive(true);
            container.alpha = 0;

            Transform yourCardContainer = container.transform.Find("YourCardPosition");
            AbilityCard cardItem = PrefabManager.InstantiatePrefab(PrefabTypes.UI.ItemCard).AddComponent<AbilityCard>();
            cardItem.Init(model.abilityUsed);
            cardItem.SetCardRotation(new Vector3(0, 0, 0.5f));
            cardItem.Show(false);
            cardItem.transform.SetParent(yourCardContainer);
            cardItem.transform.localPosition = Vector3.zero;
            cardItem.transform.localScale = Vector3.one;

            Transform opponentCardContainer = container.transform.Find("OpponentCardPosition");
            AbilityCard opponentCardItem = PrefabManager.InstantiatePrefab(PrefabTypes.UI.ItemCard).AddComponent<AbilityCard>();
            opponentCardItem.Init(model.opponentAbilityUsed);
            opponentCardItem.SetCardRotation(new Vector3(0, 0, 0.5f));
            opponentCardItem.Show(false);
            opponentCardItem.transform.SetParent(opponentCardContainer);
            opponentCardItem.transform.localPosition = Vector3.zero;
            opponentCardItem.transform.localScale = Vector3.one;

            TMP_Text resultText = container.transform.Find("ResultText").GetComponent<TMP_Text>();
            Transform logo = container.transform.Find("Logo");

            Sequence mainSequence = DOTween.Sequence();
            mainSequence.Insert(0, container.DOFade(1, 0.2f));

            mainSequence.InsertCallback(0, () => SoundsManager.PlaySound(SFX.SFX_BOOSTER_CHALLENGE, 0, 0.9f));

            if (model.didUserWon)
            {
                mainSequence.Insert(0.8f,
                    logo.DOPunchScale(Vector3.one * 0.08f, 0.7f, 10, 1));

                mainSequence.Insert(0.8f,
                    opponentCardContainer.DOMoveX(yourCardContainer.position.x + 1f, 0.5f)
                        .SetEase(Ease.OutBack));

                mainSequence.Insert(1f,
                    yourCardContainer.DOMoveX(yourCardContainer.position.x - 1f, 0.2f)
                        .SetEase(Ease.OutSine));

                resultText.text = "Won opponent's booster!";

                mainSequence.InsertCallback(0.9f, () =>
                {
                    var particle = OnScreenEffects.SmallExplosionParticles();
                    particle.transform.position = yourCardContainer.transform.position;
                    particle.Play();
                });
            }
            else
            {
                mainSequence.Insert(0.8f,
                    yourCardContainer.DOMoveX(opponentCardContainer.position.x - 1f, 0.5f)
                        .SetEase(Ease.OutBack));

                mainSequence.Insert(1f,
                    opponentCardContainer.DOMoveX(opponentCardContainer.position.x + 1f, 0.2f)
                        .SetEase(Ease.OutSine));

                resultText.text = "Opponent won your booster";

                mainSequence.InsertCallback(0.9f, () =>
                {
                    var particle = OnScreenEffects.SmallExplosionParticles();
                    particle.transform.position = opponentCardContainer.transform.position;
                    particle.Play();
                });
            }

            return mainSequence;
        }

        /// <summary>
        /// Reveals the rematch controls. It hides and zero-scales the buttons and the Wins object,
        /// subscribes through Register, then fades the container in and pops the cancel button (to
        /// 0.85) and the rematch button (to 1) with elastic eases. The 7 s countdown starts at the
        /// sequence's first frame. The subscription happens when the sequence is built, not when it
        /// plays.
        /// </summary>
        private Sequence RematchAvailableAnimation()
        {
            Sequence mainSequence = DOTween.Sequence();

            Transform wins = rematchContainer.Find("Wins");

            rematchContainer.gameObject.SetActive(true);
            rematchContainer.GetComponent<CanvasGroup>().alpha = 0;

            cancelButton.transform.localScale = Vector3.zero;
            rematchButton.transform.localScale = Vector3.zero;
            wins.localScale = Vector3.zero;
            wins.gameObject.SetActive(false);

            Register();

            UserState userState = MainUser.Instance.GetUserState();
            rematchButton.GetComponentInChildren<TMP_Text>().text = "Rematch";

            mainSequence.Insert(
                0,
                rematchContainer.GetComponent<CanvasGroup>().DOFade(1, MINIMUM_ACTION_DURATION));

            mainSequence.Insert(
                0,
                cancelButton.transform.DOScale(0.85f, 0.5f)
                    .SetEase(Ease.OutElastic, 1, 2f));

            mainSequence.Insert(
                0,
                wins.transform.DOScale(1, 0.5f)
                    .SetEase(Ease.OutElastic, 1, 2f));

            mainSequence.Insert(
                0,
                rematchButton.transform.DOScale(1, 0.5f)
                    .SetEase(Ease.OutElastic, 1, 2f));

            mainSequence.InsertCallback(0, StartTimer);

            return mainSequence;
        }

        /// <summary>
        /// Plays the win or lose cue as soon as it is called, not when the returned sequence plays,
        /// and returns a 0.3 s fade of the main canvas group up from alpha 0.
        /// </summary>
        private Sequence ScreenEnterAnimation()
        {
            GetComponent<CanvasGroup>().alpha = 0;

            Sequence mainSequence =
                DOTween.Sequence().SetTarget(this);

            if (model.didUserWon)
            {
                SoundsManager.PlaySound(SFX.CUE_WIN_SEQUENCE, 0, 0.9f);
            }
            else
            {
                SoundsManager.PlaySound(SFX.CUE_LOSE_SEQUENCE, 0, 0.9f);
            }

            mainSequence.Insert(0,
                mainCanvasGroup.DOFade(1, 0.3f));

            return mainSequence;
        }

        /// <summary>
        /// Single exit path for the cancel button, Escape and an expired countdown. It clears
        /// buffered network events, eases the win or lose timeline's timeScale from 1 to 0 over 0.5
        /// s, disables both buttons, sends the opponent a refusal, and stops the countdown.
        /// gameMatchConcluded runs 0.3 s later.
        /// </summary>
        void CancelClick()
        {
            Debug.Log("CancelClick");
            if (isLeaving)
            {
                return;
            }

            PhotonNetworkManager.ClearEventsBuffer();

            if (mainSequence != null)
            {
                DOTween.To(value =>
                {
                    mainSequence.timeScale = value;
                }, 1, 0, 0.5f).SetTarget(this);
            }

            cancelButton.interactable = false;
            isLeaving = true;

            PhotonNetworkManager.Instance.SendRematchDecision(false);
            cancelButton.interactable = false;
            rematchButton.interactable = false;

            rematchTimer.StopCounting();

            // Only when TournamentID is null does the home view receive the results. When no win
            // or lose timeline ran, trophiesEarnedContainer is null and Vector3.zero is passed in
            // its place.
            if (PhotonNetworkManager.Instance.TournamentID == null)
            {
                ArenaSelectView homeView = AppManager.Flow.GetSection(AppPlace.Home)
                    .GetComponent<ArenaSelectView>();
                List<Vector3> starPositions = new List<Vector3>();
                List<Vector3> starRotations = new List<Vector3>();
                // Gathers the world positions and local rotations of the collected stars, from
                // star1 up to starsCollected.
                for (int i = 1; i <= model.gameResultModel.starsCollected; i++)
                {
                    starPositions.Add(starsContainer.Find("star" + i).position);
                    starRotations.Add(starsContainer.Find("star" + i).localEulerAngles);
                }

                homeView.ReturnFromGame(model,
                                        trophiesEarnedContainer == null ? Vector3.zero : trophiesEarnedContainer.position,
                                        starPositions,
                                        starRotations);
            }

            // This DelayedCall is targeted at this object, so destroying the popup within the 0.3
            // s also cancels ConcludeGame.
            DOVirtual.DelayedCall(0.3f, () =>
            {
                ConcludeGame();
            }).SetTarget(this);
        }

        /// <summary>
        /// Runs the listener at most once; clearing it afterwards makes every later call a no-op.
        /// </summary>
        void ConcludeGame()
        {
            if (gameMatchConcluded != null)
            {
                gameMatchConcluded();
                gameMatchConcluded = null;
            }
        }

        /// <summary>
        /// Subscribes to remote rematch decisions right away but turns on
        /// PhotonNetworkManager.RelayEvents only after 1 s. Unregister undoes both.
        /// </summary>
        void Register()
        {
            DOVirtual.DelayedCall(1f, () => { PhotonNetworkManager.RelayEvents = true; });
            PhotonNetworkManager.onRematchDecision += OnRemoteRematchDecision;
        }

        void Unregister()
        {
            PhotonNetworkManager.onRematchDecision -= OnRemoteRematchDecision;
            PhotonNetworkManager.RelayEvents = false;
        }

        /// <summary>
        /// The opening rematch window is 7 s; a rematch answer from either side restarts it at 15
        /// s.
        /// </summary>
        void StartTimer()
        {
            rematchTimer.StartCounting(7f);
        }

        /// <summary>
        /// Marks the local player as accepted immediately, locks both buttons and fades the cancel
        /// button out. If the opponent has already said yes, the countdown stops; otherwise it
        /// restarts at 15 s to wait for their answer. The yes itself is sent 0.5 s later.
        /// </summary>
        void RematchButtonClicked()
        {
            player1Indicator.SetPlayer(true, "YOU");

            rematchButton.interactable = false;

            SoundsManager.PlaySound(SFX.SFX_ACADEMY_PROGRESS_POPCORN, 0, 0.9f);

            cancelButton.interactable = false;
            cancelButton.GetComponent<CanvasGroup>().DOFade(0, 0.25f);
            rematchParticles.gameObject.SetActive(true);
            if (player2Indicator.IsYes)
            {
                rematchTimer.StopCounting();
            }
            else
            {
                rematchTimer.StartCounting(15);
            }

            // Captured at click time so the delayed call knows who answered first. If the opponent
            // had accepted already, the booster popup opens here. If their yes arrives later, even
            // during the 0.5 s delay, OnRemoteRematchDecision opens it, because player1Indicator
            // is already yes by then.
            bool opponentAcceptedBeforeClick = player2Indicator.IsYes;
            DOVirtual.DelayedCall(0.5f, () =>
            {
                PhotonNetworkManager.Instance.SendRematchDecision(true);
                if (opponentAcceptedBeforeClick && player1Indicator.IsYes)
                {
                    OpenBoosterSelectForRematch();
                }
            }).SetId(REMATCH_BUTTON_CLICKED_TWEEN_ID);
        }

        /// <summary>
        /// Shows the opponent's answer in their indicator and speech bubble. On yes with the local
        /// player already accepted, the countdown stops and the booster popup opens after 0.5 s; on
        /// yes otherwise, the countdown restarts at 15 s. On no, the countdown stops and rematch is
        /// disabled. If the local player had already accepted, gameMatchConcluded runs after 2 s;
        /// otherwise leaving is left to the cancel button or Escape.
        /// </summary>
        void OnRemoteRematchDecision(bool isYes)
        {
            player2Indicator.SetPlayer(isYes, model.opponentName);
            rematchTextBubble.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
            rematchTextBubble.GetComponentInChildren<TMP_Text>().text = isYes ? "Let's play again!" : "Gotta go!";

            opponentRematch = true;

            if (isYes)
            {
                SoundsManager.PlaySound(SFX.SFX_ACADEMY_PROGRESS_POPCORN, 0, 0.9f);
                if (player1Indicator.IsYes)
                {
                    rematchTimer.StopCounting();

                    DOVirtual.DelayedCall(0.5f, OpenBoosterSelectForRematch).SetId(REMATCH_BUTTON_CLICKED_TWEEN_ID);
                }
                else
                {
                    rematchTimer.StartCounting(15);
                }
            }
            else
            {
                rematchTimer.StopCounting();
                rematchButton.interactable = false;

                if (player1Indicator.IsYes)
                {
                    DOVirtual.DelayedCall(2.0f, ConcludeGame).SetTarget(this);
                }

            }
        }

        /// <summary>
        /// Opens the booster selection popup with the configured challenge restrictions. A winner
        /// of a match where the winner gets boosters has the opponent's booster preselected when
        /// its configured rarity is higher than their own.
        /// </summary>
        void OpenBoosterSelectForRematch()
        {
            PopupBoosterSelect popupBoosterSelect = AppManager.Instance.flow.GoToPlace(AppPlace.PopupBoosterSelect).GetComponent<PopupBoosterSelect>();
            popupBoosterSelect.Init(Configurations.general.challengePreventedBoosters);

            if (model.didUserWon &&
                model.gameResultModel.winnerGetBoosters &&
               SpecialAbility.GetConfigModel(model.opponentAbilityUsed).rarity > SpecialAbility.GetConfigModel(model.abilityUsed).rarity)
            {
                popupBoosterSelect.SelectBoosterCard(model.opponentAbilityUsed);
            }

            // Backing out of booster selection returns to the home view without results and
            // concludes the game.
            popupBoosterSelect.OnBackClicked += () =>
            {
                ArenaSelectView homeView = AppManager.Flow.GetSection(AppPlace.Home)
                                                      .GetComponent<ArenaSelectView>();
                homeView.ReturnFromGame(null, Vector3.zero, null, null);
                ConcludeGame();
            };

            // Choosing an ability opens the matchmaking waiting popup, seeded with the opponent's
            // name, new trophy count and country. It starts the estimate timer and sends the
            // choice to the opponent. Backing out of that popup also closes the network room
            // before concluding.
            popupBoosterSelect.onAbilitySelect += selectedAbility =>
            {
                MatchmakingInProgressPopup matchmakingInProgressPopup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupMatchMakingWaiting).GetComponent<MatchmakingInProgressPopup>();

                UserState userState = new UserState();
                userState.userName = model.opponentName;
                userState.trophies = model.opponentNewTrophies;
                userState.country = model.opponentCountry;

                matchmakingInProgressPopup.StartChallenge(userState, true);
                matchmakingInProgressPopup.StartTimer(Configurations.general.challengeEstimatedSeconds);
                matchmakingInProgressPopup.OnBackClicked += () =>
                {
                    ArenaSelectView homeView = AppManager.Flow.GetSection(AppPlace.Home)
                                                          .GetComponent<ArenaSelectView>();
                    homeView.ReturnFromGame(null, Vector3.zero, null, null);
                    PhotonNetworkManager.Instance.CloseRoom();
                    ConcludeGame();
                };

                PhotonNetworkManager.Instance.SendAbilitySelect(selectedAbility);
            };
        }

        /// <summary>
        /// Editor test: builds a MatchEndModel with fixed scores, trophies and countries plus the
        /// test inspector fields, with rematch disabled and two stars, and runs it through Init
        /// like a real result.
        /// </summary>
        void RunTest()
        {
            UserState userState = MainUser.Instance.GetUserState();

            MatchEndModel model = new MatchEndModel
            {
                userName = StringUtilities.LocalizeName("TestPlayer"),
                userAvatar = String.Empty,
                userTrophies = 1223,
                userScore = 211,
                userCountry = "IL",
                opponentName = "TestOpponent",
                opponentAvatar = string.Empty,
                opponentNewTrophies = 666,
                opponentScore = 418,
                opponentCountry = "IL",
                didUserWon = testDidWin,
                isRematchEnabled = false,
                abilityUsed = testBoosterUsed,
                opponentAbilityUsed = SpecialAbilityType.VWAP,
                isUnlockMessage = false,
                matchType = testMatchType,

                gameResultModel = new GameResultModel
                {
                    isOnFire = testIsOnFire,
                    coinsEarned = testCoinsWon,
                    starsCollected = 2,
                    trophiesEarned = testTrophiesWon,
                    rank = testRank,
                    lastRank = testLastRank,
                    winnerGetBoosters = true,
                    coinsEarnedText = testCoinBonusText,
                    trophiesBonus = testTrophiesBonus
                }
            };

            Init(model);

            // Removes every timedUp handler, including the CancelClick handler added in Awake, for
            // the rest of this popup's life, so a countdown expiry no longer leaves the popup.
            rematchTimer.timedUp = null;
        }
    }
}
