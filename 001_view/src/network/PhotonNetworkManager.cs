using System;
using System.Collections.Generic;
using controls;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Match3Engine.Models;
using Match3Engine.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using services;
using UnityEngine;

namespace network
{
	/// <summary>
	/// The client of the game servers (Photon): the master server with its lobbies (matchmaking, tournaments,
	/// challenges) and the game rooms. The game server's plugin runs matchmaking, games and tournaments and talks to
	/// the client with the events below (content: JSON of the Match3Engine network models). Game events are held
	/// back while RelayEvents is off and handed out in order once it is on again.
	/// </summary>
	public class PhotonNetworkManager : LoadBalancingClient
	{
		// server -> client
		public const byte EV_MATCH_FOUND = 1;
		public const byte EV_ROOM_READY = 2;
		public const byte EV_GAME_READY = 3;
		public const byte EV_GAME_END = 4;
		public const byte EV_TIMEUP = 5;
		public const byte EV_VERIFY = 6;
		public const byte EV_TURN_READY = 7;
		public const byte EV_FAST_FORWARD = 8;
		public const byte EV_CONNECTIVITY = 9;
		public const byte EV_GAME_CANCELED = 10;
		public const byte EV_CHALLENGE = 11;
		public const byte EV_TOURNAMENT_OPERATION = 12;
		public const byte EV_TOURNAMENT_EVENT = 13;
		// both ways (relayed to the other player)
		public const byte EV_BUNDLE = 20;
		public const byte EV_USE_POWERUP = 21;
		public const byte EV_ACTIVATE_ABILITY = 22;
		public const byte EV_ACTIVATE_BOARD_ABILITY = 23;
		public const byte EV_DEACTIVATE_ABILITY = 24;
		public const byte EV_EMOTE = 25;
		public const byte EV_REMATCH = 26;
		// client -> server
		public const byte EV_TURN_CLIENT_READY = 40;
		public const byte EV_TIMEUP_ACK = 41;
		public const byte EV_SYNC_REQUEST = 42;
		public const byte EV_ABILITY_SELECT = 43;
		public const byte EV_CLOSE_ROOM = 44;
		public const byte EV_ADD_BOT = 45;
		public const byte EV_PING = 46;

		private const string PROP_MODE = "mode";
		private const string PROP_MATCH_TYPE = "matchType";
		private const string PROP_ABILITY = "ability";
		private const string PROP_USER_ID = "userId";
		private const float PING_INTERVAL = 5f;

		private static readonly HashSet<byte> relayedEvents = new HashSet<byte>
		{
			EV_GAME_END, EV_TIMEUP, EV_VERIFY, EV_TURN_READY, EV_FAST_FORWARD, EV_BUNDLE, EV_USE_POWERUP,
			EV_ACTIVATE_ABILITY, EV_ACTIVATE_BOARD_ABILITY, EV_DEACTIVATE_ABILITY, EV_EMOTE, EV_REMATCH
		};

		private static PhotonNetworkManager instance;
		public static PhotonNetworkManager Instance => instance ?? (instance = new PhotonNetworkManager());

		public static bool RelayEvents = true;
		private static readonly Queue<EventData> eventsBuffer = new Queue<EventData>();

		public static event Action<string, bool> onConnectedToMaster;
		public static event Action onMatchFound;
		public static event Action<Match3GameData> onRoomReady;
		public static event Action<string, short> OnJoinError;
		public static event Action<ChallengeDetails> onChallengeEvent;
		public static event Action onGameCanceled;
		public static event Action<TournamentOperationType> onTournamentOperation;
		public static event Action<TournamentEventType, TournamentStateModel> onTournamentEvent;
		public static event Action<int[], int[]> onGameReady;
		public static event Action<GameResultModel> onGameEnd;
		public static event Action<NetworkActionTimeup> onTimeup;
		public static event Action<NetworkActionVerifyModel> onVerify;
		public static event Action<string> onTurnReady;
		public static event Action<bool> onFastForward;
		public static event Action<bool, bool, double?> onConnectivityUpdate;
		public static event Action<NetworkActionBundleModel> onBundle;
		public static event Action<NetworkActionUseAbilityModel> onUsePowerup;
		public static event Action<NetworkActionActivateAbilityModel> onActivateAbility;
		public static event Action<NetworkActionActivateBoardAbilityModel> onActivateBoardAbility;
		public static event Action<NetworkMessageModel> onDeactivateAbility;
		public static event Action<string> onEmote;
		public static event Action<bool> onRematchDecision;

		public string PendingRoomID;
		public bool IsPendingRoomOpen;
		public string TournamentID;
		public TournamentClientStatus TournamentClientStatus;
		public ConnectivityStatus ConnectivityStatus;
		public bool PingServer;

		/// <summary>Connected to the master server (not in a game room).</summary>
		public bool IsMaster => State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby;

		private bool connecting;
		private bool reconnecting;
		private string roomBeforeReconnect;
		private Action pendingMasterOperation;
		private MatchmakingRequest matchmaking;
		private RejoinSettings pendingRejoin;
		private bool challengesBuffered = true;
		private readonly List<ChallengeDetails> challengesBuffer = new List<ChallengeDetails>();
		private readonly HashSet<string> rejectedChallengeRooms = new HashSet<string>();
		private int lastEventIndex;
		private float lastPingTime;

		private class MatchmakingRequest
		{
			public SpecialAbilityType ability;
			public MatchType matchType;
			public string modeId;
		}

		private PhotonNetworkManager()
		{
			OnStateChangeAction += OnStateChanged;
		}

		/// <summary>Forgets every subscriber of the network events.</summary>
		public static void ClearEvents()
		{
			onConnectedToMaster = null;
			onMatchFound = null;
			onRoomReady = null;
			OnJoinError = null;
			onChallengeEvent = null;
			onGameCanceled = null;
			onTournamentOperation = null;
			onTournamentEvent = null;
			onGameReady = null;
			onGameEnd = null;
			onTimeup = null;
			onVerify = null;
			onTurnReady = null;
			onFastForward = null;
			onConnectivityUpdate = null;
			onBundle = null;
			onUsePowerup = null;
			onActivateAbility = null;
			onActivateBoardAbility = null;
			onDeactivateAbility = null;
			onEmote = null;
			onRematchDecision = null;
		}

		public static void ClearEventsBuffer()
		{
			eventsBuffer.Clear();
		}

		//
		// Connection
		//

		public void InitMasterAddress(string address)
		{
			MasterServerAddress = address;
		}

		public void Connect(bool autoJoinLobby)
		{
			var userState = MainUser.Instance.GetUserState();
			AutoJoinLobby = autoJoinLobby;
			AppVersion = Configurations.currentGameVersion.ToString();
			AuthValues = new AuthenticationValues(userState != null ? userState.userId : MainUser.Instance.deviceID);
			connecting = true;
			Connect();
		}

		/// <summary>Connects again (after a disconnect when connected); onConnectedToMaster tells the room the client was in.</summary>
		public void Reconnect()
		{
			roomBeforeReconnect = CurrentRoom != null ? CurrentRoom.Name : null;
			if (State == ClientState.Disconnected || State == ClientState.Uninitialized)
			{
				Connect(AutoJoinLobby);
				return;
			}
			reconnecting = true;
			Disconnect();
		}

		public void ChangeMasterServer(string address)
		{
			MasterServerAddress = address;
			Reconnect();
		}

		public new void Service()
		{
			base.Service();

			if (ConnectivityStatus == ConnectivityStatus.Disconnected && IsConnected)
			{
				// marked as disconnected (e.g. long out of focus): reconnect to be sure of the game's state
				ConnectivityStatus = ConnectivityStatus.Connected;
				Reconnect();
			}

			while (RelayEvents && eventsBuffer.Count > 0)
			{
				DispatchEvent(eventsBuffer.Dequeue());
			}

			if (PingServer && InRoom && Time.realtimeSinceStartup - lastPingTime > PING_INTERVAL)
			{
				lastPingTime = Time.realtimeSinceStartup;
				Send(EV_PING, null);
			}
		}

		public string GetStatistics()
		{
			return string.Format("state: {0}, room: {1}, lobby: {2}, rtt: {3}±{4}", State, CurrentRoom, CurrentLobby,
				loadBalancingPeer.RoundTripTime, loadBalancingPeer.RoundTripTimeVariance);
		}

		private void OnStateChanged(ClientState state)
		{
			if (state == ClientState.Disconnected)
			{
				if (reconnecting)
				{
					reconnecting = false;
					Connect(AutoJoinLobby);
				}
				return;
			}
			if (state == ClientState.Joined)
			{
				ConnectivityStatus = ConnectivityStatus.Connected;
				lastEventIndex = 0;
				eventsBuffer.Clear();
				return;
			}
			if (state != (AutoJoinLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster))
			{
				return;
			}

			if (connecting)
			{
				connecting = false;
				ConnectivityStatus = ConnectivityStatus.Connected;
				var roomName = roomBeforeReconnect;
				roomBeforeReconnect = null;
				if (onConnectedToMaster != null)
				{
					onConnectedToMaster(roomName, roomName != null);
				}
			}
			if (pendingMasterOperation != null)
			{
				var operation = pendingMasterOperation;
				pendingMasterOperation = null;
				operation();
			}
		}

		/// <summary>Runs an operation of the master server now, or once the client is back on it.</summary>
		private void OnMaster(Action operation)
		{
			if (IsMaster)
			{
				operation();
				return;
			}
			pendingMasterOperation = operation;
			if (InRoom)
			{
				OpLeaveRoom(false);
			}
		}

		//
		// Lobbies and rooms
		//

		public void JoinMatchmakingLobby()
		{
			JoinLobby(TypedLobby.MatchMakingLobby);
		}

		public void JoinTournamentLobby()
		{
			JoinLobby(TypedLobby.TournamentsLobby);
			if (TournamentID != null && TournamentClientStatus != TournamentClientStatus.None)
			{
				// back to the tournament's room to get its current state
				TournamentClientStatus = TournamentClientStatus.SYNCING;
				var tournamentId = TournamentID;
				OnMaster(() => OpJoinRoom(new EnterRoomParams { RoomName = tournamentId, Lobby = TypedLobby.TournamentsLobby }));
			}
		}

		private void JoinLobby(TypedLobby lobby)
		{
			if (CurrentLobby == lobby && State == ClientState.JoinedLobby)
			{
				return;
			}
			OnMaster(() => OpJoinLobby(lobby));
		}

		public void StartMatchmaking(SpecialAbilityType ability, MatchType matchType, string modeId)
		{
			matchmaking = new MatchmakingRequest { ability = ability, matchType = matchType, modeId = modeId };
			OnMaster(() =>
			{
				if (matchmaking == null)
				{
					return;
				}
				OpJoinRandomRoom(new OpJoinRandomRoomParams
				{
					ExpectedCustomRoomProperties = RoomProperties(matchmaking),
					ExpectedMaxPlayers = 2,
					TypedLobby = TypedLobby.MatchMakingLobby
				});
			});
		}

		public void CancelMatchmaking()
		{
			matchmaking = null;
			MoveFromGameToMaster();
		}

		public void JoinRoom(string roomName, MatchType matchType, string[] expectedUsers, TypedLobby lobby, SpecialAbilityType ability, bool createIfNotExists = true)
		{
			if (matchType == MatchType.Tournament)
			{
				// a round's game room: its room-ready starts the tournament's match
				TournamentClientStatus = TournamentClientStatus.WaitingToJoin;
			}
			OnMaster(() => OpJoinRoom(new EnterRoomParams
			{
				RoomName = roomName,
				Lobby = lobby,
				CreateIfNotExists = createIfNotExists,
				ExpectedUsers = expectedUsers,
				RoomOptions = new RoomOptions { MaxPlayers = 2, CustomRoomProperties = new Hashtable { { PROP_MATCH_TYPE, (int)matchType } } },
				PlayerProperties = PlayerProperties(ability)
			}));
		}

		public void RejoinRoom(string roomName, TypedLobby lobby, RejoinSettings rejoinSettings)
		{
			pendingRejoin = rejoinSettings;
			OnMaster(() => OpJoinRoom(new EnterRoomParams { RoomName = roomName, Lobby = lobby, RejoinOnly = true }));
		}

		/// <summary>Leaves the game room (if in one) for the master server.</summary>
		public void MoveFromGameToMaster()
		{
			if (InRoom)
			{
				OpLeaveRoom(false);
			}
		}

		public void CloseRoom()
		{
			if (InRoom)
			{
				CurrentRoom.IsOpen = false;
				Send(EV_CLOSE_ROOM, null);
			}
		}

		//
		// Challenges
		//

		public void ChallengeFriend(string[] friendUserIds)
		{
			OnMaster(() => OpCreateRoom(new EnterRoomParams
			{
				Lobby = TypedLobby.ChallengesLobby,
				ExpectedUsers = friendUserIds,
				RoomOptions = new RoomOptions { MaxPlayers = 2, IsVisible = false, CustomRoomProperties = new Hashtable { { PROP_MATCH_TYPE, (int)MatchType.Challenge } } },
				PlayerProperties = PlayerProperties(MainUser.Instance.GetUserState().specialAbility)
			}));
		}

		public void RejectChallenge(ChallengeDetails challenge)
		{
			rejectedChallengeRooms.Add(challenge.roomName);
			challengesBuffer.Remove(challenge);
		}

		/// <summary>Hands out the challenges that came while the menus were not ready; later ones go out at once.</summary>
		public void FlushChallengeBuffer()
		{
			challengesBuffered = false;
			var challenges = new List<ChallengeDetails>(challengesBuffer);
			challengesBuffer.Clear();
			challenges.ForEach(HandleChallenge);
		}

		/// <summary>A push notification opened or received: challenges come in its data as "challenge".</summary>
		public void onChallengeNotification(string message, Dictionary<string, object> additionalData, bool isAppInFocus)
		{
			if (additionalData != null && additionalData.ContainsKey("challenge"))
			{
				HandleChallenge(JsonConvert.DeserializeObject<ChallengeDetails>(additionalData["challenge"].ToString()));
			}
		}

		private void HandleChallenge(ChallengeDetails challenge)
		{
			if (challenge.roomName != null && rejectedChallengeRooms.Contains(challenge.roomName))
			{
				return;
			}
			if (challengesBuffered)
			{
				challengesBuffer.Add(challenge);
			}
			else if (onChallengeEvent != null)
			{
				onChallengeEvent(challenge);
			}
		}

		//
		// Tournaments: a tournament is a room of the tournaments lobby whose server plugin runs it
		//

		public void EnrollTournament(string tournamentId, SpecialAbilityType ability)
		{
			TournamentID = tournamentId;
			TournamentClientStatus = TournamentClientStatus.WaitingToEnroll;
			OnMaster(() => OpJoinRoom(new EnterRoomParams
			{
				RoomName = tournamentId,
				Lobby = TypedLobby.TournamentsLobby,
				CreateIfNotExists = true,
				PlayerProperties = PlayerProperties(ability)
			}));
		}

		public void RetireTournament(string tournamentId)
		{
			if (TournamentID != tournamentId)
			{
				return;
			}
			TournamentID = null;
			TournamentClientStatus = TournamentClientStatus.None;
			MoveFromGameToMaster();
			if (onTournamentOperation != null)
			{
				onTournamentOperation(TournamentOperationType.Retire);
			}
		}

		public void AddBotToTournament(string tournamentId)
		{
			if (InRoom && CurrentRoom.Name == tournamentId)
			{
				Send(EV_ADD_BOT, null);
			}
		}

		//
		// Game messages
		//

		public void SyncGameState(bool isError, List<PlayerActionModel> lastMoves = null)
		{
			Send(EV_SYNC_REQUEST, new NetworkActionSyncRequestModel { isError = isError, lastMoves = lastMoves, lastEventIndex = lastEventIndex });
		}

		public void BroadcastTurnClientReady(string gameStateHash)
		{
			Send(EV_TURN_CLIENT_READY, new NetworkActionTurnReady { gameStateHash = gameStateHash });
		}

		public void SendTimeupAck()
		{
			Send(EV_TIMEUP_ACK, null);
		}

		public void BroadcastEmote(string emoteId)
		{
			Send(EV_EMOTE, new NetworkActionEmoteModel { emoteType = emoteId });
		}

		public void BroadcastEmote(EmoteType emote)
		{
			BroadcastEmote(emote.ToString());
		}

		public void BroadcastAbilityActivated(SpecialAbilityType abilityType, string gameStateHash)
		{
			Send(EV_ACTIVATE_ABILITY, new NetworkActionActivateAbilityModel { abilityType = abilityType, gameStateHash = gameStateHash });
		}

		public void BroadcastAbilityActivated(BoardAbilityType abilityType, string gameStateHash)
		{
			Send(EV_ACTIVATE_BOARD_ABILITY, new NetworkActionActivateBoardAbilityModel { abilityType = abilityType, gameStateHash = gameStateHash });
		}

		public void BroadcastAbilityDeactivated(string gameStateHash)
		{
			Send(EV_DEACTIVATE_ABILITY, new NetworkMessageModel { gameStateHash = gameStateHash });
		}

		public void BroadcastUsePowerup(Point position, string gameStateHash)
		{
			Send(EV_USE_POWERUP, new NetworkActionUseAbilityModel { position = position, gameStateHash = gameStateHash });
		}

		public void BroadcastBundle(NetworkActionBundleModel bundle)
		{
			Send(EV_BUNDLE, bundle);
		}

		public void SendRematchDecision(bool decision)
		{
			Send(EV_REMATCH, new NetworkActionRematch { decision = decision });
		}

		public void SendAbilitySelect(SpecialAbilityType abilityType)
		{
			Send(EV_ABILITY_SELECT, new NetworkActionRematch { decision = true, abilityType = abilityType });
		}

		private void Send(byte eventCode, object message)
		{
			if (!InRoom)
			{
				Debug.LogWarningFormat("PhotonNetworkManager: not in a room, {0} not sent", EventTranslate.Translate(eventCode));
				return;
			}
			OpRaiseEvent(eventCode, message == null ? null : JsonConvert.SerializeObject(message), RaiseEventOptions.Default, SendOptions.SendReliable);
		}

		//
		// Answers and events
		//

		public override void OnOperationResponse(OperationResponse response)
		{
			base.OnOperationResponse(response);

			switch (response.OperationCode)
			{
				case OperationCode.JoinRandomGame:
					if (response.ReturnCode == ErrorCode.NoRandomMatchFound && matchmaking != null)
					{
						// nobody waits for this mode: open a room and wait for an opponent
						var request = matchmaking;
						OpCreateRoom(new EnterRoomParams
						{
							Lobby = TypedLobby.MatchMakingLobby,
							RoomOptions = new RoomOptions
							{
								MaxPlayers = 2,
								CustomRoomProperties = RoomProperties(request),
								CustomRoomPropertiesForLobby = new[] { PROP_MODE, PROP_MATCH_TYPE }
							},
							PlayerProperties = PlayerProperties(request.ability)
						});
					}
					else if (response.ReturnCode != ErrorCode.Ok)
					{
						RaiseJoinError(response);
					}
					break;
				case OperationCode.CreateGame:
				case OperationCode.JoinGame:
					if (response.ReturnCode != ErrorCode.Ok)
					{
						if (TournamentClientStatus == TournamentClientStatus.WaitingToEnroll || TournamentClientStatus == TournamentClientStatus.SYNCING)
						{
							TournamentClientStatus = TournamentClientStatus.None;
							TournamentID = null;
						}
						pendingRejoin = null;
						RaiseJoinError(response);
					}
					else if (InRoom)
					{
						OnRoomJoined();
					}
					break;
			}
		}

		private void OnRoomJoined()
		{
			if (CurrentRoom.Name == TournamentID && TournamentClientStatus != TournamentClientStatus.Enrolled)
			{
				var enrolled = TournamentClientStatus == TournamentClientStatus.WaitingToEnroll;
				TournamentClientStatus = TournamentClientStatus.Enrolled;
				if (enrolled && onTournamentOperation != null)
				{
					onTournamentOperation(TournamentOperationType.Enroll);
				}
			}
			if (pendingRejoin != null)
			{
				var rejoin = pendingRejoin;
				pendingRejoin = null;
				Send(EV_SYNC_REQUEST, new NetworkActionSyncRequestModel
				{
					isError = rejoin.rejoinType == Match3Engine.Match3Engine.Data.RejoinType.HardSync,
					lastMoves = rejoin.lastMoves,
					lastEventIndex = rejoin.lastEventIndex
				});
			}
		}

		private void RaiseJoinError(OperationResponse response)
		{
			Debug.LogWarningFormat("PhotonNetworkManager: join failed ({0}) {1}", response.ReturnCode, response.DebugMessage);
			if (OnJoinError != null)
			{
				OnJoinError(response.DebugMessage, response.ReturnCode);
			}
		}

		public override void OnEvent(EventData photonEvent)
		{
			base.OnEvent(photonEvent);

			if (photonEvent.Code == EventCode.Join)
			{
				if (InRoom && photonEvent.Sender != LocalPlayer.ActorNumber && onMatchFound != null)
				{
					onMatchFound();
				}
				return;
			}
			if (!relayedEvents.Contains(photonEvent.Code) && photonEvent.Code >= EV_TURN_CLIENT_READY)
			{
				return;
			}

			lastEventIndex++;
			if (relayedEvents.Contains(photonEvent.Code) && (!RelayEvents || eventsBuffer.Count > 0))
			{
				eventsBuffer.Enqueue(photonEvent);
				return;
			}
			DispatchEvent(photonEvent);
		}

		private static T Content<T>(EventData photonEvent)
		{
			var content = photonEvent.CustomData as string;
			return content == null ? default(T) : JsonConvert.DeserializeObject<T>(content, new JsonSerializerSettings { ContractResolver = new CustomJsonResolver() });
		}

		private void DispatchEvent(EventData photonEvent)
		{
			Debug.LogFormat("PhotonNetworkManager: event {0}", EventTranslate.Translate(photonEvent.Code));
			switch (photonEvent.Code)
			{
				case EV_MATCH_FOUND:
					if (onMatchFound != null) onMatchFound();
					break;
				case EV_ROOM_READY:
					matchmaking = null;
					if (onRoomReady != null) onRoomReady(Content<Match3GameData>(photonEvent));
					break;
				case EV_GAME_READY:
					var gameReady = Content<NetworkActionGameReady>(photonEvent);
					if (onGameReady != null) onGameReady(gameReady.coinBalances, gameReady.maxBetAmounts);
					break;
				case EV_GAME_END:
					if (onGameEnd != null) onGameEnd(Content<GameResultModel>(photonEvent));
					break;
				case EV_TIMEUP:
					if (onTimeup != null) onTimeup(Content<NetworkActionTimeup>(photonEvent));
					break;
				case EV_VERIFY:
					if (onVerify != null) onVerify(Content<NetworkActionVerifyModel>(photonEvent));
					break;
				case EV_TURN_READY:
					if (onTurnReady != null) onTurnReady(Content<NetworkActionTurnReady>(photonEvent).gameStateHash);
					break;
				case EV_FAST_FORWARD:
					if (onFastForward != null) onFastForward(Content<NetworkMessageModel>(photonEvent).fastForward);
					break;
				case EV_CONNECTIVITY:
					var connectivity = Content<JObject>(photonEvent);
					var isOpponent = (string)connectivity[PROP_USER_ID] != MainUser.Instance.GetUserState().userId;
					if (onConnectivityUpdate != null) onConnectivityUpdate(isOpponent, (bool)connectivity["isConnected"], (double?)connectivity["timebank"]);
					break;
				case EV_GAME_CANCELED:
					matchmaking = null;
					if (onGameCanceled != null) onGameCanceled();
					break;
				case EV_CHALLENGE:
					HandleChallenge(Content<ChallengeDetails>(photonEvent));
					break;
				case EV_TOURNAMENT_OPERATION:
					if (onTournamentOperation != null) onTournamentOperation(Content<TournamentOperationType>(photonEvent));
					break;
				case EV_TOURNAMENT_EVENT:
					var tournamentEvent = Content<JObject>(photonEvent);
					if (onTournamentEvent != null) onTournamentEvent(tournamentEvent["type"].ToObject<TournamentEventType>(), tournamentEvent["state"].ToObject<TournamentStateModel>());
					break;
				case EV_BUNDLE:
					if (onBundle != null) onBundle(Content<NetworkActionBundleModel>(photonEvent));
					break;
				case EV_USE_POWERUP:
					if (onUsePowerup != null) onUsePowerup(Content<NetworkActionUseAbilityModel>(photonEvent));
					break;
				case EV_ACTIVATE_ABILITY:
					if (onActivateAbility != null) onActivateAbility(Content<NetworkActionActivateAbilityModel>(photonEvent));
					break;
				case EV_ACTIVATE_BOARD_ABILITY:
					if (onActivateBoardAbility != null) onActivateBoardAbility(Content<NetworkActionActivateBoardAbilityModel>(photonEvent));
					break;
				case EV_DEACTIVATE_ABILITY:
					if (onDeactivateAbility != null) onDeactivateAbility(Content<NetworkMessageModel>(photonEvent));
					break;
				case EV_EMOTE:
					if (onEmote != null) onEmote(Content<NetworkActionEmoteModel>(photonEvent).emoteType);
					break;
				case EV_REMATCH:
					if (onRematchDecision != null) onRematchDecision(Content<NetworkActionRematch>(photonEvent).decision);
					break;
			}
		}

		private static Hashtable RoomProperties(MatchmakingRequest request)
		{
			return new Hashtable { { PROP_MODE, request.modeId }, { PROP_MATCH_TYPE, (int)request.matchType } };
		}

		private static Hashtable PlayerProperties(SpecialAbilityType ability)
		{
			var userState = MainUser.Instance.GetUserState();
			return new Hashtable { { PROP_ABILITY, (int)ability }, { PROP_USER_ID, userState != null ? userState.userId : null } };
		}
	}
}
