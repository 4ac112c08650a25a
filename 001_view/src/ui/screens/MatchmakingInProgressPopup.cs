/*
 * Runs a matchmaking popup that shows the local player against an opponent slot, spins a reel of
 * random opponent details while a search runs, then settles on the found opponent and hands
 * control back through a callback. Awake caches the child UI and pushes both players off-screen.
 * StartArena, StartChallenge or StartTrainingState then pick a mode through Init, slide the
 * elements in, and start either the looping reel or a grey/white pulse on an opponent already
 * known. ShowEndSequenceAfterMatchFound stores the game data and callback, and once the opponent
 * picture loads (or at once if there is none) calls StopRollingOrGoToClosingAnimation. That call
 * sets stopRolling so the next reel cycle settles into CloseSequence, or closes directly when
 * waiting. Most delayed tweens share TWEEN_ID so cancelling or destroying the popup kills them
 * together, while Update watches for a stalled end sequence and a search timeout.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using Fabric;
using GameAnalyticsSDK;
using Match3Engine;
using Match3Engine.Data;
using network;
using onboarding;
using services;
using System;
using controls;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using utils;
using utils.facebook;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace ui.screens
{
    public class MatchmakingInProgressPopup : MenuItem
    {

        //Countdown before stop rolling after match found
        public float DurationBeforeEndSequence;
        /// <summary>
        /// Shared id for the reel cycles, sound and callback delays and the time-text fade, so
        /// CancelMatchmaking and OnDestroy can kill them all with one DOTween.Kill call. The lamp
        /// loops, the EnterElements sequence and the StartWaiting pulse are not tagged with it.
        /// </summary>
        private const string TWEEN_ID = "match_making_tweens";
        /// <summary>
        /// Set only by StartWaiting (training or challenge, where the opponent is known in
        /// advance). It makes StopRollingOrGoToClosingAnimation close directly instead of waiting
        /// for the reel, and it gates the timeout check in Update.
        /// </summary>
        public bool IsWaiting { get; private set; }
        public ArenaTrophiesConfig arenaTrophiesConfig { get; private set; }
        public SpecialAbilityType Ability { get; private set; }
        /// <summary>
        /// Assigned in ShowEndSequenceAfterMatchFound and read by the stopping reel cycle, so it
        /// must be set before stopRolling becomes true.
        /// </summary>
        private Match3GameData gameData;
        /// <summary>
        /// Pool that UpdateRandomDetails draws fake opponent names from while the reel spins.
        /// </summary>
        private string[] randomNames = { "Kelsi", "Jene", "Alise", "Tania", "Clay", "Donella", "Korey", "Natacha", "Kenyetta", "Suanne", "Vena", "Dinah", "Julian", "Melodi", "Mabel", "Deana", "Hedy", "Jackqueline", "Raye", "Alysa", "Catina", "Zenia", "Isa", "Donya", "Latosha", "Lucilla", "Zofia", "Evan", "Willa", "Carlee", "Lashon", "Leisa", "Shaunta", "Dorsey", "Evalyn", "Mike", "Dollie", "Helaine", "Roy", "Saul", "Joselyn", "Jerald", "Vashti", "Alonzo", "Signe", "Danuta", "Thaddeus", "Miyoko", "Donte", "Despina" };
        private TMPro.TMP_Text textTitle;
        private Button buttonClose;

        /// <summary>
        /// True only after the rolling branch of StartArena ran. It keeps a second StartArena call
        /// from starting another reel, and it decides whether CancelMatchmaking also cancels the
        /// Photon search.
        /// </summary>
        private bool isRolling;
        private ImageLoader imagePlayer1Image;
        private Image imagePlayer2Flag;
        private Image imagePlayer1Flag;
        private Transform transformPlayer1Ability;
        private Transform transformPlayer2Ability;
        private MMText textPlayer1Name;
        private MMText textPlayer2Name;
        private TMPro.TextMeshProUGUI textPlayer1Level;
        private TMPro.TextMeshProUGUI textPlayer2Level;

        private Transform player1LastSeasonSection;
        private Transform player2LastSeasonSection;
        /// <summary>
        /// Holds either the current 0.2 s reel cycle or the endless colour pulse from StartWaiting.
        /// Each new cycle replaces the reference.
        /// </summary>
        private Sequence rollingTween;
        private Sequence foundSequence;
        /// <summary>
        /// The three blurred avatar images that scroll vertically as the reel. Each index moves
        /// with a different phase in StartRolling.
        /// </summary>
        private List<Image> rollingImages;
        private ImageLoader imagePlayer2Image;
        private Vector3 p1EmitterSource;
        private Vector3 p2EmitterSource;
        private Vector3 emitterTarget;

        public MatchType MatchType;
        public string ModeId;
        private UserState state;
        private Transform player1;
        private Transform player2;
        private Transform vsText;

        /// <summary>
        /// Original x positions captured by PrepareItems before it shifts the players 500 units
        /// outward, so EnterElements can slide them back.
        /// </summary>
        private float p1OriginalPos;
        private float p2OriginalPos;
        private TMPro.TextMeshProUGUI textTime;
        private bool isMatchFound = false;
        private bool isInAcademy = false;
        private bool isFromChallenge = false;

        /// <summary>
        /// Non-null once the searching loop sound has started. StartRolling checks it so the sound
        /// starts once rather than on every cycle.
        /// </summary>
        private PlaySoundResult soundSearch;
        /// <summary>
        /// Read at the start of each reel cycle to choose the settling branch, and by the watchdog
        /// in Update.
        /// </summary>
        private bool stopRolling;
        /// <summary>
        /// Invoked 2 s after CloseSequence. It is nulled on cancel and destroy so the game can't
        /// start from a dead popup.
        /// </summary>
        private Action onFoundAnimationFinished;
        /// <summary>
        /// Seconds counted by TimerCoroutine, compared with estimatedTime in Update.
        /// </summary>
        private int elapsedTime;
        private int estimatedTime;

        /// <summary>
        /// Makes CancelMatchmaking run its body only once, whichever of button, Escape or timeout
        /// triggers first.
        /// </summary>
        bool isCanceled = false;

        /// <summary>
        /// Real-time stamp of the match-found call. It stays 0 until then, which keeps the Update
        /// watchdog idle.
        /// </summary>
        float showEndSequenceCalledTime;

        /// <summary>
        /// Children are found by hierarchy path, so renaming objects in the prefab yields null
        /// references here. buttonClose, player1, player2 and vsText must all be assigned before
        /// PrepareItems, which scales and moves them.
        /// </summary>
        void Awake()
        {
            // Snapshot of the local user, used by Start and by UpdateRandomDetails for the trophy
            // range.
            state = MainUser.Instance.GetUserState();

            vsText = transform.Find("TextVS");
            player1 = transform.Find("Player1");
            imagePlayer1Image = player1.Find("Player1Image").GetComponent<ImageLoader>();
            textPlayer1Name = player1.Find("PlayerName").GetComponent<MMText>();
            textPlayer1Level = player1.Find("TextLevel").GetComponent<TMPro.TextMeshProUGUI>();
            imagePlayer1Flag = player1.Find("Flag/FlagMask/Country").GetComponent<Image>();
            transformPlayer1Ability = player1.Find("AbilityCardPosition");
            transformPlayer1Ability.localScale = Vector3.zero;
            player1LastSeasonSection = player1.Find("LastSeasonSection");
            player1LastSeasonSection.gameObject.SetActive(false);

            textTime = transform.Find("TextTime").GetComponent<TMPro.TextMeshProUGUI>();
            textTime.gameObject.SetActive(false);

            player2 = transform.Find("Player2");
            imagePlayer2Image = player2.Find("Player2ImageMask/ActualImage").GetComponent<ImageLoader>();
            textPlayer2Name = player2.Find("PlayerName").GetComponent<MMText>();
            textPlayer2Level = player2.Find("TextLevel").GetComponent<TMPro.TextMeshProUGUI>();
            imagePlayer2Flag = player2.Find("Flag/FlagMask/Country").GetComponent<Image>();
            transformPlayer2Ability = player2.Find("AbilityCardPosition");
            transformPlayer2Ability.localScale = Vector3.zero;
            player2LastSeasonSection = player2.Find("LastSeasonSection");
            player2LastSeasonSection.gameObject.SetActive(false);

            textTitle = transform.Find("Title").GetComponent<TMPro.TMP_Text>();

            isMatchFound = false;

            buttonClose = transform.Find("ButtonClose").GetComponent<Button>();
            // The reason string is only passed on to the cancel_matchmaking event.
            buttonClose.onClick.AddListener(() => CancelMatchmaking("user_initiated"));
            // Hiding the button in arena onboarding also disables the Escape and timeout checks in
            // Update, which both require it to be active.
            if (Onboarding.Phase == OnboardingPhase.OnboardingArena)
            {
                buttonClose.gameObject.SetActive(false);
            }

            rollingImages = new List<Image>();
            rollingImages.Add(player2.Find("Player2ImageMask/Image1").GetComponent<Image>());
            rollingImages.Add(player2.Find("Player2ImageMask/Image2").GetComponent<Image>());
            rollingImages.Add(player2.Find("Player2ImageMask/Image3").GetComponent<Image>());

            PrepareItems();

            // Ability card slots are shown only once onboarding is done.
            transformPlayer1Ability.gameObject.SetActive(Onboarding.IsDone);
            transformPlayer2Ability.gameObject.SetActive(Onboarding.IsDone);

            textPlayer2Level.text = string.Empty;

            AppManager.Flow.topBar.SetEnable(false);

            //animate character lamps
            transform.Find("LightsHolder/LeftLamp").DORotate(new Vector3(0, 0, -65), 6f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            // A loop count of -1 with Yoyo swings each lamp between its start rotation and ±65
            // degrees, 6 s each way. The right lamp starts 0.3 s later.
            transform.Find("LightsHolder/RightLamp").DORotate(new Vector3(0, 0, 65), 6f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(.3f);
        }


        /// <summary>
        /// Re-enables the top bar immediately and returns a tween that destroys the popup after
        /// MINIMUM_ACTION_DURATION, so the caller can wait on it. OnDestroy then does the cleanup.
        /// </summary>
        public override Tween Exit()
        {
            Debug.Log("Exit matchmaking");

            // Smooth the change of player info before deleting.
            AppManager.Instance.flow.topBar.SetEnable(true);

            return DOVirtual.DelayedCall(MINIMUM_ACTION_DURATION, () =>
            {
                Destroy(gameObject);
            });
        }

        /// <summary>
        /// Fills the local player's side after Awake has stored state. The level field shows
        /// trophies, not a level.
        /// </summary>
        void Start()
        {
            imagePlayer1Image.LoadImage(FacebookUser.GetPicURLFromID(state.fbUserId, "large"));
            imagePlayer1Flag.sprite = CountrySprites.GetSprite(state.country);
            textPlayer1Level.text = state.trophies.ToString();
            textPlayer1Name.text = "You";
            SetLastSeasonData(player1LastSeasonSection, state);
        }



        /// <summary>
        /// The L key routes to OnGameCanceled.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.L))
            {
                OnGameCanceled();
            }

            // Watchdog: if the end sequence began more than 2 real seconds ago and stopRolling is
            // still false (for example the opponent picture never fired loaded), it forces the
            // stop. Called at t=100.0, it triggers on the first frame after 102.0. It sits before
            // the single-player return so it always runs.
            if (!stopRolling && showEndSequenceCalledTime > 0 && (Time.realtimeSinceStartup - showEndSequenceCalledTime) > 2)
            {
                // Something is wrong in the game flow, we need to restore it.
                StopRollingOrGoToClosingAnimation();
            }

            if (Onboarding.IsInSinglePlayer)
            {
                return;
            }

            if (buttonClose.gameObject.activeSelf && buttonClose.interactable)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    AppManager.Instance.flow.topBar.SetEnable(true);
                    CancelMatchmaking("debug");
                    buttonClose.interactable = false;
                }

                // The timeout fires once elapsedTime exceeds the estimate by more than 3 s, e.g.
                // with an estimate of 10 at elapsedTime 14. Disabling the button keeps it from
                // re-firing.
                if (IsWaiting && estimatedTime + 3 < elapsedTime)
                {
                    CancelMatchmaking("timeout");
                    buttonClose.interactable = false;
                }
            }
        }

        /// <summary>
        /// Kills shared tweens without completing them and detaches the load handler and callback,
        /// so a late image load or delay can't act on the destroyed popup. Ability cards placed
        /// under the slots are handed back through PrefabManager.
        /// </summary>
        void OnDestroy()
        {
            Debug.LogWarning("OnDestroy matchmaking");
            //animation paused on object activation...
            DOTween.Kill(TWEEN_ID, false);
            imagePlayer2Image.loaded = null;
            onFoundAnimationFinished = null;

            // This fix prevents the bug of the looping sound when the screen is destroyed.
            SoundsManager.StopSound(SFX.SFX_MATCH_SEARCHING);
            soundSearch = null;

            if (rollingTween != null)
                rollingTween.Kill(false);
            if (foundSequence != null)
                foundSequence.Kill(true);

            // Clean references to objects of theses prefabs.
            foreach (var t in transformPlayer1Ability)
                PrefabManager.ReleaseOrDestroy(((Transform)t).gameObject);
            foreach (var t in transformPlayer2Ability)
                PrefabManager.ReleaseOrDestroy(((Transform)t).gameObject);
        }


        // Arena is cleared by default.
        // Profiles are anonymous
        public void StartTrainingState()
        {
            // FirstOrDefault yields null if no academy-room entry exists, in which case Init
            // leaves isInAcademy false.
            Init(false, controls.Configurations.general.trophiesForArena.FirstOrDefault(i => i.arenaId == "academy-room"),
                MatchType.Training, null);
            Match3Engine.Match3Engine.Data.ArenaSettingsOverrides currentArenaOverrides = Configurations.GetCurrentArenaMatchRulesOverride();

            if (currentArenaOverrides == null)
            {
                // Fallback when no override applies: the last override of the first configured
                // arena.
                currentArenaOverrides = controls.Configurations.general.trophiesForArena[0].overrides[controls.Configurations.general.trophiesForArena[0].overrides.Count - 1];
            }

            var opponent = new UserState()
            {
                userName = currentArenaOverrides.opponentName,
                trophies = currentArenaOverrides.trophies,
                country = "US"
            };
            // When isInAcademy is true, SetOpponentView shows the override's full userName and a
            // level of the local trophies plus 25 (340 becomes 365), not
            // currentArenaOverrides.trophies.
            StartWaiting(opponent);

            var avatar = onboarding.OnBoardingSpriteMap.GetAvatar(currentArenaOverrides.skinId);

            // The avatar goes onto the same ActualImage object the ImageLoader sits on, with no
            // network load.
            transform.Find("Player2/Player2ImageMask/ActualImage").GetComponent<Image>().sprite = avatar;
            // Needs at least two trophiesForArena entries; the second one's minTrophies is the
            // unlock threshold shown.
            textTitle.text = string.Format("<size=50>Live opponents unlock at <sprite name=trophy> {0}",
                controls.Configurations.general.trophiesForArena[1].minTrophies);
        }






        // Start arena or training, called by ArenaEnterPopup.
        // Waiting screen.
        public void StartArena(SpecialAbilityType ability, ArenaTrophiesConfig trophiesConfig, MatchType matchType, string modeId = null)
        {
            // Both branches fall through to the Photon check below, so a search starts only if the
            // client is already in the lobby.
            Debug.LogFormat("Start Arena with {0}", ability);
            Ability = ability;
            Init(false, trophiesConfig, matchType, modeId);

            if (isInAcademy)
            {
                StartTrainingState();
            }
            else if (!isRolling)
            {
                AppManager.Instance.flow.topBar.SetEnable(false);

                // Rolling effect on waiting screen.
                EnterElements();

                StartRolling(true);
                isRolling = true;

                // Estimate time and create dummy wait tme
                int dummyTime = UnityEngine.Random.Range(2, 5);  // random dummy time for a better experience
                // searchTimeout is in milliseconds and integer division drops the remainder.
                // Random.Range on ints excludes the max, giving 2 to 4 extra seconds. For 20000 ms
                // and 3, the estimate is 23 s, shown as 00:23.
                StartTimer(arenaTrophiesConfig.searchTimeout / 1000 + dummyTime);
            }

            if (PhotonNetworkManager.Instance.State == ClientState.JoinedLobby)
            {
                PhotonNetworkManager.Instance.StartMatchmaking(ability, matchType, modeId);
            }
        }

        // Start a challenge game, called by ArenaEnterPopup.
        // Waiting screen with opponent picture.
        public void StartChallenge(UserState userWaitingFor, bool isCancel = true)
        {
            // Passes the fields' current values back into Init, so the arena config and challenge
            // flag stay as they were. Only MatchType (Challenge) and ModeId (null) change, and
            // isInAcademy is recomputed from the kept config.
            Init(isFromChallenge, arenaTrophiesConfig, MatchType.Challenge, null);

            if (!isCancel)
            {
                // Hiding the close button also turns off Update's Escape and timeout handling.
                buttonClose.gameObject.SetActive(false);
            }
            textTime.gameObject.SetActive(false);
            textTitle.text = "Waiting for " + StringUtilities.LocalizeName(userWaitingFor.FirstName());
            StartWaiting(userWaitingFor);
        }

        private void StartWaiting(UserState userWaitingFor)
        {
            IsWaiting = true;
            SetOpponentView(userWaitingFor);

            // Rolling effect on waiting screen.
            var pos = imagePlayer2Image.transform.localPosition;
            // The position is read before EnterElements and written after it, snapping the
            // opponent picture to y 0 so it is in view rather than in a reel position.
            pos.y = 0;
            EnterElements();

            imagePlayer2Image.transform.localPosition = pos;

            // Pulses the known opponent grey then white, 0.5 s each, forever. It carries no
            // TWEEN_ID, so only the rollingTween reference (StopRollingOrGoToClosingAnimation,
            // OnDestroy) stops it.
            rollingTween = DOTween.Sequence();
            rollingTween.Append(imagePlayer2Image.GetComponent<Image>().DOColor(Color.grey, .5f));
            rollingTween.Append(imagePlayer2Image.GetComponent<Image>().DOColor(Color.white, .5f));
            rollingTween.SetLoops(-1, LoopType.Restart);

        }

        void Init(bool isFromChallenge, ArenaTrophiesConfig arenaTrophiesConfig, MatchType matchType, string modeId = null)
        {
            this.arenaTrophiesConfig = arenaTrophiesConfig;
            MatchType = matchType;
            ModeId = modeId;
            this.isFromChallenge = isFromChallenge;
            // A null config gives false.
            isInAcademy = arenaTrophiesConfig != null && arenaTrophiesConfig.arenaId == "academy-room";
        }

        public void CancelMatchmaking(string reason)
        {
            if (isCanceled)
                return;

            isCanceled = true;

            Debug.LogFormat("CancelMatchmaking: imagePlayer2Image.loaded is null: {0} reason: {1}", imagePlayer2Image.loaded == null, reason);
            // Killing the shared tweens stops the reel cycle before its OnComplete can start
            // another. Clearing loaded and the callback keeps a pending picture load from starting
            // the close sequence.
            DOTween.Kill(TWEEN_ID, false);
            imagePlayer2Image.loaded = null;
            onFoundAnimationFinished = null;

            if (isRolling)
            {
                PhotonNetworkManager.Instance.CancelMatchmaking();
            }

            // BackClicked comes from MenuItem and performs the navigation away.
            BackClicked();
            Singleton<MetaGameServerManager>.Instance.ReportEvent("cancel_matchmaking", new Dictionary<string, object>() { { "reason", reason }, { "is_waiting_in_challenge", IsWaiting } });
        }

        public void ShowEndSequenceAfterMatchFound(Match3GameData gameData, Action animationDoneCallback)
        {
            // isDestroyed comes from the base class. The guard drops a late match-found call after
            // the popup is gone.
            if (isDestroyed)
                return;

            // Arms the Update watchdog.
            showEndSequenceCalledTime = Time.realtimeSinceStartup;
            this.gameData = gameData;
            onFoundAnimationFinished = animationDoneCallback;
            AppManager.Flow.IsAnimating = true;
            buttonClose.interactable = false;
            // Tagged with TWEEN_ID so a cancel or destroy stops the fade.
            textTime.DOColor(Color.clear, 0.25f).SetId(TWEEN_ID);
            var user = MainUser.Instance.GetUserState();
            UserState otherState = gameData.GetOtherPlayer(user.userId).UserState;
            otherState.specialAbility = gameData.GetOtherPlayer(user.userId).AbilityType;
            var otherStatePictureUrl = otherState.PictureUrl();

            SetOpponentView(otherState);

            if (otherStatePictureUrl != null)
            {
                // The handler clears loaded itself, so it runs once per load. A null URL skips
                // loading and stops at once.
                imagePlayer2Image.loaded += StopRollingOrGoToClosingAnimation;
                imagePlayer2Image.LoadImage(otherStatePictureUrl);
            }
            else
            {
                StopRollingOrGoToClosingAnimation();
            }

            // stats event
            FB.LogAppEvent("match_started", 1);
            GameAnalytics.NewDesignEvent("match_started");
            FirebaseWrapper.LogEvent("match_started", "match_count", MainUser.TotalGamesPlayed);

            // Equality checks mean each milestone event fires only on the call where the total is
            // exactly that number.
            if (MainUser.TotalGamesPlayed == 20)
            {
                FirebaseWrapper.LogEvent("20_games_played");
                FB.LogAppEvent("20_games_played");
            }

            if (MainUser.TotalGamesPlayed == 50)
            {
                FirebaseWrapper.LogEvent("50_games_played");
                FB.LogAppEvent("50_games_played");
            }

            if (MainUser.TotalGamesPlayed == 100)
            {
                FirebaseWrapper.LogEvent("100_games_played");
                FB.LogAppEvent("100_games_played");
            }

            if (MainUser.TotalGamesPlayed == 500)
            {
                FirebaseWrapper.LogEvent("500_games_played");
                FB.LogAppEvent("500_games_played");
            }
        }
        /// <summary>
        /// Blocking interactability is enough to also stop Update's Escape and timeout cancels,
        /// which require an interactable button.
        /// </summary>
        public void LockCancelButton()
        {
            buttonClose.interactable = false;
        }

        void StopRollingOrGoToClosingAnimation()
        {
            Debug.Log("StopRollingOrGoToClosingAnimation");
            imagePlayer2Image.loaded = null;

            // When waiting, the opponent is already shown, so it closes directly. Exceptions from
            // CloseSequence are recorded to Crashlytics rather than thrown, so the pulse is still
            // killed and stopRolling still set. In the reel mode only the flag is set, and the
            // current 0.2 s cycle finishes before StartRolling takes its settling branch.
            if (IsWaiting)
            {
                try
                {
                    CloseSequence();
                }
                catch (Exception e)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("MatchmakingInProgressPopup", "Error in CloseSequence() - " + e.Message, e.StackTrace);
                }
                if (rollingTween != null)
                {
                    rollingTween.Kill(false);
                    // The pulse may be stopped mid-grey, so the colour is reset.
                    imagePlayer2Image.GetComponent<Image>().color = Color.white;
                }
            }

            stopRolling = true;
        }

        void CloseSequence()
        {
            Debug.Log("closing matchmaking....");
            // Swaps the searching loop for the found sound after DurationBeforeEndSequence. The
            // callback below uses a fixed 2 s, so if DurationBeforeEndSequence is above 2 the
            // callback runs first.
            DOVirtual.DelayedCall(DurationBeforeEndSequence, () =>
            {
                SoundsManager.StopSound(SFX.SFX_MATCH_SEARCHING);
                soundSearch = null;
                SoundsManager.PlaySound(SFX.SFX_MATCH_FOUND, .2f, .75f);
            }).SetId(TWEEN_ID);

            isMatchFound = true;
            // In the academy the title is left as set by StartTrainingState unless the popup came
            // from a challenge.
            if (!isInAcademy || isFromChallenge)
            {
                textTitle.text = "Opponent found!";
            }
            buttonClose.gameObject.SetActive(false);

            #region pause title for transition

            if (onFoundAnimationFinished != null)
            {
                // SetTarget ties the delay to this component as well as to TWEEN_ID. The try/catch
                // records callback failures instead of letting them escape the tween.
                DOVirtual.DelayedCall(2, () =>
                {
                    try
                    {
                        onFoundAnimationFinished();
                    }
                    catch (Exception e)
                    {
                        Fabric.Crashlytics.Crashlytics.RecordCustomException("MatchmakingInProgressPopup", "Error in onFoundAnimationFinished() - " + e.Message, e.StackTrace);
                    }
                }).SetId(TWEEN_ID)
                .SetTarget(this);
            }
            #endregion
        }

        public void SetOpponentView(UserState otherState)
        {
            Debug.Log($"{isInAcademy},{otherState.userName}");
            if (isInAcademy)
            {
                textPlayer2Name.text = otherState.userName;
                // In the academy the shown level is derived from the local player's trophies
                // rather than the opponent's.
                textPlayer2Level.text = (controls.MainUser.Instance.GetUserState().trophies + 25).ToString();
            }
            else
            {
                textPlayer2Name.text = otherState.FirstName();
                textPlayer2Level.text = otherState.trophies.ToString();
            }
            imagePlayer2Flag.sprite = CountrySprites.GetSprite(otherState.country);
            SetLastSeasonData(player2LastSeasonSection, otherState);
        }


        /// <summary>
        /// One reel cycle lasts rollSpeed = 0.2 s, and every image moves at 1875 units per second.
        /// At the end of a normal cycle image 0 sits at 0, image 1 at 125 and image 2 at 250.
        /// Positions step from 250 down to -125, then jump back to 250.
        /// </summary>
        public void StartRolling(bool firstTime = true)
        {
            if (soundSearch == null)
            {
                soundSearch = SoundsManager.PlaySound(SFX.SFX_MATCH_SEARCHING, 0, .9f);
            }
            float itemHorMove = 125;
            float rollSpeed = .2f;

            if (firstTime)
            {
                // Only the first cycle sets image 0 here. Later cycles change it at 2/3 of the
                // cycle via the delayed call below.
                SetRandomPic(rollingImages[0]);
            }
            SetRandomPic(rollingImages[1]);
            SetRandomPic(rollingImages[2]);

            DOVirtual.DelayedCall(rollSpeed * 2 / 3f, () => SetRandomPic(rollingImages[0])).SetId(TWEEN_ID);

            UpdateRandomDetails();

            if (stopRolling)
            {
                // Settling cycle: 0.4 s with OutExpo. Images 0 and 1 move out to -250 and -125
                // while the real opponent picture eases to y 0, then CloseSequence runs.
                rollSpeed *= 2;
                rollingImages[0].transform.DOLocalMoveY(-2 * itemHorMove, rollSpeed).SetEase(Ease.OutExpo)
                    .SetId(TWEEN_ID);
                rollingImages[1].transform.DOLocalMoveY(-1 * itemHorMove, rollSpeed).SetEase(Ease.OutExpo)
                    .SetId(TWEEN_ID);
                imagePlayer2Image.transform.DOLocalMoveY(0, rollSpeed).SetEase(Ease.OutExpo).OnComplete(CloseSequence)
                    .SetId(TWEEN_ID);
                // Halfway through, at 0.2 s, the random details from UpdateRandomDetails are
                // overwritten with the real opponent from gameData.
                DOVirtual.DelayedCall(rollSpeed / 2f, () =>
                {
                    var state = MainUser.Instance.GetUserState();
                    var matchPlayerData = gameData.GetOtherPlayer(state.userId);
                    var userState = matchPlayerData.UserState;
                    textPlayer2Name.text = userState.FirstName();
                    textPlayer2Level.text = userState.trophies.ToString();
                    imagePlayer2Flag.sprite = CountrySprites.GetSprite(userState.country);
                }).SetId(TWEEN_ID);
            }
            else
            {
                rollingTween = DOTween.Sequence();
                DOVirtual.DelayedCall(rollSpeed / 3f, UpdateRandomDetails).SetId(TWEEN_ID);
                DOVirtual.DelayedCall(rollSpeed * 2 / 3f, UpdateRandomDetails).SetId(TWEEN_ID);
                rollingTween.Insert(0, rollingImages[0].transform.DOLocalMoveY(-itemHorMove, rollSpeed / 3).SetEase(Ease.Linear));
                // Zero-duration tweens act as instant jumps back to the top slot. Image 1's return
                // starts 0.0001 s after its jump so the jump applies first.
                rollingTween.Insert(rollSpeed / 3, rollingImages[0].transform.DOLocalMoveY(itemHorMove * 2, 0).SetEase(Ease.Linear));
                rollingTween.Insert(rollSpeed / 3, rollingImages[0].transform.DOLocalMoveY(0, rollSpeed * 2 / 3).SetEase(Ease.Linear));

                rollingTween.Insert(0, rollingImages[1].transform.DOLocalMoveY(-itemHorMove, rollSpeed * 2 / 3).SetEase(Ease.Linear));
                rollingTween.Insert(rollSpeed * 2 / 3, rollingImages[1].transform.DOLocalMoveY(itemHorMove * 2, 0).SetEase(Ease.Linear));
                rollingTween.Insert(rollSpeed * 2 / 3 + 0.0001f, rollingImages[1].transform.DOLocalMoveY(itemHorMove, rollSpeed / 3).SetEase(Ease.Linear));

                rollingTween.Insert(0, rollingImages[2].transform.DOLocalMoveY(-itemHorMove, rollSpeed).SetEase(Ease.Linear));
                rollingTween.Insert(rollSpeed, rollingImages[2].transform.DOLocalMoveY(itemHorMove * 2, 0).SetEase(Ease.Linear));

                // Each cycle starts the next from OnComplete, so the reel runs until stopRolling
                // is set or TWEEN_ID is killed.
                rollingTween.OnComplete(() => StartRolling(false));
                rollingTween.SetId(TWEEN_ID);
            }


        }

        /// <summary>
        /// Runs three times per cycle (at the start, 1/3 and 2/3). The spread is ±25 trophies, ±100
        /// above 1000 and ±200 above 4000, with the low end clamped at 0 and the int max exclusive.
        /// 1500 gives 1400 to 1599, and 20 gives 0 to 44.
        /// </summary>
        public void UpdateRandomDetails()
        {
            int diff = 25;
            if (state.trophies > 1000) diff = 100;
            if (state.trophies > 4000) diff = 200;
            int randomMin = Math.Max(state.trophies - diff, 0);
            int randomMax = state.trophies + diff;
            textPlayer2Level.text = UnityEngine.Random.Range(randomMin, randomMax).ToString();
            textPlayer2Name.text = randomNames[UnityEngine.Random.Range(0, randomNames.Length - 1)];
            imagePlayer2Flag.sprite = CountrySprites.GetRandomSprite();
        }


        public void SetRandomPic(Image image)
        {
            image.sprite = AvatarSpritesContainer.GetRandomAvatarSpriteBlurred();
        }

        /// <summary>
        /// EnterElements fades this same backdrop to white over 0.35 s, which overrides a call made
        /// during that fade.
        /// </summary>
        public void DarkenBackground()
        {
            transform.Find("Backdrop").GetComponent<Image>().color = Color.black;
        }

        /// <summary>
        /// Must run before EnterElements, since it records the positions that sequence slides back
        /// to.
        /// </summary>
        void PrepareItems()
        {
            vsText.localScale = Vector3.zero;
            buttonClose.transform.localScale = Vector3.zero;
            p1OriginalPos = player1.localPosition.x;
            p2OriginalPos = player2.localPosition.x;
            player1.localPosition += new Vector3(-500, 0, 0);
            player2.localPosition += new Vector3(500, 0, 0);

            transform.Find("Backdrop").GetComponent<Image>().color = Color.clear;
        }

        /// <summary>
        /// Timeline: backdrop fades to white by 0.35 s, players bounce in over 0.7 s, the close
        /// button pops from 0.35 s, and the VS text from 0.7 to 1.4 s.
        /// </summary>
        Tween EnterElements()
        {
            float animTime = 0.7f;
            float moveDur = 1f;
            float overshoot = 1f;
            var bg = transform.Find("Backdrop").GetComponent<Image>();
            var seq = DOTween.Sequence();
            seq.Insert(0, bg.DOColor(Color.white, animTime / 2));
            seq.Insert(0, player1.DOLocalMoveX(p1OriginalPos, animTime).SetEase(Ease.OutElastic, overshoot, moveDur));
            seq.Insert(0, player2.DOLocalMoveX(p2OriginalPos, animTime).SetEase(Ease.OutElastic, overshoot, moveDur));
            seq.Insert(animTime / 2, buttonClose.transform.DOScale(1f, animTime).SetEase(Ease.OutElastic, overshoot, moveDur));
            seq.Insert(animTime, vsText.DOScale(1f, animTime).SetEase(Ease.OutElastic, overshoot, moveDur));
            return seq;

        }

        public void StartTimer(int estimatedTime)
        {
            elapsedTime = 0;
            this.estimatedTime = estimatedTime;
            textTime.gameObject.SetActive(true);
            // The coroutine runs on the text's own MonoBehaviour. The estimate string is formatted
            // once, here.
            textTime.StartCoroutine(TimerCoroutine(FormatTime(estimatedTime)));
        }


        IEnumerator TimerCoroutine(string estimatedTime)
        {
            while (true)
            {
                // The text is written before the increment, so the first frame shows 00:00.
                // WaitForSeconds uses scaled time.
                textTime.text = string.Format($"Estimated Wait: {estimatedTime}\nElapsed Time: {FormatTime(elapsedTime)}");
                elapsedTime++;

                yield return new WaitForSeconds(1);
            }
        }

        string FormatTime(int seconds)
        {
            // Minutes are clamped to 99: 125 s gives 02:05, and 7000 s gives 99:40.
            return string.Format("{0:00}:{1:00}", Mathf.Clamp(seconds / 60, 0, 99), seconds % 60);
        }

        private void OnGameCanceled()
        {
            // Acts only while a matchmaking popup is the current place. It plays the canceled-game
            // camera effect, then goes home.
            if (AppManager.Flow.CurrentPlace == AppPlace.PopupMatchMaking ||
                AppManager.Flow.CurrentPlace == AppPlace.PopupMatchMakingWaiting)
            {
                MainCameraController.Instance.ShowCanceledGame(false).OnComplete(() =>
                {
                    AppManager.Flow.GoToPlace(AppPlace.Home);
                });
            }
        }

        void SetLastSeasonData(Transform lastSeasonSection, UserState userState)
        {
            // With no studio, or with the master-league-1 id, the section stays hidden.
            if (string.IsNullOrEmpty(userState.lastSeasonStudio) || userState.lastSeasonStudio == "master-league-1")
            {
                lastSeasonSection.gameObject.SetActive(false);
                return;
            }
            lastSeasonSection.gameObject.SetActive(true);
            var studioContainer = lastSeasonSection.Find("StudioContainer");
            for (int i = 0; i < studioContainer.childCount; i++)
            {
                var studioObject = studioContainer.GetChild(i).gameObject;
                // Shows only the child whose name equals the studio id. If none matches, all are
                // hidden.
                studioObject.SetActive(studioObject.name == userState.lastSeasonStudio);
            }

            // A rank of 0 or less leaves the rank text as it already was.
            if (userState.lastSeasonRank > 0)
            {
                lastSeasonSection.Find("MasterLeagueRank").GetComponent<TMPro.TMP_Text>().text =
                    MastersLeagueRank.GetRankString(userState.lastSeasonRank, true, true);
            }
        }
    }
}
