/*
 * Shows a countdown button for the user's current popup offer. Its look is either a child of a
 * shared template prefab or an offer-specific prefab loaded from asset bundles.
 * PrepareTemplateCache fills two static caches shared by all instances: the names of the local
 * templates and any bundle template not yet known. ToggleButton shows the button and selects a
 * template, and Update retries the selection while none is found. A Countdown component writes the
 * time text and hides the button on expiry, and a click opens a purchase popup chosen by the
 * offer's products.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace ui.arenaSelect
{
    public class DailyDealButton : MonoBehaviour
    {
        /// <summary>
        /// Names of the children in the local template prefab; null until PrepareTemplateCache
        /// first runs.
        /// </summary>
        private static List<string> localTemplates;
        /// <summary>
        /// Bundle-loaded template prefabs keyed by templateId; buttons use copies, and the stored
        /// object itself is kept inactive.
        /// </summary>
        private static Dictionary<string, GameObject> templatesFromBundles = new Dictionary<string, GameObject>();

        private bool toggle;
        private TextMeshProUGUI textTime;
        private _2dxFX_Shiny_Reflect reflect;
        private Image image;
        private Transform defaultTransform;
        private Transform selectedTransform;
        private RectTransform templates;
        private const string SHINE_TWEEN_ID = "SHINE_TWEEN_ID";
        private bool initiated;

        public static void PrepareTemplateCache()
        {
            // The local prefab is instantiated here only to read its child names, once per run.
            if (localTemplates == null)
            {
                localTemplates = new List<string>();
                var localTemplatesHolder = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.UI.ButtonDailyDealTemplate);
                foreach (Transform child in localTemplatesHolder)
                {
                    localTemplates.Add(child.name);
                }
            }

            var offer = controls.MainUser.Instance.CurrentPopupOffer;
            // A load is requested only when the id is neither a local template nor already cached.
            // A null result leaves the id uncached, so a later call asks again.
            if (offer != null && !localTemplates.Contains(offer.templateId) && !templatesFromBundles.ContainsKey(offer.templateId))
            {
                controls.AssetBundlesManager.Instance.GetAssetAsync<GameObject>($"specialoffers/{offer.templateId}", $"shlong-{offer.templateId}.prefab", (templateGO) =>
                {
                    if (templateGO != null)
                    {
                        templatesFromBundles[offer.templateId] = templateGO;
                        // Instantiate copies the inactive state, so each copy stays hidden until
                        // SetTemplateByCurrentPopupOffer activates it.
                        templateGO.SetActive(false);
                    }
                });
            }
        }

        private void Init()
        {
            // Awake and ToggleButton both call Init; the flag makes the template setup run once
            // per instance, whichever comes first.
            if (initiated)
            {
                return;
            }

            initiated = true;

            templates = PrefabManager.InstantiatePrefab<RectTransform>(PrefabTypes.UI.ButtonDailyDealTemplate);
            templates.SetParent(transform);
            templates.localScale = Vector3.one;
            templates.anchoredPosition = Vector3.zero;

            defaultTransform = transform.Find("default");
            // selectedTransform starts as the default child, so the first ToggleButton(true) hides
            // it before picking an offer template.
            selectedTransform = defaultTransform;

            // All templates start hidden; only the selected one is activated later.
            foreach (Transform child in templates)
            {
                child.gameObject.SetActive(false);
            }
        }

        private void Awake()
        {
            Debug.LogFormat("INIT DAILY DEAL {0}", gameObject.GetInstanceID());
            Init();
            // onCountdownUpdate is assigned, which replaces any earlier handler, while the
            // completion handler is added to the event.
            GetComponent<Countdown>().onCountdownUpdate = OnCountdownUpdate;
            GetComponent<Countdown>().onCountdownComplete += OnCountdownComplete;
            GetComponent<Button>().onClick.AddListener(OnDailyDealClick);
        }

        private void OnDestroy()
        {
            DOTween.Kill(SHINE_TWEEN_ID);
        }

        void Update()
        {
            // A null selection means the last lookup found no template, for example while a bundle
            // template is still loading, so the lookup is retried every frame.
            if (selectedTransform == null)
            {
                SetTemplateByCurrentPopupOffer();
            }
        }

        public void ToggleButton(bool toggle)
        {
            Debug.Log("Toggle daily deal button " + toggle);
            Init();
            this.toggle = toggle;
            gameObject.SetActive(toggle);
            // Any running countdown stops here; SetTemplateByCurrentPopupOffer restarts it once a
            // template is found.
            GetComponent<Countdown>().StopCounting();

            if (toggle)
            {
                var offer = controls.MainUser.Instance.CurrentPopupOffer;
                // With no offer, the method calls itself once with false, which hides the button
                // and returns.
                if (offer == null)
                {
                    ToggleButton(false);
                    return;
                }

                selectedTransform.DOKill();
                // The previous template is hidden and cleared, so Update keeps retrying if the new
                // lookup fails.
                if (selectedTransform != null)
                {
                    selectedTransform.gameObject.SetActive(false);
                    selectedTransform = null;
                }
                SetTemplateByCurrentPopupOffer();
            }
        }

        private void SetTemplateByCurrentPopupOffer()
        {
            var offer = controls.MainUser.Instance.CurrentPopupOffer;

            // Bundle templates win. A fresh copy is parented under the templates holder on each
            // call. Otherwise a local child named after templateId is used, or null if there is
            // none.
            if (templatesFromBundles.ContainsKey(offer.templateId))
            {
                selectedTransform = Instantiate(templatesFromBundles[offer.templateId]).GetComponent<RectTransform>();
                selectedTransform.SetParent(templates);
                selectedTransform.localScale = Vector3.one;
                selectedTransform.localPosition = Vector3.zero;
            }
            else
            {
                selectedTransform = templates.Find(offer.templateId);
            }

            if (selectedTransform != null)
            {
                selectedTransform.gameObject.SetActive(true);
                image = selectedTransform.GetComponent<Image>();
                // Each template needs a TextTime child; OnCountdownUpdate writes the remaining
                // time into it.
                textTime = selectedTransform.Find("TextTime").GetComponent<TextMeshProUGUI>();
                // The countdown runs to the offer's expiry, and the first shine starts after 2 s.
                GetComponent<Countdown>().StartCountdown(offer.expiry);
                ShineReflect(2f);
            }
        }

        void OnCountdownUpdate(int totalSeconds, string timeLeftText)
        {
            textTime.text = timeLeftText;
        }

        void OnCountdownComplete()
        {
            // On expiry the button hides through ToggleButton(false).
            ToggleButton(false);
        }

        void OnDailyDealClick()
        {
            Debug.Log("OnDailyDealClick");
            var offer = controls.MainUser.Instance.CurrentPopupOffer;

            //Simple diamond booster with payment view gets to its own view
            if (offer.products.Count == 1 &&
                offer.products[0].productType == SpecialOfferProductType.SpecialAbility &&
                controls.Configurations.logic.specialAbilities.GetConfig(offer.products[0].boosterType).rarity == 3)
            {
                // A single special-ability product whose booster config has rarity 3 goes to the
                // diamond booster popup with an empty result callback. Other offers open the
                // special offer popup only if PopupSpecialOffer.CanDisplay allows it.
                var buyDialog = controls.AppManager.Instance.flow.GoToPopup(AppPlace.PopupBuyDiamondBooster).GetComponent<PopupBuyDiamondBooster>();
                buyDialog.Init(offer, (successBuy) =>
                {
                });
            }
            else if (PopupSpecialOffer.CanDisplay(offer))
            {
                var dialog = controls.AppManager.Flow.GoToPlace(AppPlace.PopupSpecialOffer).GetComponent<PopupSpecialOffer>();
                dialog.Init(offer);

                var userState = controls.MainUser.Instance.GetUserState();
                // Opening the offer consumes the matching pending server message: it is removed
                // from the local user state, the state is saved, and then the message is deleted
                // on the server by id.
                var serverMessage = controls.MainUser.Instance.GetUserState().pendingServerMessages.FirstOrDefault(m => m is PendingSpecialOfferMessage && ((PendingSpecialOfferMessage)m).specialOfferId == offer.offerId);
                if (serverMessage != null)
                {
                    userState.pendingServerMessages.Remove(serverMessage);
                    controls.MainUser.Instance.SetUserState(userState);
                    network.MetaGameServerManager.Instance.DeletePendingServerMessage(serverMessage.id, null);
                }
            }
        }

        void ShineReflect(float delay)
        {
            // Any shine chain running under this id is stopped first, so restarts don't stack.
            DOTween.Kill(SHINE_TWEEN_ID);

            reflect = selectedTransform.GetComponentInChildren<_2dxFX_Shiny_Reflect>(true);
            if (reflect == null)
            {
                return;
            }

            reflect.gameObject.SetActive(false);

            // Light goes from 0 to 1.2 over 1.2 s after the delay, and the reflect object is
            // visible only while tweening. On completion the method calls itself with a delay of
            // 2, 3 or 4 s, since the int Random.Range excludes 5. OnDestroy ends the chain by
            // killing the id.
            DOTween.To(value =>
            {
                reflect.Light = value;
            }, 0, 1.2f, 1.2f).SetEase(Ease.OutSine).SetDelay(delay).OnStart(() =>
            {
                reflect.gameObject.SetActive(true);
            }).OnComplete(() =>
            {
                reflect.gameObject.SetActive(false);
                ShineReflect(Random.Range(2, 5));
            }).SetId(SHINE_TWEEN_ID);
        }
    }
}
