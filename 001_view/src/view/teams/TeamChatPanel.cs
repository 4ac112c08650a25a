/*
 * Shows a team's chat feed from a Firebase Realtime Database query and lets the player post
 * messages and ask the team for items. Database events only queue snapshots; Update drains that
 * queue while the Teams place is shown and not animating, cloning one template per message type
 * into the scroll content. Each user-state change refreshes the request button, its countdown and
 * the helps-left text, then runs Init, which resets the feed and subscribes again when the team or
 * the sign-in changed. Scrolling to the top widens the query by one batch, and a claimable request
 * of the player's own is scrolled into view once per Enter.
 */
using controls;
using DG.Tweening;
using Firebase.Database;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using services;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

namespace view.teams
{
    public class TeamChatPanel : UIPanel
    {
        public static TeamChatPanel Instance { get; private set; }
        public TeamModel currentTeam { get; private set; }

        private ScrollRect scrollRectRef;
        /// <summary>
        /// Looked up once on first use and cached in scrollRectRef.
        /// </summary>
        private ScrollRect scrollRect
        {
            get
            {
                if(scrollRectRef == null)
                    scrollRectRef = transform.Find("ScrollView").GetComponent<ScrollRect>();
                return scrollRectRef;
            }
        }

        private bool isInitiated = false;
        private bool scrollToBottomOnEnter = false;
        private bool scrollToMyTeamRequestOnEnter = false;
        private Query RTDBReference;
        /// <summary>
        /// Messages the query should keep. SetRTDBReference asks Firebase for this many plus one
        /// extra batch.
        /// </summary>
        private int messagesToDraw = 0;
        /// <summary>
        /// Time bounds of the drawn messages. PopulatePandingSnapshots uses them to decide whether
        /// a message goes at the bottom or the top of the list.
        /// </summary>
        private int earliestMessageTime = int.MaxValue;
        private int latestMessageTime = 0;
        /// <summary>
        /// Drawn messages keyed by the database child key. A request message's key is its
        /// teamRequestId, which lets the request lookups find it.
        /// </summary>
        private Dictionary<string, TeamMessage> messages = new Dictionary<string, TeamMessage>();
        private Dictionary<TeamMessageType, Transform> messageTemplates = new Dictionary<TeamMessageType, Transform>();
        private bool scrolledToCollectableMessage = false;
        /// <summary>
        /// Snapshots received from the database and not yet turned into messages. They are drained
        /// in Update, and RemoveRTDBEvents clears them.
        /// </summary>
        private List<DataSnapshot> pandingSnapshots = new List<DataSnapshot>();

        private Button teamRequestButton;
        private Button newMessageButton;
        private TMP_Text boosteRequestTimeText;
        private TMP_Text helpsLeftText;
        private Countdown boosteRequestcountdown;
        private Transform bottomTransform;
        private Transform writeMessageTransform;
        private InputField writeMessageText;
        private Button sendMessageButton;
        private Button cancelMessageButton;

        public TeamTitleItem teamTitleItem; 

        void Awake()
        {
            // Register the reconnect callback so each later Firebase reconnect subscribes again.
            Instance = this;
            FirebaseClient.Instance.firebaseReconnectCallback = OnFirebaseReconnected;

            foreach (Transform template in transform.Find("ScrollView/Viewport/Content"))
            {
                // Each template child must be named exactly after a TeamMessageType value;
                // otherwise Enum.Parse throws here. A repeated name makes Add throw.
                TeamMessageType tmt = (TeamMessageType)System.Enum.Parse(typeof(TeamMessageType), template.name);
                template.gameObject.SetActive(false);
                messageTemplates.Add(tmt, template);
            }

            bottomTransform = transform.Find("Bottom");
            teamRequestButton = bottomTransform.Find("TeamRequestButton").GetComponent<Button>();
            newMessageButton = bottomTransform.Find("NewMessageButton").GetComponent<Button>();

            teamRequestButton.onClick.AddListener(TeamRequestButtonClicked);
            newMessageButton.onClick.AddListener(NewMessageButtonClicked);
            boosteRequestcountdown = teamRequestButton.GetComponent<Countdown>();
            boosteRequestTimeText = teamRequestButton.transform.Find("TimeText").GetComponent<TMP_Text>();
            helpsLeftText  = bottomTransform.Find("HelpsLeftText").GetComponent<TMP_Text>();

            writeMessageTransform = transform.Find("WriteMessage");
            writeMessageText = writeMessageTransform.Find("Message").GetComponent<InputField>();
            sendMessageButton = writeMessageTransform.Find("Message/SendButton").GetComponent<Button>();
            cancelMessageButton = writeMessageTransform.Find("Message/CancelButton").GetComponent<Button>();
            writeMessageTransform.GetComponentInChildren<InputField>().onEndEdit.AddListener((text) => {
                // Submit is sent only when a key was typed this frame, so losing focus without
                // typing does not send. On iOS the field text is used instead.
                string lastCharInput = Input.inputString;
                if(Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    lastCharInput = text;
                }

                if (string.IsNullOrEmpty(lastCharInput)) return; //on iOS SubmitKey works weird
                sendMessageButton.onClick.Invoke();
            });
            sendMessageButton.onClick.AddListener(SendMessageClicked);
            cancelMessageButton.onClick.AddListener(CloseNewMessageInput);
            writeMessageTransform.gameObject.SetActive(false);


            UserState userState = MainUser.Instance.GetUserState();
            // Runs the first refresh, which also calls Init and starts the first subscription.
            OnUserStateChanged(null, userState);

            boosteRequestcountdown.onCountdownUpdate += OnCountdownUpdate;
            boosteRequestcountdown.onCountdownComplete += OnCountdownComplete;

            float lastScrollUpTime = 0;
            scrollRect.onValueChanged.AddListener((Vector2 val) => {
                // Loads one more batch when the list is scrolled to the very top (y of 1 is the
                // top). This happens at most once per 3 seconds, and only when the loaded messages
                // have filled the current target. Example: batch 20, 20 messages drawn, the player
                // reaches the top, so messagesToDraw becomes 40 and the query asks for 60.
                if(val.y >= 1 && Time.realtimeSinceStartup - lastScrollUpTime > 3 && messagesToDraw <= messages.Count)
                {
                    lastScrollUpTime = Time.realtimeSinceStartup;
                    messagesToDraw += Configurations.general.teamMessagesInBatch;
                    SetRTDBReference();
                }
            });
        }

        bool alreadyScrolledToBoosreRequest = false;

        public override void Enter()
        {
            // Allows CheckCollectableBoosterMessage to scroll to the claimable request once more
            // on each entry.
            alreadyScrolledToBoosreRequest = false;
            OnUserStateChanged(null, MainUser.Instance.GetUserState());
            
            if (scrollToMyTeamRequestOnEnter)
            {
                // The short delay lets the layout settle before scroll positions are computed.
                // Scrolling to the request wins over scrolling to the bottom.
                DOVirtual.DelayedCall(.1f, () => { ScrollToMyTeamRequestIfNeeded(false); });
            }
            else if (scrollToBottomOnEnter)
            {
                DOVirtual.DelayedCall(.1f, () => { ScrollTo(0, false); });
            }
            scrollToMyTeamRequestOnEnter = false;
            scrollToBottomOnEnter = false;

            // Removing the handler first keeps it from being attached twice across repeated Enter
            // calls.
            MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
            MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
            
            if(pandingSnapshots.Count>0)
            {
                ShowLoading();
            }
        }

        public override void Exit()
        {
            MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
        }

        private void OnDestroy()
        {
            // Kills tweens targeted at this transform, such as the loading timeout in
            // ShowLoading(int).
            DOTween.Kill(transform, false);
            MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
            RemoveRTDBEvents();
        }

        void Update()
        {
            // Messages are only built while the chat place is current and not in a transition, so
            // queued snapshots wait until then.
            if(AppManager.Flow.CurrentPlace == AppPlace.Teams && AppManager.Flow.IsAnimating == false)
            {
                PopulatePandingSnapshots();
            }
        }

        private void OnCountdownUpdate(int time, string timeText)
        {
            boosteRequestTimeText.text = timeText;
        }

        private void OnCountdownComplete()
        {
            UpdateRequestBoosterButton();
        }

        /// <summary>
        /// Computes when the request cooldown ends and runs the countdown only if time remains and
        /// the player has enough trophies. Example: requested at 1000 with a cooldown of 3600 ends
        /// at 4600; at server time 2000, 2600 remain, so the countdown runs.
        /// </summary>
        private void OnUserStateChanged(UserState oldState, UserState newState)
        {
            int requestCooldownEndTime = 0;
            if (newState.teamEntry != null && newState.team != null && newState.teamEntry.teamRequest != null)
            {
                requestCooldownEndTime = newState.teamEntry.teamRequest.requestedTime + Configurations.general.teamRequestCooldown;
            }

            int currentTime = requestCooldownEndTime - MetaGameServerManager.Instance.EstimatedServerTime;
            if (currentTime > 0 && newState.trophies >= Configurations.general.teamsTrophyThreshold)
            {
                boosteRequestcountdown.StartCountdown(requestCooldownEndTime, true);
            }
            else
            {
                boosteRequestcountdown.StopCounting();
            }

            CheckCollectableBoosterMessage();
            UpdateRequestBoosterButton();
            SetHelpsLeftText();
            Init();
        }

        /// <summary>
        /// Checks run in a fixed order: no team, then too few trophies, then the cooldown. While
        /// the cooldown runs, the label is left to OnCountdownUpdate.
        /// </summary>
        private void UpdateRequestBoosterButton()
        {
            UserState userState = MainUser.Instance.GetUserState();
            if(userState.teamEntry == null || userState.team == null)
            {
                teamRequestButton.interactable = false;
                boosteRequestTimeText.text = "No team";
                return;
            }
            if(userState.trophies < Configurations.general.teamsTrophyThreshold)
            {
                teamRequestButton.interactable = false;
                boosteRequestTimeText.text = "unlock at <sprite name=trophy>" + Configurations.general.teamsTrophyThreshold;
                return;
            }
            // The request is ready when there is none yet, or when its cooldown end is strictly
            // before the estimated server time.
            if (userState.teamEntry.teamRequest == null || userState.teamEntry.teamRequest.requestedTime + Configurations.general.teamRequestCooldown < MetaGameServerManager.Instance.EstimatedServerTime)
            {
                teamRequestButton.interactable = true;
                boosteRequestTimeText.text = "Ready";
            } else
            {
                teamRequestButton.interactable = false;
                return;
            }
        }

        private void SetHelpsLeftText()
        {
            UserState userState = MainUser.Instance.GetUserState();
            if (userState.teamEntry == null)
                return;

            int helpsGivenToday = userState.teamEntry.helpsGivenToday;
            // Once the reset time has passed, the stored count is stale and is treated as zero.
            if (userState.teamEntry.nextHelpsGivenResetTime < MetaGameServerManager.Instance.EstimatedServerTime)
            {
                helpsGivenToday = 0;
            }

            int helpsLeft = Configurations.general.maxHelpsPerDay - helpsGivenToday;
            if (helpsLeft <= 0)
            {
                helpsLeftText.text = "No more helps today";
            }
            else
            {
                // Example: with a maximum of 5 and 4 given, the text is "1 help left today"; with
                // 2 given, it is "3 helps left today".
                helpsLeftText.text = string.Format("{0} help{1} left today", helpsLeft, helpsLeft == 1 ? string.Empty : "s");
            }
        }

        public override void Init()
        {
            UserState userState = MainUser.Instance.GetUserState();
            // The feed is reset when there is no team, the team changed, it was never set up, a
            // failed sign-in cleared isInitiated, or Firebase is not signed in.
            if (userState.team == null || currentTeam == null || !isInitiated || currentTeam.teamId != userState.team.teamId || !FirebaseClient.Instance.IsSignedIn())
            {
                isInitiated = true;
                SetTeam(userState.team);
            }

            // Moves the viewport's top edge down to the title's height once the title has laid
            // itself out.
            teamTitleItem.AfterInit = () => { scrollRect.viewport.offsetMax = new Vector2(scrollRect.viewport.offsetMax.x, teamTitleItem.GetTitleHeight()); };
            teamTitleItem.Init();
        }

        /// <summary>
        /// When the panel is inactive, the scroll is deferred to the next Enter, because layout
        /// positions are not valid until then.
        /// </summary>
        public void SetScrollToMyTeamRequest()
        {
            if (gameObject.activeInHierarchy)
            {
                ScrollToMyTeamRequestIfNeeded(true);
            }
            else
            {
                scrollToMyTeamRequestOnEnter = true;
            }
        }

        private void ScrollToMyTeamRequestIfNeeded(bool animate)
        {
            UserState userState = MainUser.Instance.GetUserState();
            if (userState.teamEntry.teamRequest != null && messages.ContainsKey(userState.teamEntry.teamRequest.teamRequestId))
            {
                // Forces a layout pass so the message's position and the content height are
                // current.
                Canvas.ForceUpdateCanvases();
                float offsetY = 200;
                // Places the message 200 units below the viewport's middle and converts that to a
                // normalized position, where 1 is the top. Example: message at y -1200, viewport
                // 800, content 3000 gives targetY 1000 and scrollVal about 0.455, so the scroll
                // goes to about 0.545.
                float targetY = (Mathf.Abs(messages[userState.teamEntry.teamRequest.teamRequestId].transform.localPosition.y) + offsetY) - (scrollRect.viewport.rect.height * .5f);
                float scrollVal = targetY / (scrollRect.content.rect.height - scrollRect.viewport.rect.height);
                float wantedScroll = Mathf.Clamp(1 - scrollVal, 0, 1);
                ScrollTo(wantedScroll, animate);
            }
        }

        /// <summary>
        /// A value of 0 is the bottom, where the newest messages are. The animated path tweens the
        /// position for 0.4 seconds.
        /// </summary>
        private void ScrollTo(float scrollVal, bool animate)
        {
            if (animate)
            {
                DOVirtual.Float(scrollRect.verticalNormalizedPosition, scrollVal, .4f, (float val) => { scrollRect.verticalNormalizedPosition = val; }).SetEase(Ease.InOutSine);
            }
            else
            {
                scrollRect.verticalNormalizedPosition = scrollVal;
            }
        }

        public void RemoveRTDBEvents()
        {
            // With no subscription the queue is left as it is.
            if (RTDBReference == null)
                return;

            // Snapshots from the old query are dropped so they are not drawn after switching
            // queries.
            pandingSnapshots.Clear();
            RTDBReference.ChildAdded -= OnChildAddedOrChanged;
            RTDBReference.ChildChanged -= OnChildAddedOrChanged;
        }

        private void SetTeam(TeamModel team)
        {
            currentTeam = team;

            // Destroys every drawn message and resets the time bounds and the batch size, so the
            // next subscription rebuilds the feed from nothing.
            foreach (TeamMessage message in messages.Values)
            {
                Destroy(message.gameObject);
            }
            messages.Clear();
            earliestMessageTime = int.MaxValue;
            latestMessageTime = 0;

            messagesToDraw = Configurations.general.teamMessagesInBatch;

            // The subscription is made only after a successful sign-in. On failure isInitiated is
            // cleared, so the Init that follows a refreshed user state runs SetTeam again.
            FirebaseClient.Instance.ReSignIn((success) =>
            {
                if (success)
                {
                    OnFirebaseReconnected();
                }
                else
                {
                    Debug.LogError("Error connecting firebase realtime db. refresh user updates the firebase token and calls Init again");
                    isInitiated = false;
                    MetaGameServerManager.Instance.RefreshUserState(null);
                }
            });
        }

        /// <summary>
        /// Returns true only when it started a scroll to the player's own claimable request.
        /// PopulatePandingSnapshots then skips its scroll to the bottom. It needs at least one
        /// drawn message and runs at most once per Enter.
        /// </summary>
        private bool CheckCollectableBoosterMessage()
        {
            if (alreadyScrolledToBoosreRequest)
                return false;

            if (messageTemplates.Count <= 0 || messages.Count <= 0)
                return false;

            TeamEntryModel teamEntry = MainUser.Instance.GetUserState().teamEntry;
            if (teamEntry == null || teamEntry.teamRequest == null || !teamEntry.teamRequest.IsClaimable())
                return false;

            string key = teamEntry.teamRequest.teamRequestId;
            // If the request is not among the loaded messages, it is created from the
            // RequestMessage template under its request id.
            if (messages.ContainsKey(key))
            {
                ((TeamRequestMessage)messages[key]).SetMyTeamRequestData();
            } else
            {
                ((TeamRequestMessage)InstantiateNewMessage(TeamMessageType.RequestMessage, key)).SetMyTeamRequestData();
            }
            SetScrollToMyTeamRequest();
            alreadyScrolledToBoosreRequest = true;
            return true;
        }

        private void ShowLoading(int maxSeconds)
        {
            if (!gameObject.activeSelf)
                return;
            ShowLoading();

            // The loading indicator is hidden after maxSeconds at the latest. The tween targets
            // the transform so OnDestroy can kill it.
            DOVirtual.DelayedCall(maxSeconds, ()=> {
                if (gameObject.activeSelf)
                    HideLoading();
            }).SetTarget(transform);
        }

        public void SetRTDBReference()
        {
            // Detaching the old query also clears the queued snapshots, so a resubscribe always
            // restarts from the new query's events.
            RemoveRTDBEvents();

            if (currentTeam == null)
            {
                RTDBReference = null;
                return;
            }

            ShowLoading(5);
            // timestampDesc holds the negated timestamp, so ordering by it ascending and taking
            // the first N gives the newest N messages. Example: messagesToDraw 20 and batch 20 ask
            // for the newest 40.
            RTDBReference = FirebaseClient.Instance.GetRealtimeDBReference(currentTeam.messagesChannel).OrderByChild("timestampDesc").LimitToFirst(messagesToDraw + Configurations.general.teamMessagesInBatch);
            RTDBReference.ChildAdded += OnChildAddedOrChanged;
            RTDBReference.ChildChanged += OnChildAddedOrChanged; //if the timestamp changes
        }

        /// <summary>
        /// Only queues the snapshot; errors are logged and dropped. Building the UI waits for
        /// PopulatePandingSnapshots.
        /// </summary>
        private void OnChildAddedOrChanged(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError("" + args.DatabaseError);
                return;
            }

            pandingSnapshots.Add(args.Snapshot);
        }

        /// <summary>
        /// Clones the template next to itself in the scroll content and registers it by key. A key
        /// that is already registered makes Add throw.
        /// </summary>
        private TeamMessage InstantiateNewMessage(TeamMessageType tmt, string key)
        {
            TeamMessage inst = Instantiate(messageTemplates[tmt], messageTemplates[tmt].parent).GetComponent<TeamMessage>();
            inst.gameObject.SetActive(true);
            messages.Add(key, inst);
            return inst;
        }

        /// <summary>
        /// Updates a message that is already drawn and ignores keys that are not.
        /// </summary>
        void OnChildChanged(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError("" + args.DatabaseError);
                return;
            }

            string key = args.Snapshot.Key;

            if (messages.ContainsKey(key))
            {
                messages[key].SetData(args.Snapshot);
            }
        }

        void OnChildRemoved(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError("" + args.DatabaseError);
                return;
            }
            string key = args.Snapshot.Key;

            RemoveMessage(key);
        }

        /// <summary>
        /// Unknown keys are ignored.
        /// </summary>
        public void RemoveMessage(string key)
        {
            if (messages.ContainsKey(key))
            {
                Destroy(messages[key].gameObject);
                messages.Remove(key);
            }
        }

        /// <summary>
        /// Drains the queue in arrival order. With the query ordered by timestampDesc, the first
        /// snapshots are the newest, so each later one is placed above the messages before it.
        /// </summary>
        private void PopulatePandingSnapshots()
        {
            if (pandingSnapshots.Count <= 0)
                return;

            bool scrollToBottom = false;
            while (pandingSnapshots.Count > 0)
            {
                DataSnapshot snapshot = pandingSnapshots[0];
                pandingSnapshots.RemoveAt(0);

                if (!snapshot.HasChild("messageType"))
                {
                    continue;
                }

                // Once enough messages are drawn, anything older than the oldest drawn message is
                // skipped.
                if (int.Parse(snapshot.Child("timestamp").Value.ToString()) < earliestMessageTime && messages.Count >= messagesToDraw)
                {
                    continue;
                }

                bool messageWasAdded = false;
                TeamMessage message;
                if (messages.ContainsKey(snapshot.Key))
                {
                    // Already drawn messages are refreshed only when they are requests, whose
                    // progress can change; other repeats are skipped.
                    if (snapshot.Child("messageType").Value.ToString() != TeamMessageType.RequestMessage.ToString())
                    {
                        continue;
                    }
                    message = messages[snapshot.Key];
                } else
                {
                    string str = snapshot.Child("messageType").Value.ToString();
                    TeamMessageType tmt;
                    try
                    {
                        tmt = (TeamMessageType)System.Enum.Parse(typeof(TeamMessageType), str);
                    }
                    catch (Exception)
                    {
                        Debug.Log("wrong messageType: " + str);
                        continue;
                    }
                        
                    // Team-created notices are hidden in closed teams from members whose role is
                    // below Admin.
                    if(tmt == TeamMessageType.TeamCreatedMessage && currentTeam.isOpen == false && MainUser.Instance.GetUserState().teamEntry.role < EntryRoles.Admin)
                    {
                        continue;
                    }

                    // Other players' requests that are already filled (current at or above target)
                    // are not shown.
                    if (tmt == TeamMessageType.RequestMessage && snapshot.Child("userId").Value.ToString() != MainUser.Instance.GetUserState().userId)
                    {
                        Boomlagoon.JSON.JSONObject dataExtra = Boomlagoon.JSON.JSONObject.Parse(snapshot.GetRawJsonValue());
                        if((int)dataExtra.GetNumber("current") >= (int)dataExtra.GetNumber("target"))
                        {
                            continue;
                        }
                    }

                    messageWasAdded = true;
                    message = InstantiateNewMessage(tmt, snapshot.Key);
                }
                message.SetData(snapshot);


                // A message newer than all others goes to the bottom. The view follows it only if
                // the message is not below the camera's bottom edge (viewport y above 0).
                if (latestMessageTime < message.timestamp)
                {
                    latestMessageTime = message.timestamp;
                    message.transform.SetAsLastSibling();
                    if (gameObject.activeInHierarchy && AppManager.Flow.CurrentPlace == AppPlace.Teams)
                    {
                        Vector3 screenPos = Camera.main.WorldToViewportPoint(message.transform.position);
                        if (screenPos.y > 0)
                        {
                            scrollToBottom = true;
                        }
                    }
                    // When the loaded messages reach the query limit, the limit grows by one
                    // batch. Resubscribing clears the queue, so this loop ends and the new query
                    // delivers the messages again.
                    if (messages.Count >= messagesToDraw + Configurations.general.teamMessagesInBatch)
                    {
                        messagesToDraw += Configurations.general.teamMessagesInBatch;
                        SetRTDBReference();
                    } 
                } else if (messageWasAdded && earliestMessageTime >= message.timestamp)
                {
                    earliestMessageTime = message.timestamp;
                    message.transform.SetAsFirstSibling();
                    
                    Vector3 pos = scrollRect.content.localPosition;
                    float offset = message.GetComponent<RectTransform>().sizeDelta.y + scrollRect.content.GetComponent<VerticalLayoutGroup>().spacing;
                    Vector3 newPos = new Vector3(pos.x, pos.y + offset, pos.z);
                    scrollRect.content.localPosition = newPos;
                }
            }

            // Loading ends when the queue is empty. The bottom scroll is skipped when the
            // claimable request scroll already ran.
            if (pandingSnapshots.Count == 0)
            {
                HideLoading();
                if(scrollToBottom && !CheckCollectableBoosterMessage())
                {
                    Canvas.ForceUpdateCanvases();
                    ScrollTo(0, gameObject.activeInHierarchy);
                }
            }
        }

        private void TeamRequestButtonClicked()
        {
            // The button stays disabled until a later refresh of the request state enables it
            // again.
            teamRequestButton.interactable = false;
            PopupPickItemToRequest itemPicker = AppManager.Flow.GoToPlace(AppPlace.PopupPickItemToRequest).GetComponent<PopupPickItemToRequest>();
            // After a new request is made, the message for the previous request is removed and the
            // view goes to the bottom.
            itemPicker.onRequested = delegate() {
                TeamRequestModel lastTeamRequest = MainUser.Instance.GetUserState().teamEntry.teamRequest;
                if (lastTeamRequest != null)
                {
                    RemoveMessage(lastTeamRequest.teamRequestId);
                }
                ScrollTo(0, true);
            };
        }

        private void NewMessageButtonClicked()
        {
            UserState userState = MainUser.Instance.GetUserState();
            if (userState.teamEntry == null || userState.team == null)
                return;

            writeMessageTransform.gameObject.SetActive(true);
            bool IsMobilePlatform = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
            // On Android and iOS the input is moved to (-100,-100) and the bottom bar stays
            // visible. Elsewhere the bottom bar is hidden while typing.
            if (IsMobilePlatform)
            {
                writeMessageTransform.position = new Vector3(-100,-100, 0);
            }else
            {
                bottomTransform.gameObject.SetActive(false);
            }

            writeMessageTransform.GetComponentInChildren<InputField>().ActivateInputField();
        }

        private void CloseNewMessageInput()
        {
            writeMessageTransform.gameObject.SetActive(false);
            bottomTransform.gameObject.SetActive(true);
        }

        private void SendMessageClicked()
        {
            UserState userState = MainUser.Instance.GetUserState();

            string msg = writeMessageText.text.Trim();
            // A message needs an active subscription, since the write target comes from it, a
            // team, and non-blank trimmed text.
            if (RTDBReference == null || userState.teamEntry == null || userState.team == null || string.IsNullOrEmpty(msg))
                return;
            
            // timestampDesc is the negated time so the query's ascending order puts new messages
            // first. Example: server time 5000 stores -5000.
            Dictionary<string, object> messageData = new Dictionary<string, object>()
            {
                { "messageType", TeamMessageType.UserMessage.ToString() },
                { "teamEntryId", userState.teamEntry.teamEntryId },
                { "userId", userState.userId },
                { "userName", userState.userName },
                { "timestamp", MetaGameServerManager.Instance.EstimatedServerTime },
                { "timestampDesc", -MetaGameServerManager.Instance.EstimatedServerTime },
                { "content", msg }
            };
            // Pushes a new child under the query's reference without waiting for the write. The
            // message then appears through the query's ChildAdded event like any other.
            RTDBReference.Reference.Push().SetValueAsync(messageData);
            writeMessageText.text = string.Empty;
            CloseNewMessageInput();
            ScrollTo(0, true);

            MetaGameServerManager.Instance.TeamUserMessageSent(null);
        }

        void OnFirebaseReconnected()
        {
            // Subscribing again after a reconnect gets the query's events flowing to this panel.
            SetRTDBReference();
        }
    }
}
