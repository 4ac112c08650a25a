/*
 * Drives one character avatar: it instantiates a Spine skeleton prefab for a skin, keeps it idling
 * with random blinks, and plays queued emotes either as Spine animations with optional sounds or
 * as a scaled text bubble. Awake builds the lookup tables and finds the bubble, and Init must run
 * before any animation call because those calls dereference Character. Emotes enter one of two
 * queues through ShowEmote, and ShowCurrentEmote takes one at a time, main queue first. The Spine
 * completion handler or the bubble tween's final callback clears the busy flag and pulls the next
 * emote, and the avatar returns to idle once both queues are empty.
 */
using static utils.PrefabTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Match3Engine.Models;
using Spine.Unity;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using utils;

namespace view.player
{
    public class CharacterControl : MonoBehaviour
    {
        /// <summary>
        /// These are the tint endpoints for SetSpotlight, which lerps between them by light, so 0
        /// gives this grey and 1 gives full white.
        /// </summary>
        private static Color SPINE_UNFOCUSED_COLOR = Helpers.FromHexRGBA(0x777777FF);
        private static Color SPINE_FOCUSED_COLOR = Helpers.FromHexRGBA(0xFFFFFFFF);

        public const string ANIMATION_IDLE = "idle";
        public const string ANIMATION_BLINK = "blink";
        public const string ANIMATION_HAPPY = "happy";
        public const string ANIMATION_HI = "hello";
        public const string ANIMATION_NERVOUS = "nervous";
        public const string ANIMATION_SAD = "sad";
        public const string ANIMATION_MAD = "mad";

        /// <summary>
        /// Maps the SkinModel character string to a prefab type; Init indexes it directly, so a
        /// string missing here throws KeyNotFoundException. Both spellings map to Alligator.
        /// </summary>
        public static Dictionary<string, Characters> skinMap = new Dictionary<string, Characters>() {
                { "pig", Characters.Pig },
                { "koala", Characters.Koala },
                { "bunny", Characters.Bunny },
                { "wolf", Characters.Wolf },
                { "tiger", Characters.Tiger },
                { "aligator", Characters.Alligator },
                { "alligator", Characters.Alligator },
                { "cow", Characters.Cow },
                { "chick", Characters.Chick }
            };

        /// <summary>
        /// Gives the sound-name suffix for animation emotes; PlaySpineAnimation indexes it
        /// directly, so only these four ids may reach that method with sound on.
        /// </summary>
        private static Dictionary<string, string> emoteSoundMap = new Dictionary<string, string>()
        {
            {EmoteModel.Sad,  "sad"},
            {EmoteModel.Angry,  "angry"},
            {EmoteModel.Laugh,  "happy"},
            {EmoteModel.Hi,  "hi"}
        };

        public bool IsInitiated => Character != null;

        private Dictionary<string, string> emoteToAnimationNameMap;
        private List<string> animationEmodeIds;
        private Transform avatarObject;

        public Transform AvatarObject => avatarObject;

        public SkeletonAnimation Character { get; private set; }

        private SkinModel skinModel;

        /// <summary>
        /// Decides how OnEmoteAnimationComplete treats a finished track: while idle it cycles idle
        /// and blink, otherwise it advances the emote queue.
        /// </summary>
        private bool isIdle = true;
        private bool isLeft = true;
        private bool isHasBlink = true;
        private bool isDestroyed = false;

        /// <summary>
        /// Holds the last highlight flag passed to SetSpotlight; SetIdleAnimation reapplies the dim
        /// tint when it is false.
        /// </summary>
        private bool isHighlighted = true;
        private float light = 1f;

        private const float POP_DURATION = 1f;
        private const float PAUSE_BETWEEN_EMOTES = 1f;

        /// <summary>
        /// The main queue is always drained before the secondary one.
        /// </summary>
        public Queue<EmoteModel> emotesStack = new Queue<EmoteModel>();
        public Queue<EmoteModel> secondaryEmotesStack = new Queue<EmoteModel>();
        /// <summary>
        /// Keeps emotes to one at a time; it is set on dequeue and cleared by the completion
        /// handler, the bubble tween callback, or the no-bubble fallback.
        /// </summary>
        private bool isEmoteShowingRightNow = false;

        private Transform messageTransform;
        private TMP_Text messageText;

        private bool playSounds = false;

        private bool doNotDisturb = false;

        /// <summary>
        /// Turning this on drops all pending emotes, and ShowEmote ignores new ones while it is on;
        /// an emote already playing still finishes.
        /// </summary>
        public bool DoNotDisturb
        {
            get => doNotDisturb;
            set
            {
                doNotDisturb = value;
                if (doNotDisturb)
                    ClearEmoteStack();
            }
        }

        /// <summary>
        /// Without a child at this fixed path, message emotes are skipped; the bubble starts
        /// hidden.
        /// </summary>
        private void Awake()
        {
            messageTransform = transform.Find("Container/TextBubble");
            if (messageTransform != null)
            {
                messageText = messageTransform.gameObject.GetComponentInChildren<TMP_Text>();
                messageTransform.gameObject.SetActive(false);
            }
            InitDictionaries();
        }

        /// <summary>
        /// A repeat call with the same skin id returns early and leaves isLeft and playSounds
        /// unchanged; otherwise the old avatar is destroyed and a new prefab is placed under this
        /// transform at a fixed offset and scale.
        /// </summary>
        public void Init(SkinModel skinModel, bool isLeft, bool playSounds)
        {
            if (Character != null)
            {
                if (skinModel.id == this.skinModel.id) return;

                Destroy();
            }

            this.isLeft = isLeft;
            this.skinModel = skinModel;
            this.playSounds = playSounds;
            DoNotDisturb = false;

            Characters skin = skinMap[skinModel.character];
            avatarObject = PrefabManager.InstantiatePrefab<Transform>(skin);
            avatarObject.SetParent(transform);
            avatarObject.localPosition = new Vector3(0f, -15f);
            avatarObject.localScale = Vector3.one * 55f;

            Character = avatarObject.GetComponentInChildren<SkeletonAnimation>();
            UpdateSkin(skinModel);
            Character.state.Complete += OnEmoteAnimationComplete;

            // Blinking is enabled only when the skeleton data contains a blink animation.
            isHasBlink = Character.SkeletonDataAsset.GetSkeletonData(false).FindAnimation(ANIMATION_BLINK) != null;

            // Idle starts after a random 0.5 to 3 second delay; Invoke finds the method by its
            // name string, so renaming SetIdleAnimation stops this call.
            Invoke("SetIdleAnimation", Random.Range(0.5f, 3f));
        }

        public void UpdateSkin(SkinModel skinModel)
        {
            Character.skeleton.SetSkin(skinModel.spine);
            Character.skeleton.SetToSetupPose();
        }

        public void Destroy()
        {
            if (Character == null) return;

            // Unsubscribes before the avatar is destroyed so its animation state no longer calls
            // back into this component.
            Character.state.Complete -= OnEmoteAnimationComplete;
            Destroy(avatarObject.gameObject);
        }

        public void SetIdleAnimation()
        {
            isIdle = true;
            Character.state.SetAnimation(0, ANIMATION_IDLE, true);
            // Emotes switch the spotlight on, so an unhighlighted character is dimmed again here
            // by tweening light back to 0.
            if (!isHighlighted)
                SetSpotlight(false, isHighlighted);
        }

        /// <summary>
        /// Fires on every completed loop of the looping idle too, so a blink can follow any idle
        /// cycle. Random.Range(0, 100) yields 0 to 99, and only 51 to 99 pass, which is a 49
        /// percent chance.
        /// </summary>
        public void OnEmoteAnimationComplete(Spine.TrackEntry trackEntry)
        {
            // Resets to the setup pose so bones keyed by the finished animation do not carry into
            // the next one.
            Character.skeleton.SetToSetupPose();
            if (isIdle)
            {
                if (Character.state.GetCurrent(0).Animation.Name == ANIMATION_BLINK)
                {
                    Character.state.SetAnimation(0, ANIMATION_IDLE, true);
                }
                else if (isHasBlink && Random.Range(0, 100) > 50)
                {
                    Character.state.SetAnimation(0, ANIMATION_BLINK, false);
                }
            }
            else if (emoteToAnimationNameMap.ContainsValue(trackEntry.Animation.Name))
            {
                isEmoteShowingRightNow = false;
                ShowCurrentEmote();
            }
        }

        public void ShowEmote(string emoteId, bool isSound = true, bool useMainStack = true)
        {
            if (DoNotDisturb)
                return;

            Debug.LogFormat("Character showing emote - {0}!", emoteId);
            // Clearing isIdle at once stops the running idle loop's completions from starting
            // blinks.
            isIdle = false;

            if (useMainStack)
                emotesStack.Enqueue(new EmoteModel() { emoteId = emoteId, isSound = isSound });
            else
                secondaryEmotesStack.Enqueue(new EmoteModel() { emoteId = emoteId, isSound = isSound });

            ShowCurrentEmote();
        }

        public void ClearEmoteStack()
        {
            emotesStack.Clear();
            secondaryEmotesStack.Clear();
        }

        public void ShowCurrentEmote()
        {
            if (!isEmoteShowingRightNow && (emotesStack.Count > 0 || secondaryEmotesStack.Count > 0))
            {
                isEmoteShowingRightNow = true;
                
                // For example, with main [Hi] and secondary [Sad], Hi plays first and Sad plays on
                // the next advance.
                EmoteModel emote = emotesStack.Count > 0 ? emotesStack.Dequeue() : secondaryEmotesStack.Dequeue();
                // Any id outside the four animation emotes is shown as a text bubble.
                if (IsAnimationEmote(emote.emoteId))
                    PlaySpineAnimation(emote.emoteId, emote.isSound);
                else
                    PlayMessageAnimation(emote.emoteId);
            }
            else if (emotesStack.Count == 0 && secondaryEmotesStack.Count == 0)
                SetIdleAnimation();
        }

        private bool IsAnimationEmote(string emoteId)
        {
            return animationEmodeIds.Contains(emoteId);
        }

        private void PlaySpineAnimation(string emoteId, bool isSound)
        {
            if (isSound)
            {
                var soundSuffix = emoteSoundMap[emoteId];

                if (!string.IsNullOrEmpty(soundSuffix) && playSounds)
                {
                    // For example, character "pig" with Laugh plays "character_pig_happy".
                    var soundName = string.Format("character_{0}_{1}", skinModel.character, soundSuffix);
                    MasterAudio.PlaySound(soundName);
                }
            }
            SetSpotlight(true, isHighlighted);
            // The emote animation does not loop, so Complete fires once and the queue advances.
            Character.state.SetAnimation(0, emoteToAnimationNameMap[emoteId], false);
        }

        public void PlayMessageAnimation(string emoteId)
        {
            // Without a bubble the emote is dropped and the next one is tried immediately.
            if (messageTransform == null)
            {
                isEmoteShowingRightNow = false;
                ShowCurrentEmote();
                return;
            }

            if (messageText != null)
            {
                // With no matching configuration entry, the bubble keeps its previous text.
                var emoteConfig = controls.Configurations.general.emotes.FirstOrDefault(
                    (ecm) => ecm.emoteId == emoteId
                );
                if (emoteConfig != null)
                {
                    messageText.text = emoteConfig.messageText;
                }
            }

            messageTransform.gameObject.SetActive(true);

            // The bubble grows to full size over 0.2 s, shrinks from 1 + 1 - 0.4 = 1.6 s to 1.8 s,
            // and at 2.0 s is hidden and the queue advances.
            float duration = 0.2f;
            Sequence seq = DOTween.Sequence();
            seq.Insert(0, messageTransform.DOScale(Vector3.one, duration));
            seq.Insert(POP_DURATION + PAUSE_BETWEEN_EMOTES - (2 * duration), messageTransform.DOScale(Vector3.zero, duration));
            seq.InsertCallback(POP_DURATION + PAUSE_BETWEEN_EMOTES, () =>
            {
                messageTransform.gameObject.SetActive(false);
                isEmoteShowingRightNow = false;
                ShowCurrentEmote();
            });
        }

        void OnDestroy()
        {
            // Lets the spotlight tween stop touching the skeleton after this object is gone.
            isDestroyed = true;
        }

        /// <summary>
        /// Tweens light toward 1 when on or 0 when off over 0.3 s, recoloring the skeleton on each
        /// update. It stores the highlight flag for later returns to idle and returns the sequence
        /// so callers can chain on it.
        /// </summary>
        public Sequence SetSpotlight(bool isOn, bool isHighlighted)
        {
            this.isHighlighted = isHighlighted;

            var seq = DOTween.Sequence();
            seq.Insert(0,
                DOTween.To(() => light, (value) => light = value, isOn ? 1f : 0f, 0.3f)
                .OnUpdate(() =>
                {
                    if (!isDestroyed)
                    {
                        Character.Skeleton.SetColor(
                        Color.Lerp(
                            SPINE_UNFOCUSED_COLOR,
                            SPINE_FOCUSED_COLOR,
                            light
                            )
                        );
                    }
                })
                );
            
            return seq;
        }

        public void WaveHello()
        {
            ShowEmote(EmoteModel.Hi);
        }

        public void Happy()
        {
            ShowEmote(EmoteModel.Laugh);
        }

        /// <summary>
        /// Every id in animationEmodeIds must also be a key in emoteToAnimationNameMap and
        /// emoteSoundMap, because both are indexed without checks.
        /// </summary>
        private void InitDictionaries() {
                emoteToAnimationNameMap = new Dictionary<string, string>() {
                    { EmoteModel.Sad, ANIMATION_SAD },
                    { EmoteModel.Angry, ANIMATION_MAD },
                    { EmoteModel.Laugh, ANIMATION_HAPPY },
                    { EmoteModel.Hi, ANIMATION_HI },
                };
                animationEmodeIds = new List<string>() {
                    EmoteModel.Sad, EmoteModel.Laugh, EmoteModel.Angry, EmoteModel.Hi
                };
            }

            /// <summary>
            /// Schedules the four animation emotes at 0, 2, 4 and 6 s, then each configured emote 2
            /// s apart from 8 s; the entry at i = 2 fires at 12 s. Overlapping emotes wait in the
            /// queue.
            /// </summary>
            public void TestEmotes()
            {
                Sequence seq = DOTween.Sequence();
                seq.InsertCallback(0, () =>
                {
                    ShowEmote(EmoteModel.Sad);
                });
                seq.InsertCallback(2, () =>
                {
                    ShowEmote(EmoteModel.Angry);
                });
                seq.InsertCallback(4, () =>
                {
                    ShowEmote(EmoteModel.Laugh);
                });
                seq.InsertCallback(6, () =>
                {
                    ShowEmote(EmoteModel.Hi);
                });
                for (int i = 0; i < controls.Configurations.general.emotes.Count; i++)
                {
                    // Declaring emC inside the loop gives each closure its own entry.
                    var emC = controls.Configurations.general.emotes[i];
                    seq.InsertCallback(8 + 2 * i, () =>
                    {
                        ShowEmote(emC.emoteId);
                    });
                }

        }
    }


}
