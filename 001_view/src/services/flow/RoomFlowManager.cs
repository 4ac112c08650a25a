/*
 * Keeps track of which main section panel and which stack of popups is on screen, and moves
 * between them. Init builds the sections through RoomFlowInitializer and picks the starting place
 * from tournament state or a pending NextSection. It then activates the neighbouring panels and
 * enters the starting section. Navigation requests go through GoToPlace to
 * RoomFlowTransitionsLogic, while GoToSection, GoToPopup and ClosePopup change Section and Popups
 * and record the move in ApplyFocusChanges, which raises PlaceChanged. After Init, PlaceChanged
 * also runs CheckNextPlace, so the static NextSection and NextPopup destinations, set by Init or
 * by opened push notifications, are used up one at a time after each place change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Firebase.Auth;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using controls;
using network;
using ui;
using ui.notifications;
using ui.screens;
using ui.arenaSelect;
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using utils;

namespace services.flow
{
    public class RoomFlowManager
    {
        /// <summary>
        /// A position in this array is meant to match a child index of the scroll snap content.
        /// Init and ScrollToStartSecton map places to indexes with IndexOf, and the drag handler
        /// maps indexes back; for example, Home is index 2.
        /// </summary>
        public static AppPlace[] AppPlacesOrder = { AppPlace.Store, AppPlace.Teams, AppPlace.Home, AppPlace.Events, AppPlace.Outfits, AppPlace.Game };
        public Action<AppPlace, AppPlace> PlaceChanged;
        public TopUIBar topBar;
        public NavigationUIBar navigationBar;
        public BottomBar bottomBar;
        public ScrollRect panelsScrollRect;
        /// <summary>
        /// Static pending destinations shared by every instance; CheckNextPlace resets each one to
        /// Undefined once it has read it.
        /// </summary>
        public static AppPlace NextSection = AppPlace.Undefined;
        public static AppPlace NextPopup = AppPlace.Undefined;
        
        public AppPlace StartingPlace = AppPlace.Home;
        internal RoomFlowTransitionsLogic transitionsLogic;
        internal GameObject menusContainer;
        internal CanvasGroup transitionBackground;
        internal CanvasGroup tipScreen;

        /// <summary>
        /// Init reads the starting place from this map right after initializer.Initialize, so that
        /// entry must exist by then; GoToSection adds missing sections on demand.
        /// </summary>
        internal Dictionary<AppPlace, MenuItem> appPlaceToExistingSection;
        public MenuItem Section { get; internal set; }
        public List<MenuItem> Popups { get; internal set; }
        /// <summary>
        /// The last list element is the top popup; the property is null before Init creates the
        /// list and when the list is empty.
        /// </summary>
        public MenuItem Popup => Popups == null || Popups.Count == 0 ? null : Popups[Popups.Count - 1];
        public AppPlace CurrentPlace { get; internal set; }
        public AppPlace LastPlace { get; internal set; }
        public AppPlace LastSection { get; internal set; }

        public bool IsAnimating { get; set; }
        public bool IsInit { get; private set; }
        public bool IsCanBack { get; private set; }
        public bool IsTipScreen { get; private set; }

        /// <summary>
        /// The running section scroll tween; GoToSection finishes it before starting another.
        /// </summary>
        private Tween moving;

        public bool IsPopupActive => Popup != null;
        public bool IsInGame => SectionPlace() == AppPlace.Game;
        public RoomFlowManager()
        {
            // Both start at Boot, so the first CheckIfPlaceChanged in Init sees a change and
            // raises PlaceChanged with (StartingPlace, Boot).
            LastPlace = CurrentPlace = AppPlace.Boot;
            IsCanBack = true;
        }

        public void Destroy()
        {
            // The Photon and push events are static, so without unsubscribing they would keep
            // calling into this instance after it is gone.
            UnregisterFromPhotonEvent();
            transitionsLogic.Destroy();
        }

        public void Init()
        {
            var countrySprite = CountrySprites.GetSprite("");
            transitionsLogic  = new RoomFlowTransitionsLogic(this);
            var initializer = new RoomFlowInitializer(this);
            menusContainer = GameObject.Find("Scaffold");

            RegisterToPhotonEvents();
            PushNotifications.FlushBuffer();

            // A tournament overrides the start place and discards any pending section or popup.
            if (PhotonNetworkManager.Instance.TournamentID != null)
            {
                StartingPlace = AppPlace.Events;
                NextSection = AppPlace.Undefined;
                NextPopup = AppPlace.Undefined;
            }
            else if (NextSection != AppPlace.Undefined)
            {
                StartingPlace = NextSection;
                NextSection = AppPlace.Undefined;
            }
            // This is -1 when StartingPlace is not in AppPlacesOrder;
            // SetAdjacentSectionsActive(-1) then leaves only child 0 active, because only |0 -
            // (-1)| is at most 1.
            var startingPlaceIndex = Array.IndexOf(AppPlacesOrder, StartingPlace);
            initializer.Initialize(StartingPlace);
            Section     = appPlaceToExistingSection[StartingPlace];
            CurrentPlace= StartingPlace;
            Popups      = new List<MenuItem>();
            panelsScrollRect = menusContainer.GetComponentInChildren<ScrollRect>();

            SetAdjacentSectionsActive(startingPlaceIndex);
            if (!Onboarding.IsDone)
            {
                Onboarding.ExecuteOnboardingPhase();
            }
            else
            {
                Debug.LogWarning("Onboarding done");
            }

            var snapper = menusContainer.GetComponentInChildren<HorizontalScrollSnap>();
            // When a drag ends on the panel that is already current, the snap eases back to it in
            // 0.3s; any other panel becomes a full navigation.
            snapper.onDragEnd += childIndex =>
            {
                if (CurrentPlace == AppPlacesOrder[childIndex])
                {
                    snapper.MovoTo(childIndex, .3f);
                }
                else
                {
                    GoToPlace(AppPlacesOrder[childIndex]);
                }
            };

            
            // Pending destinations are checked only after the starting section has finished
            // entering, and buffered challenges are released at that point too.
            Section.Enter().OnComplete( () =>
            {
                CheckNextPlace(CurrentPlace, LastPlace);
                PhotonNetworkManager.Instance.FlushChallengeBuffer();
            });
            
            // This runs before CheckNextPlace is subscribed at the end of Init, so the first
            // change event does not also trigger a second pending-place check.
            CheckIfPlaceChanged();
            IsInit = true;
            IsCanBack = true;
            PlaceChanged += CheckNextPlace;
        }

        /// <summary>
        /// Jumps instantly (duration 0) to the starting panel unless that panel is Home. Canvases
        /// are forced to update first so the snap works on current layout positions.
        /// </summary>
        public void ScrollToStartSecton()
        {
            var startingPlaceIndex = Array.IndexOf(AppPlacesOrder, StartingPlace);
            var homeIndex = Array.IndexOf(AppPlacesOrder, AppPlace.Home);
            var snapper = menusContainer.GetComponentInChildren<HorizontalScrollSnap>();
            if(startingPlaceIndex != homeIndex)
            {
                Canvas.ForceUpdateCanvases();
                snapper.MovoTo(startingPlaceIndex, 0f);
            }
        }

        /// <summary>
        /// Throws for places that are not sections, and throws a dictionary lookup error for a
        /// section that has not been created yet.
        /// </summary>
        public MenuItem GetSection(AppPlace place)
        {
            if (!place.IsSection())
            {
                throw new Exception($"Requeseted place {place} is not a section");
            }
            return appPlaceToExistingSection[place];
        }

        /// <summary>
        /// Finds the section's place by reference; it falls back to Home when Section matches no
        /// entry, for example when Section is null.
        /// </summary>
        public AppPlace SectionPlace()
        {
            foreach (var p2m in appPlaceToExistingSection)
            {
                if (p2m.Value == Section)
                {
                    return p2m.Key;
                }
            }
            return AppPlace.Home;
        }

        public GameObject GoToPlace(AppPlace place)
        {
            Debug.Log($"Going to {place}");
            if (place == AppPlace.CurrentSection)
            {
                return transitionsLogic.GoTo(SectionPlace());
            }
            return transitionsLogic.GoTo(place);
        }

        public GameObject GoToBack()
        {
            // For a section, the target is its back place. For a popup with at least one popup
            // under it, the target is the one below: with Popups [A, B] and B current, this goes
            // to A. Otherwise the target is the current section, which closes the popup.
            return CurrentPlace.IsSection() ? GoToPlace(Section.back) :
                   CurrentPlace.IsPopup() && Popups.Count > 1 ? GoToPlace(Popups[Popups.Count-2].appPlace) :
                   GoToPlace(SectionPlace());
        }

        internal void FromGameToMenus()
        {
            // Turns on every section panel except Game, which is the reverse of FromMenusToGame.
            menusContainer.SetActive(true);
            foreach (var p2m in appPlaceToExistingSection)
            {
                p2m.Value.gameObject.SetActive(p2m.Key != AppPlace.Game);
            }
        }

        internal void FromMenusToGame()
        {
            menusContainer.SetActive(false);
            topBar.Hide(true, 0);
            foreach (var p2m in appPlaceToExistingSection)
            {
                p2m.Value.gameObject.SetActive(p2m.Key == AppPlace.Game);
            }
        }

        internal void ShowChallengePopup(ChallengeDetails challengeDetails)
        {
            NotificationsManager.Instance.EnqueuChallengePopup(challengeDetails);
        }

        internal void ShowChallengeNotification(ChallengeDetails challengeDetails)
        {
            NotificationsManager.Instance.EnqueuChallengeNotification(challengeDetails);
        }
        /// <summary>
        /// Switches sections by closing popups, scrolling the panel strip to the target, and
        /// entering it once the old section has exited.
        /// </summary>
        internal MenuItem GoToSection(AppPlace place)
        {
            var lastPlace = CurrentPlace;

            // Asking for the current place is a no-op that returns the current section.
            if (CurrentPlace == place)
            {
                return Section;
            }

            if (!appPlaceToExistingSection.ContainsKey(place))
            {
                var initializer = new RoomFlowInitializer(this);
                initializer.CreateSection(place);
            }
            // Every open popup is closed. If the requested section is the one already under them,
            // it is simply re-entered and refocused, with no scroll.
            if (Popup != null)
            {
                foreach (var p in Popups)
                {
                    p.Exit();
                }
                Popups.Clear();
                if (Section == appPlaceToExistingSection[place])
                {
                    Section.Enter();
                    ApplyFocusChanges(place, Section);
                    return Section;
                }
            }

            // Any section other than Game moves the network connection out of a game room.
            if (place.IsSection() && place != AppPlace.Game)
            {
                PhotonNetworkManager.Instance.MoveFromGameToMaster();
            }
            var current = Section;
            var targetItem = appPlaceToExistingSection[place];

            IsAnimating = true;

            if (moving != null)
            {
                // Kill(true) completes the old tween, so its OnComplete callback still runs before
                // the new move starts.
                moving.Kill(true);
            }
            if (place.IsNavigationBar())
            {
                navigationBar.SetSelected(place, true);
                navigationBar.Show(false);
            }
            else
            {
                navigationBar.Hide(false, true);
            }

            panelsScrollRect = menusContainer.GetComponentInChildren<ScrollRect>();
            // A section's panel is its parent when that parent sits directly under the scroll
            // content. Otherwise Home's panel index is used, so both indexes always point to a
            // real panel.
            var currentSiblingSectionIndex = current.transform.parent != null &&
                                             current.transform.parent.parent == panelsScrollRect.content ?
                                             current.transform.parent.GetSiblingIndex() :
                                             appPlaceToExistingSection[AppPlace.Home].transform.parent.GetSiblingIndex();
            var targetSiblingIndex = targetItem.transform.parent != null &&
                                     targetItem.transform.parent.parent == panelsScrollRect.content ?
                                     targetItem.transform.parent.GetSiblingIndex() :
                                     appPlaceToExistingSection[AppPlace.Home].transform.parent.GetSiblingIndex();
            // Every panel between the two indexes is activated so that the scroll passes through
            // visible content; going from index 0 to 3 activates 0, 1, 2 and 3.
            int minIndex = currentSiblingSectionIndex, maxIndex = targetSiblingIndex;
            if (minIndex > maxIndex)
            {
                minIndex = targetSiblingIndex;
                maxIndex = currentSiblingSectionIndex;
            }
            for (int i = minIndex; i <= maxIndex; ++i)
            {
                panelsScrollRect.content.GetChild(i).GetChild(0).gameObject.SetActive(true);
            }
            menusContainer.gameObject.SetActive(true);

            // When the scroll ends, only the target and its direct neighbours stay active.
            moving = panelsScrollRect.GetComponent<HorizontalScrollSnap>().MovoTo(targetSiblingIndex, .4f)
                .OnComplete(() =>
                {
                    moving = null;
                    IsAnimating = false;
                    SetAdjacentSectionsActive(targetSiblingIndex);
                });
            targetItem.gameObject.SetActive(true);
            // The target enters, and CurrentPlace changes, only after the old section's exit tween
            // completes, so listeners still see the old place until then.
            current.Exit()
                .OnComplete(() => { 
                    Debug.Log("Enter" + targetItem.appPlace);
                    targetItem.Enter();
                    ApplyFocusChanges(place, targetItem);
                });

            return targetItem;
        }

        /// <summary>
        /// Activates only the panels whose index is within 1 of the given index; index 2 leaves
        /// panels 1, 2 and 3 active and hides the rest.
        /// </summary>
        public void SetAdjacentSectionsActive(int currentScreenIndex) {
            for (int i=0; i<panelsScrollRect.content.childCount; i++) {
                panelsScrollRect.content.GetChild(i).GetChild(0).gameObject.SetActive(Mathf.Abs(i - currentScreenIndex) <= 1);
            }
        }

        /// <summary>
        /// Opens a popup on top of the stack, first removing popups that may not stay under it.
        /// </summary>
        internal MenuItem GoToPopup(AppPlace place)
        {
            if (CurrentPlace == place)
            {
                return Popup;
            }

            // Popups are removed from the top until either the requested popup is found and
            // refocused, or a popup whose allowedPopupOnTop list contains the place is found and
            // kept beneath the new one.
            while (Popup != null)
            {
                if (Popup.appPlace == place)
                {
                    ApplyFocusChanges(place, Section);
                    Popup.OnReturnToFocus();
                    return Popup;
                }

                if ((Popup is PopupItem) && ((PopupItem)Popup).allowedPopupOnTop != null && 
                    ((PopupItem)Popup).allowedPopupOnTop.Contains(place))
                {
                    Popup.OnHiddenByAnotherMenuItem();
                    break;
                }
                else
                {
                    Popup.Exit();
                    Popups.RemoveAt(Popups.Count - 1);
                }
            }

            // A fresh prefab instance is created even when a popup of the same place was removed
            // from the stack in the loop above.
            var popup = PrefabManager.InstantiatePrefab<MenuItem>(place.GetPrefabType());
            Transform popupParent;
            if (place.IsUnderTopBar())
            {
                popupParent = MainCameraController.Instance.CameraUI.Find("UnderTopBar");
            }
            else
            {
                popupParent = MainCameraController.Instance.CameraPopupsUI;
            }
            popup.transform.SetParent(popupParent, false);

            popup.transform.localPosition = Vector3.zero;
            popup.transform.localScale = Vector3.one;
            popup.Enter();
            popup.OnBackClicked += () =>
            {
                if (Popups.Count > 0 && Popups[Popups.Count - 1] == popup)
                {
                    GoToBack();
                }
            };
            Popups.Add(popup);

            // Section is passed unchanged, so only CurrentPlace and LastPlace move.
            ApplyFocusChanges(place, Section);
            return popup;
        }

        private void ExitPopup()
        {
            GoToPlace(AppPlace.Home);
        }
        private void CheckIfPlaceChanged(bool suppressChangeEvent = false)
        {
            // LastPlace is updated only when PlaceChanged has listeners.
            if (CurrentPlace != LastPlace && PlaceChanged != null)
            {
                PlaceChanged(CurrentPlace, LastPlace);
                LastPlace = CurrentPlace;
            }
        }

        /// <summary>
        /// If the tip screen is not showing, this returns an empty sequence. The flag is cleared at
        /// once, and the object is disabled only after the 0.4s fade.
        /// </summary>
        public Sequence HideTipScreen()
        {
            var seq = DOTween.Sequence().SetId("MenuTipScreen");

            if (!IsTipScreen)
            {
                Debug.LogWarning("Not in tips screen, no need to hide");
                return seq;
            }

            IsTipScreen = false;

            seq.Append(tipScreen.DOFade(0, .4f));

            seq.AppendCallback(() =>
            {
                tipScreen.gameObject.SetActive(false);
            });
            return seq;
        }

        /// <summary>
        /// The tip screen fades in over 0.3s and plays the chosen tip's sequence. It then hides the
        /// top popup, prepares game prefabs and waits 0.5s. A second call while the screen is
        /// showing returns an empty sequence.
        /// </summary>
        public Sequence ShowTipScreen()
        {
            var seq = DOTween.Sequence().SetId("MenuTipScreen");

            if (IsTipScreen)
            {
                return seq;
            }

            IsTipScreen = true;

            var tipSeq = tipScreen.GetComponent<TipScreen>().ChooseTip();

            tipScreen.gameObject.SetActive(true);
            topBar.Hide(false);

            // Moving it to the last sibling draws it above its siblings.
            tipScreen.transform.SetAsLastSibling();

            tipScreen.alpha = 0;

            seq.Append(tipScreen.DOFade(1, .3f));

            seq.Append(tipSeq);

            seq.AppendCallback(() =>
            {
                if (Popup != null) 
                {
                    Debug.LogFormat("Hiding poup", Popup.name);
                    Popup.gameObject.SetActive(false);
                }

                AppManager.Instance.InitGamePrefabs();
            });

            seq.AppendInterval(.5f);

            return seq;
        }  
        
        public void SetMainPanelsScrolling(bool enabled)
        {
            panelsScrollRect.horizontal = enabled;
        }
        /// <summary>
        /// Shifts CurrentPlace into LastPlace, replaces Section only when a different item is
        /// given, and raises PlaceChanged.
        /// </summary>
        private void ApplyFocusChanges(AppPlace newPlace, MenuItem newMenuItem)
        {            
            LastPlace = CurrentPlace;
            CurrentPlace = newPlace;
            if (Section != newMenuItem)
            {
                // LastSection must be read through SectionPlace before Section is replaced,
                // because SectionPlace looks up the current Section.
                LastSection = SectionPlace();
                Section = newMenuItem;
            }
            CheckIfPlaceChanged();
        }

        private void RegisterToPhotonEvents()
        {
            Debug.Log($"---- RegisterToPhotonEvents ----");
            PhotonNetworkManager.onMatchFound      += transitionsLogic.OnMatchFound;
            PhotonNetworkManager.onRoomReady       += transitionsLogic.OnRoomReady;
            PhotonNetworkManager.OnJoinError       += transitionsLogic.OnJoinError;
            PhotonNetworkManager.onChallengeEvent  += transitionsLogic.OnChallengeEvent;
            PhotonNetworkManager.onGameCanceled    += transitionsLogic.OnGameCanceled;
            PushNotifications.OnNotificationOpened += OnNotificationOpened;
        }

        private void UnregisterFromPhotonEvent()
        {
            PhotonNetworkManager.onMatchFound      -= transitionsLogic.OnMatchFound;
            PhotonNetworkManager.onRoomReady       -= transitionsLogic.OnRoomReady;
            PhotonNetworkManager.OnJoinError       -= transitionsLogic.OnJoinError;
            PhotonNetworkManager.onChallengeEvent  -= transitionsLogic.OnChallengeEvent;
            PhotonNetworkManager.onGameCanceled    -= transitionsLogic.OnGameCanceled;
            PushNotifications.OnNotificationOpened -= OnNotificationOpened;
        }

        /// <summary>
        /// Acts on at most one pending destination per call, and a section always goes before a
        /// popup. For example, if NextSection is Events and NextPopup is X, this call goes to
        /// Events, and the PlaceChanged raised by that move calls this again to open X. Pending
        /// places are dropped in game or on the tournament tree, and kept while still at Boot.
        /// </summary>
        private void CheckNextPlace(AppPlace currentPlace, AppPlace lastPlace)
        {
            if (Section == null)
            {
                return;
            }
            if (Section.appPlace == AppPlace.Undefined || CurrentPlace.IsInGame() || TournamentScreen.Instance.IsDisplayingTournamentTree())
            {
                NextSection = AppPlace.Undefined;
                NextPopup = AppPlace.Undefined;
                return;
            }
            if (CurrentPlace == AppPlace.Boot)
            {
                return;
            }
            if (NextSection != AppPlace.Undefined)
            {
                var nextSection = NextSection;
                NextSection = AppPlace.Undefined;
                if (Section.appPlace != nextSection || (CurrentPlace != nextSection && CurrentPlace != nextSection))
                {
                    GoToPlace(nextSection);
                }
                else
                {
                    // NextSection has just been cleared, so this second pass goes on to handle
                    // NextPopup.
                    CheckNextPlace(currentPlace, lastPlace);
                }
            }
            else if (NextPopup != AppPlace.Undefined)
            {

                var nextPopup = NextPopup;
                NextPopup = AppPlace.Undefined;
                if (CurrentPlace != nextPopup)
                {
                    GoToPlace(nextPopup);
                }
            }
        }

        /// <summary>
        /// Deep links from a push notification are followed only when the app was not in focus.
        /// Enum.Parse throws on an unknown name, and that error is caught and logged.
        /// </summary>
        private void OnNotificationOpened(string message, Dictionary<string, object> additionalData, bool isAppInFocus)
        {
            if (!isAppInFocus && additionalData.ContainsKey("goToSection"))
            {
                try
                {
                    var section = (AppPlace)Enum.Parse(typeof(AppPlace), additionalData["goToSection"].ToString());
                    // Only non-game sections are accepted, and a missing goToPopup clears any
                    // older pending popup.
                    if (section.IsSection() && !section.IsInGame())
                    {
                        NextSection = section;
                        AppPlace popup = AppPlace.Undefined;
                        if (additionalData.ContainsKey("goToPopup"))
                        {
                            popup = (AppPlace)Enum.Parse(typeof(AppPlace), additionalData["goToPopup"].ToString());
                            NextPopup = popup;
                        }
                        else
                        {
                            NextPopup = AppPlace.Undefined;
                        }
                        CheckNextPlace(CurrentPlace, LastPlace);
                    }
                } catch (Exception e)
                {
                    Debug.LogErrorFormat("can't read GoToPlace notification. goToSection is: {0}, goToPopup is: {1}\n{2}", 
                        additionalData["goToSection"], additionalData.ContainsKey("goToPopup") ? additionalData["goToPopup"] : "null", e);
                }
            }
            else if (!isAppInFocus && additionalData.ContainsKey("specialOffer") && additionalData.ContainsKey("pendingSpecialOfferMessage"))
            {
                try { 
                    // Both payloads use CustomJsonResolver. Each is put at the front of the user's
                    // lists only when no entry with the same id exists, so opening the same
                    // notification twice adds nothing.
                    var offerData = JsonConvert.DeserializeObject<SpecialOfferData>(additionalData["specialOffer"].ToString(),
                    new JsonSerializerSettings { ContractResolver = new CustomJsonResolver() });
                    var pendingSpecialOfferMessage = JsonConvert.DeserializeObject<PendingSpecialOfferMessage>(additionalData["pendingSpecialOfferMessage"].ToString(),
                    new JsonSerializerSettings { ContractResolver = new CustomJsonResolver() });
                    var userState = MainUser.Instance.GetUserState();
                    if (userState != null)
                    {
                        if (userState.specialOffers.All(sp => sp.offerId != offerData.offerId))
                        {
                            userState.specialOffers.Insert(0, offerData);
                        }
                        if (userState.pendingServerMessages.All(psm => psm.id != pendingSpecialOfferMessage.id))
                        {
                            userState.pendingServerMessages.Insert(0, pendingSpecialOfferMessage);
                        }
                        PopupSpecialOffer.PrepareTemplateCache(userState);
                        DailyDealButton.PrepareTemplateCache();
                        // On Home the section is cast to ArenaSelectView so that it rechecks the
                        // pending server messages just added.
                        if (CurrentPlace == AppPlace.Home)
                        {
                            ((ArenaSelectView)Section).CheckForServerMessages();
                        }
                    }
                } catch (Exception e)
                {
                    Debug.LogErrorFormat("can't read specialOffer notification. offer is: {0}\n{1}",
                        additionalData["specialOffer"], e);
                }
            }
            else
            {
                // Any other notification, or one received while in focus, is passed to the
                // challenge handling.
                PhotonNetworkManager.Instance.onChallengeNotification(message, additionalData, isAppInFocus);
            }
        }

        /// <summary>
        /// Removes the top popup and returns focus to the section place (Home if Section matches no
        /// entry), even when more popups remain below.
        /// </summary>
        public void ClosePopup()
        {
            if (Popup != null)
            {                
                Popup.Exit();
                Popups.RemoveAt(Popups.Count - 1);

                AppPlace appPlace = AppPlace.Home;
                foreach (var kvp in appPlaceToExistingSection)
                {
                    if (Section == kvp.Value)
	                {
                        appPlace = kvp.Key;
	                }
                }

                ApplyFocusChanges(appPlace, Section);
            }
        }

        public bool IsInStack(AppPlace appPlace)
        {
            // True when the place is the current section or any popup in the stack, not only the
            // top one.
            return Section.appPlace == appPlace || Popups.Exists((popup) => popup.appPlace == appPlace);
        }
    }
}
