/*
 * Drives one player's side of the match HUD: the podium character, score, turn-score popup, energy
 * gauge, special-ability and helper buttons, timer, avatar and emotes. Start looks up all child
 * objects by path, so Init, which needs those references and the player's control object, must run
 * after it. Game code then pushes state in through the setters and the DOTween-based animation
 * methods, several of which return sequences for the caller to compose. Button clicks go back out
 * through the public delegates. A static event shared by every instance decides which side's
 * canvas draws on top.
 */
using UnityEngine;
using System;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;
using Match3Engine;
using Match3Engine.Data;
using services;
using controls;
using utils;
// using popups;
using ui.profile;
using view.player;
using view.effects;
using network;
using System.Collections.Generic;
// using model;

namespace view
{
    public class PlayerGUI : MonoBehaviour
    {
        /// <summary>
        /// Alpha the dimming overlay fades to when this side loses focus in ToggleFocus; with focus
        /// it fades to 0.
        /// </summary>
        private const float OVERLAY_OPACITY = 0.5f;
        /// <summary>
        /// Static, so every live instance is subscribed to the same event: one call from a tooltip
        /// click tells both sides which one should be on top. Instances add themselves in Start and
        /// remove themselves in OnDestroy.
        /// </summary>
        private static Action<bool> MoveToTop = null;
        public PlayerClientControl Control { get; private set; }
        public Transform EnergyTarget { get; private set; }
        public Transform ScoreTarget { get; private set; }
        /// <summary>
        /// The setter stores the localized form of the value in the label, so the getter returns
        /// that localized text, not the raw input.
        /// </summary>
        public string Name
        {
            set
            {
                textName.text = StringUtilities.LocalizeName(value);
            }
            get
            {
                return textName.text;
            }
        }

        public int score { get { return _score; }
            // Every assignment, including each step of the SetScore tween, rewrites the score
            // label.
            private set
            {
                _score = value;
                textScore.text = _score.ToString();
            } }
        /// <summary>
        /// The setter reads Control.EnergyToAbility, so meter can only be assigned once Control is
        /// set in Init.
        /// </summary>
        public int meter { get { return _meter; } private set
            {
                _meter = value;
                energyGauge.SetEnergy(value, Control.EnergyToAbility);
            } }

        /// <summary>
        /// Readiness comes from the gauge's own state, not from comparing meter with a threshold
        /// here.
        /// </summary>
        public bool IsAbilityFull
        {
            get { return energyGauge.isReady; }
        }

        public float scoreChangeSpeed = 0.3f;
        public float meterChangeSpeed = 0.4f;
        public float turnChangeSpeed = 0.3f;

        /// <summary>
        /// Backing field of score; assigning it directly skips the label update that the score
        /// setter does.
        /// </summary>
        public int _score;
        private int _meter;

        public bool isLeft;
        public CanvasGroup fadeSprite;
        public Action onSpecialAbilityActivated;
        public Action<BoardAbilityType> onBoardAbilityActivated;
        public Action onAbilityDeactivated;
        public SpecialAbilityButton specialAbilityButton;
        public InGameHelperButton shuffleButton;
        public InGameHelperButton hammerButton;
        List<InGameHelperButton> helperButtons;


        private Transform glowSource;
        private Transform beamSource;
        private PlayerGUI otherView;
        private EnergyGauge energyGauge;
        private ImageLoader imageProfile;
        private Button btnTooltip;
        public SpecialAbilityTooltip specialAbilityTooltip;
        private Button statsButton;
        private Transform avatarContainer;
        private CanvasGroup avatarInfoCanvas;
        private TMP_Text textName;
        private TMP_Text textLevel;
        public TMP_Text textScore;
        public TMP_Text textScoreTurn;
        private Button buttonEmote;
        EmotesPanelController emotesPanel;


        private GameObject x2Glow;

        CharacterControl characterControl;
        Vector3 originalPos;

        SpriteRenderer spotlight;

        public Transform abilityTransform;
        public Transform scoreTransform;
        Flash scoreFlash;

        PlayerTimer timer;
        Color textScoreTurnColor;

        Canvas playerCanvas;
        Sequence textScoreTurnSequence;

        Image countryFlag;

        /// <summary>
        /// Static flag read in Init: when set, the left player's ability starts locked even if the
        /// game logic does not lock it.
        /// </summary>
        public static bool StartLocked = false;

        /// <summary>
        /// Resolves every child reference by hierarchy path. A renamed or moved child makes Find
        /// return null, and the GetComponent or Find call after it then throws.
        /// </summary>
        protected virtual void Start()
        {
            // General
            Transform podium = transform.Find("Podium");

            x2Glow = podium.Find("X2Glow").gameObject;

            abilityTransform = podium.Find("Ability");
            fadeSprite = podium.Find("FadeSprite").GetComponent<CanvasGroup>();
            spotlight = podium.Find("Spotlight").GetComponent<SpriteRenderer>();

            EnergyTarget = abilityTransform.Find("EnergyTarget");
            ScoreTarget = podium.Find("ScoreTarget");

            avatarContainer = transform.Find("PlayerInfo/Avatar");
            avatarInfoCanvas = transform.Find("PlayerInfo/Info").GetComponent<CanvasGroup>();
            textName = transform.Find("PlayerInfo/Info/Name").GetComponent<TMP_Text>();

            characterControl = podium.Find("Character").GetComponent<CharacterControl>();
            scoreTransform = podium.Find("Score");
            textScore = scoreTransform.Find("TextScore").GetComponent<TMP_Text>();
            textScoreTurn = podium.Find("TextScoreTurn").GetComponent<TMP_Text>();
            timer = podium.Find("Timer").GetComponent<PlayerTimer>();

            textScore.text = "0"; // all this hard code to make the fucken +0 hide! was pissing me off!
            textScoreTurn.text = "0";
            textScoreTurnColor = textScoreTurn.color;
            // Keeps the original turn-score colour so the fades in ShowTurnScore and HideTurnScore
            // can restore or zero only its alpha. The label starts fully transparent.
            textScoreTurn.color = new Color(textScoreTurnColor.r, textScoreTurnColor.g, textScoreTurnColor.b, 0);
            fadeSprite.alpha = 0;

            // Special skill
            specialAbilityButton = abilityTransform.Find("Activation").GetComponent<SpecialAbilityButton>();
            shuffleButton = podium.transform.Find("ShuffleButton").GetComponent<InGameHelperButton>();
            hammerButton = podium.transform.Find("HammerButton").GetComponent<InGameHelperButton>();
            // Shared by ToggleFocus, which walks both helper buttons in this order.
            helperButtons = new List<InGameHelperButton>() { shuffleButton, hammerButton};

            energyGauge = abilityTransform.Find("Gauge").GetComponent<EnergyGauge>();
            btnTooltip = abilityTransform.Find("TooltipButton").GetComponent<Button>();
            specialAbilityTooltip = podium.Find("Tooltip").GetComponent<SpecialAbilityTooltip>();

            // FXs
            glowSource = abilityTransform.Find("GlowSource");
            beamSource = abilityTransform.Find("BeamSource");

            x2Glow.SetActive(false);

            scoreFlash = podium.Find("Flash").GetComponent<Flash>();
            scoreFlash.gameObject.SetActive(false);

            // Stats
            playerCanvas = GetComponent<Canvas>();

            avatarContainer.GetComponentInChildren<Button>().onClick.AddListener(OnAvatarClicked);

            // Only the left view gets an emote button. Its lookup waits for GameBuilder.built,
            // because the emotes popup exists only after the game is built.
            if (isLeft)
            {
                GameBuilder.built += () =>
                {
                    emotesPanel = GameBuilder.EmotesPopup.GetComponent<EmotesPanelController>();
                    emotesPanel.EmoteSelected += OnEmoteSelected;
                    emotesPanel.transform.localScale = Vector3.one;

                    buttonEmote = transform.Find("ButtonEmote").GetComponent<Button>();
                    buttonEmote.onClick.AddListener(emotesPanel.TogglePanel);
                    // A non-empty tournament stage shifts the button's image 50 units down.
                    if(!String.IsNullOrEmpty(TournamentTree.TournamentStage))
                        buttonEmote.GetComponentInChildren<Image>().transform.localPosition -= 50 * Vector3.up;
                };
            }

            MoveToTop += OnMoveToTop;
        }

        protected virtual void OnDestroy()
        {
            MoveToTop -= OnMoveToTop;
        }

        /// <summary>
        /// Binds the view to a player's control and fills in name, ability, helper buttons, skin,
        /// level, flag and avatar. Requires Start to have run, since every widget used here is
        /// resolved there.
        /// </summary>
        public virtual void Init(PlayerClientControl control)
        {

            // Init
            Name = control.UserState.FirstName();
            textName.text = Name;
            // Control has to be set before meter and score are reset below, because the meter
            // setter reads Control.EnergyToAbility.
            Control = control;

            specialAbilityButton.SetAbility(isLeft, Control.GetAvailableSpecialAbility());
            specialAbilityButton.clicked += onButtonMeterClicked;

            SpecialAbilityType available = Control.GetAvailableSpecialAbility();
            specialAbilityTooltip.Init(SpecialAbility.GetConfigModel(available));

            btnTooltip.onClick.AddListener(onTooltipButtonClicked);

            // A helper counts as disabled when the model has no entry for it or has zero uses
            // left. Only the left view gets click listeners, so the other side shows its helpers
            // but cannot trigger them.
            bool shuffleDisabled = !control.Model.BoardAbilities.ContainsKey(BoardAbilityType.Shuffler) || control.Model.BoardAbilities[BoardAbilityType.Shuffler] == 0;
            shuffleButton.Init(BoardAbilityType.Shuffler, isLeft, shuffleDisabled);
            if (!shuffleDisabled && isLeft)
            {
                shuffleButton.onClick.AddListener(onButtonShufflerClicked);
            }
            bool hammerDisabled = !control.Model.BoardAbilities.ContainsKey(BoardAbilityType.Hammer) || control.Model.BoardAbilities[BoardAbilityType.Hammer] == 0;
            hammerButton.Init(BoardAbilityType.Hammer, isLeft, hammerDisabled);
            if (!hammerDisabled && isLeft)
            {
                hammerButton.onClick.AddListener(onButtonHammerClicked);
            }
            shuffleButton.transition = Selectable.Transition.None;
            hammerButton.transition = Selectable.Transition.None;
            // Both helpers start non-interactable; ToggleLockGUI(false) is what enables them.
            shuffleButton.interactable = false;
            hammerButton.interactable = false;

            characterControl.Init(Configurations.GetPlayerSkin(control.UserState.skinId), isLeft, false);

            // Starts with the ability button out of its activate state and marked unavailable.
            TogglePowerupState(false, false);

            meter = 0;
            score = 0;

            // Stats    
            textLevel = transform.Find("PlayerInfo/Info/Level/TextLevel").GetComponent<TMP_Text>();
            countryFlag = transform.Find("Flag/FlagMask/Country").GetComponent<Image>();

            textLevel.text = Control.UserState.trophies.ToString();
            countryFlag.sprite = CountrySprites.GetSprite(Control.UserState.country);

            // Avatar 
            imageProfile = transform.Find("PlayerInfo/Avatar/Avatar").GetComponent<ImageLoader>();
            string url = Control.UserState.picUrl;
            // With no picture URL the avatar keeps whatever image the prefab already shows. When
            // an image does load, it is fitted to the avatar frame.
            if (url != null)
            {
                imageProfile.LoadImage(url, isLeft, (spriteLoaded) =>
                {
                    if (spriteLoaded)
                    {
                        imageProfile.GetComponent<AvatarImage>().FitToSize();
                    }
                });
            }

            // Locked either by the game logic or, for the left side only, by the static
            // StartLocked flag. Only the logic lock also switches the tooltip to its locked text.
            if (Control.Logic.IsAbilityLocked || (StartLocked && isLeft))
                SetLocked(true);

            if (Control.Logic.IsAbilityLocked) {
                specialAbilityTooltip.SetLocked();
            }

        }

        public void HideAbilityImage()
        {
            energyGauge.gameObject.SetActive(false);
            specialAbilityButton.HideAbilityImage();
        }

        public void RevealAbilityImage()
        {
            energyGauge.gameObject.SetActive(true);
            specialAbilityButton.RevealAbilityImage();
        }

        /// <summary>
        /// The lock image and the gauge with its activation button are mutually exclusive: showing
        /// one hides the others.
        /// </summary>
        public void SetLocked(bool val)
        {
            abilityTransform.Find("Locked").gameObject.SetActive(val);
            abilityTransform.Find("Gauge").gameObject.SetActive(!val);
            abilityTransform.Find("Activation").gameObject.SetActive(!val);
        }

        /// <summary>
        /// Builds, without playing it here, the unlock animation. The lock shakes, its two halves
        /// fly apart and fade, the gauge reappears, and the lock is hidden at the end.
        /// </summary>
        public Sequence AnimateLockBreak()
        {
            Transform lockImage = abilityTransform.Find("Locked");

            Sequence seq = DOTween.Sequence();
            abilityTransform.Find("Locked").gameObject.SetActive(true);

            Image lockLeft = abilityTransform.Find("Locked/Left").GetComponent<Image>();
            Image lockRight = abilityTransform.Find("Locked/Right").GetComponent<Image>();

            float lockOriginalX = lockImage.localPosition.x;
            float offset = 5.0f;
            float duration = 0.05f;

            // PARTE 1: VIBRAÇÃO

            seq.InsertCallback(0, () =>
            {
                SetLocked(true);
            });

            // Five shakes of two 0.05 s moves each, so the shake ends at 0.5 s.
            for (int i = 0; i < 5; i++)
            {
                seq.Append(lockImage.DOLocalMoveX(lockOriginalX - offset, duration, false));
                seq.Append(lockImage.DOLocalMoveX(lockOriginalX + offset, duration));
            }

            // PARTE 2: ABRIR O CADEADO
            float parte2duration = duration * 10;
            float fadeDuration = 1.0f;

            // Local positions and rotations the two halves fly to, in opposite directions.
            Vector3 lockLeftPos = new Vector3(-258f, 203f);
            Vector3 lockLeftRot = new Vector3(0, 0, -220f);

            Vector3 lockRightPos = new Vector3(332f, 228f);
            Vector3 lockRightRot = new Vector3(0, 0, 220f);

            seq.Insert(parte2duration, lockLeft.transform.DOLocalMove(lockLeftPos, fadeDuration).SetEase(Ease.OutExpo));
            seq.Insert(parte2duration, lockLeft.transform.DORotate(lockLeftRot, fadeDuration).SetEase(Ease.OutExpo));
            seq.Insert(parte2duration, lockLeft.DOFade(0.0f, fadeDuration).SetEase(Ease.Linear));

            seq.Insert(parte2duration, lockRight.transform.DOLocalMove(lockRightPos, fadeDuration).SetEase(Ease.OutExpo));
            seq.Insert(parte2duration, lockRight.transform.DORotate(lockRightRot, fadeDuration).SetEase(Ease.OutExpo));
            seq.Insert(parte2duration, lockRight.DOFade(0.0f, fadeDuration).SetEase(Ease.Linear));

            // The gauge and activation button are switched on at 0.5 s, while the halves are still
            // fading over them. The burst effect is placed at the lock and destroyed after 3 s.
            seq.InsertCallback(parte2duration, () =>
            {
                SoundsManager.PlaySound(SFX.SFX_BOMB_PIECE_ACTIVATED, 0, 0.9f);
                abilityTransform.Find("Gauge").gameObject.SetActive(true);
                abilityTransform.Find("Activation").gameObject.SetActive(true);
                var explosion = PrefabManager.InstantiatePrefab(PrefabTypes.OnBoardingPrefabs.LockFx);
                explosion.transform.position = lockImage.position;
                Destroy(explosion, 3.0f);

            });

            // At 1.5 s the faded lock is hidden for good through SetLocked(false).
            seq.InsertCallback(parte2duration + fadeDuration, () =>
            {
                SetLocked(false);
            });

            return seq;
        }

        /// <summary>
        /// Tweens the displayed score toward the engine's value over scoreChangeSpeed seconds. A
        /// target below the displayed value logs a warning, but the tween still runs down to it.
        /// </summary>
        public void SetScore(int score)
        {
            if (this.score == score) return;
            if (this.score > score)
            {
                Debug.LogWarningFormat("UI score is higher than it should be! {0} vs {1}", this.score, score);
            }

            // Each tween step goes through the score setter, so the label updates every frame.
            DOTween.To(() => {
                return this.score;
            }, (target) => {
                this.score = target;
            }, score, scoreChangeSpeed);
        }
        /// <summary>
        /// Raises the displayed score but never above Control.Score. For example, a display of 95,
        /// an increment of 10 and an engine score of 100 log a warning and show 100.
        /// </summary>
        public void IncrementScore(int increment = 1)
        {
            if (score + increment > Control.Score)
            {
                Debug.LogWarningFormat("Oops - UI score was about to go over engine score: {0} vs {1}", score, Control.Score);
            }
            score = Math.Min(score + increment, Control.Score);
        }

        public void IncrementEnergy(int increment = 1)
        {
            // Clamped at the energy needed for the ability, so extra energy gain leaves the gauge
            // full instead of overfilling it.
            meter = Math.Min(meter + increment, Control.EnergyToAbility);
            // The punch is skipped while any tween is already running on the ability transform, so
            // rapid gains do not stack scale punches.
            if (!DOTween.IsTweening(abilityTransform))
            {
                abilityTransform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1);
            }
            energyGauge.PostFillFX();
        }

        public void SetMeter(int meter)
        {
            if (this.meter == meter) return;
            this.meter = meter;
        }

        /// <summary>
        /// The tooltip button hides only on the left side while the ability button is in its
        /// activate state. The right side always keeps it.
        /// </summary>
        public void TogglePowerupState(bool isButtonActivateState, bool isAvailable)
        {
            if (btnTooltip != null)
                btnTooltip.gameObject.SetActive(!isButtonActivateState || !isLeft);

            if (specialAbilityButton != null)
            {
                specialAbilityButton.ToggleAvailability(isButtonActivateState, isAvailable);
            }

            // When the ability is no longer available but the gauge is still in selection mode,
            // only the right view resets the gauge label here.
            if (!isAvailable && energyGauge.isSelect) {
                if (isLeft) return;
                energyGauge.SetSelect(false, "SELECT");
            }
        }

        /// <summary>
        /// The left player sees a prompt on the gauge: "SWAP" for DoubleScore, "SELECT" for any
        /// other ability. DoubleScore also lights the x2 glow on both sides.
        /// </summary>
        public void AbilitySelectGem()
        {
            if (isLeft)
                energyGauge.SetSelect(true, Control.ability.Type == SpecialAbilityType.DoubleScore ? "SWAP" : "SELECT");

            if (Control.ability.Type == SpecialAbilityType.DoubleScore)
            {
                SetDoubleScore(true);
            }
        }

        public void HideHelperButtons()
        {
            shuffleButton.gameObject.SetActive(false);
            hammerButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Routes a helper state change to the matching button. When the shuffler is pressed with
        /// no uses left, the hammer slides into the shuffler's x position to close the gap.
        /// </summary>
        public void SetBoardAbilityButtonState(BoardAbilityType type, bool pressed, int usesLeft, bool hide = false, bool animate = false)
        {
            Debug.LogFormat("helper clicked - type {0} pressed {1} usesLeft {2} animate {3}", type.ToString(), pressed, usesLeft, animate);
            if (type == BoardAbilityType.Hammer)
            {
                hammerButton.SetState(pressed, hide, animate, usesLeft);
            }
            else if (type == BoardAbilityType.Shuffler)
            {
                shuffleButton.SetState(pressed, hide, animate, usesLeft);
                if (pressed && usesLeft == 0)
                {
                    hammerButton.MoveX(animate, shuffleButton.transform.localPosition.x);
                }
            }
        }

        /// <summary>
        /// DoubleScore returns early here; DoubleScoreUsed handles its reset. For other abilities
        /// only the gauge display goes to zero, and the meter field keeps its value until SetMeter
        /// or IncrementEnergy changes it.
        /// </summary>
        public void AbilityUse()
        {
            if (Control.ability.Type == SpecialAbilityType.DoubleScore) return;
            if (isLeft)
                energyGauge.SetSelect(false, "SELECT");
            energyGauge.SetEnergy(0, Control.EnergyToAbility);
        }

        public void BoardAbilityUse(BoardAbilityType type)
        {
        }

        public void DoubleScoreUsed()
        {
            if (isLeft)
                energyGauge.SetSelect(false, "SELECT");
            energyGauge.SetEnergy(0, Control.EnergyToAbility);
        }

        void onTooltipButtonClicked()
        {
            // The tooltip only opens once the active game's state is past StartGame, so clicks
            // during setup do nothing.
            if (AppManager.Instance.activeGame != null && AppManager.Instance.activeGame.game != null && AppManager.Instance.activeGame.game.State > GameClientState.StartGame)
            {
                specialAbilityTooltip.Show(meter);

                // Raises this side's canvas through the shared event, then moves this view last
                // among its siblings so the tooltip draws above the opponent's HUD.
                if (MoveToTop != null)
                    MoveToTop(isLeft);

                transform.SetAsLastSibling();
            }
        }

        void OnMoveToTop(bool leftPlayer)
        {
            Debug.LogFormat("On move to top {0} {1}", leftPlayer, isLeft);

            // Every instance receives the call. The view on the named side gets sorting order 1
            // and the other gets 0.
            playerCanvas.sortingOrder = (leftPlayer == isLeft) ? 1 : 0;
        }

        public void onButtonMeterClicked()
        {
            onSpecialAbilityActivated.Invoke();
        }

        public void onButtonShufflerClicked()
        {
            onBoardAbilityActivated.Invoke(BoardAbilityType.Shuffler);
        }

        public void onButtonHammerClicked()
        {
            onBoardAbilityActivated.Invoke(BoardAbilityType.Hammer);
        }

        public void ToggleMoves(bool show)
        {
        }

        /// <summary>
        /// Switches the turn spotlight. The side gaining focus loses its dim overlay, lights its
        /// spotlight and character, and starts its timer; the other side dims and stops its timer.
        /// The overlay fade is started apart from the returned sequence.
        /// </summary>
        public virtual Sequence ToggleFocus(bool isOn, bool isGameEnd = false)
        {
            // The overlay is activated before the fade so the fade is visible. Once the fade
            // completes, it stays active only when focus was lost.
            fadeSprite.gameObject.SetActive(true);
            fadeSprite.DOFade(isOn ? 0f : OVERLAY_OPACITY, 0.3f).OnComplete(delegate ()
            {
                fadeSprite.gameObject.SetActive(!isOn);
            });

            specialAbilityButton.ToggleFocus(isOn);
            if (!isOn)
                TogglePowerupState(false, false);

            var seq = DOTween.Sequence();
            seq.Insert(0f, spotlight.DOColor(isOn ? new Color(1.0f, 1.0f, 1.0f, 0.7f) : Color.clear, 0.3f));
            seq.Insert(0f, characterControl.SetSpotlight(isOn, isOn));

            // At game end the timer is left alone, so the focused side's timer is neither started
            // nor stopped.
            if (!isGameEnd)
                seq.Insert(0f, isOn ? timer.StartTimer() : timer.StopTimer());

            // Only helpers for which the control has a board ability are refreshed. A helper with
            // zero uses left is hidden, and each helper's focus tween joins the sequence at time
            // 0.
            foreach (InGameHelperButton btn in helperButtons)
            {
                BoardAbility ability = Control.GetBoardAbility(btn.type);
                if (ability != null)
                {
                    int usesLeft = Control.Model.BoardAbilities[btn.type];
                    SetBoardAbilityButtonState(btn.type, true, usesLeft, usesLeft == 0, false);
                    seq.Insert(0f, btn.ToggleFocus(isOn));
                }
            }

            return seq;
        }

        public void ShowEmote(string emoteType, bool isSound = true)
        {
            characterControl.ShowEmote(emoteType, isSound);
        }

        /// <summary>
        /// Plays the chosen emote locally, then sends it through the network manager so the other
        /// client can show it too.
        /// </summary>
        public void OnEmoteSelected(string selectedEmote)
        {
            ShowEmote(selectedEmote);

            PhotonNetworkManager.Instance.BroadcastEmote(selectedEmote);
        }


        /// <summary>
        /// Attaches the glow effect to the given transform, or to the ability's glow point when
        /// none is given. The negative x scale mirrors it horizontally.
        /// </summary>
        public void Glow(Transform source = null)
        {
            if (source == null)
                source = glowSource;

            GameObject glow = PrefabManager.GetPrefab(PrefabTypes.Effects.AbilityGlow, 3f);
            glow.transform.SetParent(source);
            glow.transform.localScale = new Vector3(-100, 100, 1);
            glow.transform.localPosition = Vector3.zero;
        }

        public void Beam(Vector3 target, Transform source = null)
        {
            Beam beam = PrefabManager.GetPrefab<Beam>(PrefabTypes.Effects.AbilityBeam, 3f);
            if (source == null)
                source = beamSource;

            beam.transform.SetParent(source);
            beam.transform.localPosition = Vector3.zero;
            beam.transform.localScale = Vector3.one;
            // The beam is blue for the left player and red for the right.
            beam.Shoot(isLeft ? "blue" : "red", target, 2f);
        }

        public void SetDoubleScore(bool val)
        {
            x2Glow.SetActive(val);
        }

        /// <summary>
        /// Moves the character 300 units outward and halves its height, then hides the info panel
        /// and pushes the avatar 150 units outward. For example, a left character at (0, 200) moves
        /// to (-300, 100).
        /// </summary>
        public void SetOffStage()
        {
            float offset = 300;

            // EnterScreen animates back to this saved position, so SetOffStage has to run before
            // it.
            originalPos = characterControl.transform.localPosition;

            characterControl.transform.localPosition += new Vector3(isLeft ? -offset : offset, -characterControl.transform.localPosition.y / 2);

            avatarInfoCanvas.alpha = 0;
            avatarContainer.localPosition += (isLeft ? Vector3.left : Vector3.right) * 150;
        }

        /// <summary>
        /// Brings the character back from SetOffStage. It hops in place while sliding to its saved
        /// x position, wiggles, then settles to its saved height, and the avatar and info slide and
        /// fade in.
        /// </summary>
        public void EnterScreen(float delay = 0)
        {
            float totalDuration = 1f;

            int bounces = 5;
            float bounceWidth = 20f;
            float xOffset = (float)(isLeft ? -5 : 5);

            float wiggleDuration = 0.5f;
            float bounceDuration = 1f;
            // 1 s / 5 bounces / 2 = 0.1 s per half-bounce, so the five hops last exactly the 1 s
            // slide inserted at the delay.
            float interval = totalDuration / bounces / 2f;

            // This is the lowered y from SetOffStage, so the hops happen at off-stage height until
            // the final move restores originalPos.y.
            float y = characterControl.transform.localPosition.y;
            float x = originalPos.x;

            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(delay);

            for (int i = 0; i < bounces; i++)
            {
                seq.Append(characterControl.transform.DOLocalMoveY(y + bounceWidth, interval, false).SetEase(Ease.OutSine));
                seq.Append(characterControl.transform.DOLocalMoveY(y, interval, false).SetEase(Ease.InSine));
            }

            seq.Insert(delay, characterControl.transform.DOLocalMoveX(originalPos.x, totalDuration, false));

            // Wiggle legs of 0.125, 0.25 and 0.125 s after the hops. xOffset is negative on the
            // left, so the left character first moves right.
            seq.Append(characterControl.transform.DOLocalMoveX(x - xOffset, wiggleDuration / 4, false).SetEase(Ease.OutSine));
            seq.Append(characterControl.transform.DOLocalMoveX(x + xOffset, wiggleDuration / 2, false).SetEase(Ease.InOutSine));
            seq.Append(characterControl.transform.DOLocalMoveX(x, wiggleDuration / 4, false).SetEase(Ease.InOutSine));

            seq.Insert(totalDuration + delay, characterControl.transform.DOLocalMoveY(originalPos.y, bounceDuration, false));

            // The avatar entrance is at a fixed 1.5 s from the sequence start, so the delay
            // argument does not shift it.
            seq.Insert(1.5f, avatarInfoCanvas.DOFade(1, 0.5f));
            seq.Insert(1.5f, avatarContainer.DOLocalMove(Vector3.zero, 0.5f, false).SetEase(Ease.OutSine));

        }

        /// <summary>
        /// Reverses the avatar part of EnterScreen, sliding 150 units outward as the info panel
        /// fades. The character itself is not moved.
        /// </summary>
        public void LeaveCharacter()
        {
            avatarInfoCanvas.DOFade(0, 0.5f);
            avatarContainer.DOLocalMove((isLeft ? Vector3.left : Vector3.right) * 150, 0.5f, false).SetEase(Ease.InSine);
        }

        public void HideTurnScore()
        {
            // Fades the popup out after 3 s. The text is reset to "+0" only after the fade, so the
            // next ShowTurnScore counts up from zero.
            textScoreTurn.DOColor(new Color(textScoreTurnColor.r, textScoreTurnColor.g, textScoreTurnColor.b, 0f), 0.1f).SetDelay(3f).OnComplete(() => {
				textScoreTurn.text = "+0" ;
				});
        }

        /// <summary>
        /// Restarts the turn-score popup. The previous sequence is killed, the colour is restored,
        /// the label punches, and it counts from the currently shown number up to accumulatedScore
        /// over 0.75 s.
        /// </summary>
        public void ShowTurnScore(int accumulatedScore)
        {
            DOTween.Kill(textScoreTurnSequence);

            textScoreTurnSequence = DOTween.Sequence();
            textScoreTurnSequence.Insert(0, textScoreTurn.DOColor(textScoreTurnColor, 0.25f));

            textScoreTurnSequence.Insert(0, textScoreTurn.transform.DOPunchScale(Vector3.one, 0.25f, 1).OnComplete(() =>
            {
                // Restores the scale in case the punch ends off-size, so repeated punches do not
                // drift.
                textScoreTurn.transform.localScale = Vector3.one;
            }));
            textScoreTurnSequence.Insert(0, DOTween.To(value =>
            {
                // The start value is parsed from the label, which always holds a signed integer
                // such as "+12". For example, "+12" with accumulatedScore 30 counts up through
                // +13…+30, rounding each value up.
                textScoreTurn.text = "+" + Mathf.CeilToInt(value);
            }, int.Parse(textScoreTurn.text), accumulatedScore, 0.75f).SetTarget(textScoreTurn));

        }

        public void UpdateTimer(float timeLeft)
        {
            // With a grace of 2 and 10 s per turn, the left ring reads (4-2)/(10-2) = 0.25 at 4 s
            // left and reaches 0 at 2 s. The right side uses -1, so it reads (4+1)/(10+1) ≈ 0.45.
            float grace = isLeft ? Configurations.logic.timerGrace : -1; // only left player has grace
            float timeWithGrace = Mathf.Max(0, (timeLeft - grace) / (Control.Logic.gameRules.timePerTurn - grace));
            timer.SetTimer(timeWithGrace);
        }

        public void SetTimerVisibility(bool visible)
        {
            timer.gameObject.SetActive(visible);
        }

        public void StopTimer()
        {
            timer.ResetTimer();
        }

        void OnAvatarClicked()
        {
            // In single-player onboarding, avatar clicks are ignored instead of opening the stats
            // popup.
            if (Onboarding.IsInSinglePlayer) return;

            PopupStats stats = AppManager.Instance.flow.GoToPlace(AppPlace.PopupStats).GetComponent<PopupStats>();
            stats.ShowStats(Control.UserState);
        }

        public void PlayFlash()
        {
            scoreFlash.Animate();
        }

        /// <summary>
        /// Works only after GameBuilder.built has fired for the left view, since buttonEmote and
        /// emotesPanel are assigned in that callback.
        /// </summary>
        public void RemoveButtonEmote() {
            if (isLeft) {
                buttonEmote.gameObject.SetActive(false);
                emotesPanel.gameObject.SetActive(false);
            }      
        }

        /// <summary>
        /// true locks both helpers and the ability button; false re-enables them, including the
        /// helpers Init left non-interactable.
        /// </summary>
        public void ToggleLockGUI(bool state)
        {
            shuffleButton.interactable = !state;
            hammerButton.interactable = !state;

            specialAbilityButton.ToggleInteractivity(!state);
        }

        public virtual void UpdateAditionalView()
        {
        }
    }
}
