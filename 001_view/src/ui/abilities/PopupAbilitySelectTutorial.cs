/*
 * Runs a booster tutorial overlay on top of the ability select popup. A soft mask cuts out one
 * target (the ability item, the play area or a ministore item), and a looping hand pointer and a
 * text bubble point at it. ShowSelect starts the flow. Clicking the item leads to ShowMinistore
 * when step is 2, or to ShowPlay after half a second otherwise. A ministore click also leads to
 * ShowPlay and reports a server event. Each entry point first calls Init, which finds the child
 * objects again and kills tweens that carry the shared animation id or target the hand.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ui.screens;
using Match3Engine;
using Match3Engine.Data;
using view.effects;
using controls;
using network;
using utils;

namespace ui.abilities
{
    public class PopupAbilitySelectTutorial : MonoBehaviour
    {
        const string WIGGLE_SCALE_ID = "PopupAbilitySelectTutorial_Wiggle";
        const string ANIMATION_ID = "PopupAbilitySelectTutorial";
        const string TEXT_SELECT_BOOSTER = "<color=#6309FF>hey, YOU UNLOCKED A NEW BOOSTER!</color>";
        const string TEXT_SELECT_PLAY = "<color=#6309FF>Looks like you got a new \nBOOSTER!</color>";
        const string TEXT_PURCHASE_PLAY = "<color=#6309FF>Now lets put these boosters up to use!</color>";
        const string TEXT_PURCHASE_SELECT = "<color=#6309FF>Oh no!\nYou're out of BOOSTERS!</color>";
        const string TEXT_PURCHASE_MINISTORE = "<color=#6309FF>Use <sprite name=gem> to buy a Booster pack!</color>";

        HandController hand;
        SoftMasking.SoftMask mask;
        Image backdrop;
        Transform maskItem;
        Transform maskPlayItem;
        Transform maskMiniItem;

        controls.OnboardingTextBubbleController bubbleController;
        CanvasGroup canvasGroup;

        PopupAbilitySelect popupAbilitySelect;
        PopupAbilityItem targetItem; //For showing Select
        Button targetMinistoreItem;  //For showing MiniStore item

        /// <summary>
        /// Only the value 2 is tested, so any other value takes the select/play path.
        /// </summary>
        int step; //1 - select/play or 2 - purchase

        private void Awake()
        {
            // The overlay starts fully transparent and only becomes visible through the fade in
            // ShowSelect or ShowMinistore.
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
        }

        private void OnDestroy()
        {
            // Stops queued tutorial sequences and hand loops so their callbacks don't touch
            // destroyed objects.
            DOTween.Kill(ANIMATION_ID);
            DOTween.Kill(hand);
        }

        void Init()
        {
            // The children are looked up by fixed path names, so renaming them in the prefab makes
            // Find return null and GetComponent throw.
            hand = transform.Find("Hand/HandPointer").GetComponent<HandController>();
            hand.gameObject.SetActive(true);

            mask = transform.Find("Mask").GetComponent<SoftMasking.SoftMask>();

            maskItem = transform.Find("MaskItem");
            maskMiniItem = transform.Find("MaskMiniItem");
            maskPlayItem = transform.Find("MaskPlayItem");

            backdrop = transform.Find("Mask/Backdrop").GetComponent<Image>();

            popupAbilitySelect = GetComponentInParent<PopupAbilitySelect>();
            // GetComponentInChildren returns the first PopupAbilityItem it finds, so that item is
            // the one highlighted.
            targetItem = popupAbilitySelect.GetComponentInChildren<PopupAbilityItem>();

            // Killing here lets each Show call start clean, with no earlier sequence or hand loop
            // still running.
            DOTween.Kill(ANIMATION_ID);
            DOTween.Kill(hand);

            // The bubble is created once and reused by every later Init call.
            if(bubbleController == null)
                bubbleController = utils.PrefabManager.InstantiatePrefab<OnboardingTextBubbleController>(PrefabTypes.OnBoardingPrefabs.OnboardingTextBubble);

            Newtonsoft.Json.Linq.JObject paramsObject = new Newtonsoft.Json.Linq.JObject();
            paramsObject["hostImageNamem"] = "Tiger";

            onboarding.OnboardingStep stepInfo = new onboarding.OnboardingStep()
            {
                functionName = "HighlightArenaItem",
                hostText = string.Empty,
                tooltipDirection = "right",
                functionParams = paramsObject
            };

            bubbleController.InitForStep(stepInfo);
        }

        public Sequence ShowSelect(int step)
        {
            gameObject.SetActive(true); //So onStart() doesnt wait 1 frame

            this.step = step;

            Init();
            ToggleAbilitySelectClose(false);
            ToggleButtons(false);

            // Step 2 tells the player they are out of boosters, and any other step announces a new
            // booster.
            var bubbleText = TEXT_SELECT_BOOSTER;
            if (step == 2)
            {
                bubbleText = TEXT_PURCHASE_SELECT;
            }

            bubbleController.MovePanel( new Vector3(-20, -270), 0);
            hand.transform.parent.localPosition = Vector3.up * 300;
            // The cutout follows this rect, so the highlighted area is wherever MaskItem sits in
            // the prefab.
            mask.separateMask = maskItem.GetComponent<RectTransform>();
            // Each ShowSelect call adds one listener, and OnItemSelected removes one on the first
            // click.
            targetItem.onClick.AddListener(OnItemSelected);
            
            // Timeline: a 0.5s fade-in, then a 0.1s pause, then the wiggles start at about 0.6s,
            // followed at once by the bubble text.
            return DOTween.Sequence().SetId(ANIMATION_ID)
                .OnStart(() => {
                 ToggleButtons(false);
                 targetItem.interactable = true;
                 this.gameObject.SetActive(true);
               })
                .Append(canvasGroup.DOFade(1, 0.5f).SetEase(Ease.OutSine))
                .AppendInterval(0.1f)
                .AppendCallback(() => {
                    // The relative scale of -0.4 with a yoyo loop shrinks the mask item, for
                    // example from 1 to 0.6 and back, with no end.
                    WiggleScale(maskItem, -0.4f, 0.5f, 0);
                    WiggleHand();
                   })
                .AppendCallback(() => {
                    bubbleController.ShowText(bubbleText);
                });
        }

        void OnItemSelected()
        {
           
            hand.Hide(0.2f);
            bubbleController.Hide();

            // Removing the listener makes later clicks on the item no longer advance the tutorial.
            targetItem.onClick.RemoveListener(OnItemSelected);
            ToggleButtons(false);

            if (step == 2)
            {
                ShowMinistore();
            }
            else
            {
                //Play
                DOVirtual.DelayedCall(0.5f, () => ShowPlay()).SetTarget(this);
            }
            
        }


        /// <summary>
        /// With a null text the bubble is hidden. Otherwise the bubble moves to Y 450 and shows the
        /// text right after the wiggle starts.
        /// </summary>
        public Sequence ShowPlay(string text = null)
        {
            Init();
            ToggleButtons(false);
            Debug.Log("ShowPlay");

            if(text != null)
                bubbleController.MovePanelY(450);	
            else
                bubbleController.Hide();
       
            // Places the hand 410 units below its parent's origin, pointing at the play area.
            hand.transform.parent.localPosition = Vector3.up * -410;
            mask.separateMask = maskPlayItem.GetComponent<RectTransform>();

            var s = DOTween.Sequence().SetId(ANIMATION_ID);

            s.AppendCallback(() => {
                WiggleScale(maskPlayItem, -0.4f, 0.5f, 0);
                WiggleHand();
            });
 
            if (text != null) 
            {  
                s.AppendCallback(() =>
                {
                    bubbleController.ShowText(text);
                });
            }

            // The trailing 0.5s interval makes the returned sequence last past the callbacks, so
            // callers that chain onto it wait that long.
            s.AppendInterval(0.5f);
            return s;
        }

        //Only step 2 - purchase tutorial
        public Sequence ShowMinistore()
        {
            Init();
            ToggleMiniStoreClose(false);
            // Timeline: fade out over 0.3s, wait 0.3s, switch the cutout while the overlay is
            // transparent, then fade in over 0.3s. Wiggles and text start at about 0.9s.
            bubbleController.MovePanelY(203f);

            hand.transform.parent.localPosition = Vector3.up * -110; 

            DG.Tweening.Sequence s = DOTween.Sequence().SetId(ANIMATION_ID).OnStart(() => {
                // The listener is attached when the sequence starts, not when ShowMinistore is
                // called.
                targetMinistoreItem.onClick.AddListener(OnMinistoreItemClick);
                });

            s.Append(canvasGroup.DOFade(0, 0.3f).SetEase(Ease.OutSine));
            s.AppendInterval(0.3f);

            s.AppendCallback(() => {
                DOTween.Kill(WIGGLE_SCALE_ID);    
               mask.separateMask = maskMiniItem.GetComponent<RectTransform>();
                });

            s.Append(canvasGroup.DOFade(1, 0.3f).SetEase(Ease.OutSine));
            s.AppendCallback(() => {
                WiggleHand();
                WiggleScale(maskMiniItem, -0.4f, 0.5f, 0);
            });
            s.AppendCallback(() => {
              bubbleController.ShowText(TEXT_PURCHASE_MINISTORE);
              });

            return s; 
        }
        
        void OnMinistoreItemClick()
        {
            bubbleController.Hide();

            hand.Hide(0.2f);
            // Passing true re-enables the top bar that ShowMinistore disabled.
            ToggleMiniStoreClose(true);

            targetMinistoreItem.onClick.RemoveListener(OnMinistoreItemClick);
            ToggleButtons(false);

            // SetTarget(this) ties the delayed call to this component. Without text, ShowPlay
            // keeps the bubble hidden.
            DOVirtual.DelayedCall(0.5f, () => { ShowPlay();
                MetaGameServerManager.Instance.ReportEvent("booster_tutorial_step", new Dictionary<string, object>() { { "step", 2 } });
            }).SetTarget(this);
        }

        /// <summary>
        /// Disables the buttons and the top bar whatever the purchase result, since neither
        /// argument is read.
        /// </summary>
        void OnMiniStoreExit(bool bought, SpecialAbilityType typeBought)
		{ 
            ToggleButtons(false);
            AppManager.Flow.topBar.SetEnable(false);
        }
        public void ToggleButtons(bool toggle)
        {
        }

        /// <summary>
        /// With false, both the top bar and the popup's back button are turned off, so the player
        /// can't leave the popup during the tutorial.
        /// </summary>
        void ToggleAbilitySelectClose(bool toggle)
        {
            Debug.Log("ToggleAbilitySelectClose");
            AppManager.Flow.topBar.SetEnable(toggle);
            popupAbilitySelect.buttonBack.gameObject.SetActive(toggle);
        }

        void ToggleMiniStoreClose(bool toggle)
        {
            Debug.Log("ToggleMiniStoreClose");
            AppManager.Flow.topBar.SetEnable(toggle);
        }


        /// <summary>
        /// The parameter hides the component's own transform. The sequence targets the given
        /// transform and loops with no end, so the delay interval is repeated on every cycle.
        /// </summary>
        void WiggleScale(Transform transform, float scale, float duration, float delay)
        {
            var s = DOTween.Sequence();
            s.SetTarget(transform).SetLoops(-1, LoopType.Yoyo);
            s.AppendInterval(delay);
            s.Append(transform.DOScale(scale, duration).SetRelative(true).SetEase(Ease.InOutSine));	
        }

        //hand
        void WiggleHand()
        {
            hand.Show(0.2f);

            // SetTarget is called twice and the last call wins, so the target is the hand, which
            // lets DOTween.Kill(hand) stop this loop. Each outer loop grows the hand by 0.4 and
            // back over 0.8s (for example 1 to 1.4 to 1), then restarts.
            var s = DOTween.Sequence().SetTarget(transform).SetLoops(-1, LoopType.Restart)
                .OnStart(()=>{ hand.gameObject.SetActive(true); })
                .OnComplete(()=>{ hand.gameObject.SetActive(true); })
                .SetTarget(hand)
                .Append(hand.transform.DOScale(0.4f, 0.4f).SetRelative(true).SetLoops(2, LoopType.Yoyo))
                .SetEase(Ease.InOutSine);
        }


    }
}
