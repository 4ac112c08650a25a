// Stand-in for ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient (Photon LoadBalancing client).
// The game's Photon server is not rebuilt: this client talks to an in-process server that only knows rooms.
// Every operation is answered during a later Service() call, one state step per call (ConnectingToMasterserver,
// ConnectedToMasterserver, Authenticating, ConnectedToMaster/JoinedLobby; DisconnectingFromMasterserver,
// ConnectingToGameserver, Joining, Joined; Leaving, DisconnectingFromGameserver and back to the master), and each
// change is reported through OnStateChangeAction. No other live player ever joins: the local player is alone in its
// room, random joins find no match, and raised events reach the local player when it is among the receivers, and the
// room's game server (GameServer, which seats a bot in a matchmaking room, or TournamentServer) if it has one, opened
// when the room is first entered and told of each later entry.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class LoadBalancingClient
	{
		static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

		readonly Queue<Action> pending = new Queue<Action>();
		int generation;
		ClientState state = ClientState.Uninitialized;

		public LoadBalancingPeer loadBalancingPeer = new LoadBalancingPeer();
		public string AppId;
		public string AppVersion;
		public string MasterServerAddress;
		public bool AutoJoinLobby = true;
		public AuthenticationValues AuthValues;
		public Action<ClientState> OnStateChangeAction;
		public Action<EventData> OnEventAction;
		public Action<OperationResponse> OnOpResponseAction;

		public LoadBalancingClient()
		{
			LocalPlayer = new Player(string.Empty, -1, true);
		}

		public LoadBalancingClient(string masterAddress, string appId, string gameVersion) : this()
		{
			MasterServerAddress = masterAddress;
			AppId = appId;
			AppVersion = gameVersion;
		}

		public ClientState State
		{
			get { return state; }
			set
			{
				state = value;
				if (OnStateChangeAction != null)
					OnStateChangeAction(state);
			}
		}

		public DisconnectCause DisconnectedCause { get; protected set; }
		public Room CurrentRoom { get; private set; }
		public TypedLobby CurrentLobby { get; private set; }
		public Player LocalPlayer { get; private set; }
		public string UserId { get { return LocalPlayer.UserId; } set { LocalPlayer.UserId = value; } }
		public string NickName { get { return LocalPlayer.NickName; } set { LocalPlayer.NickName = value; } }

		public bool IsConnected { get { return State != ClientState.Uninitialized && State != ClientState.PeerCreated && State != ClientState.Disconnected; } }
		public bool IsConnectedAndReady { get { return State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby || State == ClientState.Joined; } }
		public bool InLobby { get { return State == ClientState.JoinedLobby; } }
		public bool InRoom { get { return State == ClientState.Joined && CurrentRoom != null; } }
		bool OnMaster { get { return State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby; } }

		public bool Connect()
		{
			if (IsConnected)
			{
				Debug.LogWarning("LoadBalancingClient.Connect() while connected: " + State);
				return false;
			}
			DisconnectedCause = DisconnectCause.None;
			if (AuthValues != null && AuthValues.UserId != null)
				UserId = AuthValues.UserId;
			State = ClientState.ConnectingToMasterserver;
			Steps(() => State = ClientState.ConnectedToMasterserver,
				() => State = ClientState.Authenticating,
				EnterMaster);
			return true;
		}

		public bool ConnectToRegionMaster(string region)
		{
			return Connect();
		}

		public void Disconnect()
		{
			if (State == ClientState.Disconnected || State == ClientState.Uninitialized)
				return;
			generation++;
			pending.Clear();
			LeaveCurrentRoom(true);
			State = ClientState.Disconnecting;
			Steps(() =>
			{
				DisconnectedCause = DisconnectCause.DisconnectByClientLogic;
				State = ClientState.Disconnected;
			});
		}

		public void Service()
		{
			for (int count = pending.Count; count > 0 && pending.Count > 0; count--)
				pending.Dequeue()();
			if (CurrentRoom != null && CurrentRoom.Server != null)
				CurrentRoom.Server.Update();
		}

		public virtual void OnEvent(EventData photonEvent)
		{
			if (OnEventAction != null)
				OnEventAction(photonEvent);
		}

		public virtual void OnOperationResponse(OperationResponse operationResponse)
		{
			if (OnOpResponseAction != null)
				OnOpResponseAction(operationResponse);
		}

		public bool OpJoinLobby(TypedLobby lobby)
		{
			if (!CheckState(OnMaster, "OpJoinLobby"))
				return false;
			lobby = lobby ?? TypedLobby.Default;
			Steps(() =>
			{
				CurrentLobby = lobby;
				State = ClientState.JoinedLobby;
				Respond(OperationCode.JoinLobby, ErrorCode.Ok, null);
			});
			return true;
		}

		public bool OpLeaveLobby()
		{
			if (!CheckState(InLobby, "OpLeaveLobby"))
				return false;
			Steps(() =>
			{
				CurrentLobby = null;
				State = ClientState.ConnectedToMaster;
				Respond(OperationCode.LeaveLobby, ErrorCode.Ok, null);
			});
			return true;
		}

		public bool OpCreateRoom(EnterRoomParams enterRoomParams)
		{
			return EnterRoom(OperationCode.CreateGame, enterRoomParams, () =>
			{
				string name = enterRoomParams.RoomName ?? Guid.NewGuid().ToString();
				if (rooms.ContainsKey(name))
					return null;
				return rooms[name] = new Room(name, enterRoomParams.RoomOptions) { ExpectedUsers = enterRoomParams.ExpectedUsers };
			}, ErrorCode.GameIdAlreadyExists, "A game with the name already exists.");
		}

		public bool OpJoinRoom(EnterRoomParams enterRoomParams)
		{
			return EnterRoom(OperationCode.JoinGame, enterRoomParams, () =>
			{
				Room room;
				if (!rooms.TryGetValue(enterRoomParams.RoomName, out room) && enterRoomParams.CreateIfNotExists && !enterRoomParams.RejoinOnly)
					room = rooms[enterRoomParams.RoomName] = new Room(enterRoomParams.RoomName, enterRoomParams.RoomOptions);
				return room;
			}, ErrorCode.GameDoesNotExist, "Game does not exist");
		}

		public bool OpRejoinRoom(string roomName)
		{
			return OpJoinRoom(new EnterRoomParams { RoomName = roomName, RejoinOnly = true });
		}

		public bool OpJoinRandomRoom(OpJoinRandomRoomParams opJoinRandomRoomParams)
		{
			opJoinRandomRoomParams = opJoinRandomRoomParams ?? new OpJoinRandomRoomParams();
			return EnterRoom(OperationCode.JoinRandomGame, new EnterRoomParams { Lobby = opJoinRandomRoomParams.TypedLobby }, () =>
				rooms.Values.FirstOrDefault(room => room.IsOpen && room.IsVisible
					&& (room.MaxPlayers == 0 || room.PlayerCount < room.MaxPlayers)
					&& (opJoinRandomRoomParams.ExpectedMaxPlayers == 0 || room.MaxPlayers == opJoinRandomRoomParams.ExpectedMaxPlayers)
					&& (opJoinRandomRoomParams.ExpectedCustomRoomProperties == null
						|| opJoinRandomRoomParams.ExpectedCustomRoomProperties.All(p => Equals(room.CustomProperties[p.Key], p.Value)))),
				ErrorCode.NoRandomMatchFound, "No match found");
		}

		public bool OpLeaveRoom(bool becomeInactive)
		{
			if (!CheckState(InRoom, "OpLeaveRoom"))
				return false;
			if (!becomeInactive && CurrentRoom.Server != null)
				CurrentRoom.Server.OnLeave();
			LeaveCurrentRoom(becomeInactive);
			State = ClientState.Leaving;
			Steps(() => State = ClientState.DisconnectingFromGameserver,
				() => State = ClientState.ConnectingToMasterserver,
				() => State = ClientState.ConnectedToMasterserver,
				() => State = ClientState.Authenticating,
				EnterMaster);
			return true;
		}

		public bool OpRaiseEvent(byte eventCode, object customEventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
		{
			if (!CheckState(InRoom, "OpRaiseEvent"))
				return false;
			raiseEventOptions = raiseEventOptions ?? RaiseEventOptions.Default;
			bool toLocalPlayer = raiseEventOptions.TargetActors != null
				? raiseEventOptions.TargetActors.Contains(LocalPlayer.ActorNumber)
				: raiseEventOptions.Receivers == ReceiverGroup.All
					|| (raiseEventOptions.Receivers == ReceiverGroup.MasterClient && LocalPlayer.IsMasterClient);
			if (toLocalPlayer)
				Receive(eventCode, customEventContent, LocalPlayer.ActorNumber);
			GameServer server = CurrentRoom.Server;
			if (server != null)
				Steps(() => server.OnEvent(eventCode, customEventContent as string));
			return true;
		}

		// An event of the room reaches this client at its next service.
		internal void Receive(byte eventCode, object customEventContent, int sender)
		{
			var photonEvent = new EventData { Code = eventCode };
			photonEvent[ParameterCode.CustomEventContent] = customEventContent;
			photonEvent[ParameterCode.ActorNr] = sender;
			Steps(() => OnEvent(photonEvent));
		}

		bool EnterRoom(byte operationCode, EnterRoomParams enterRoomParams, Func<Room> findRoom, short errorCode, string errorMessage)
		{
			if (!CheckState(OnMaster, "Op " + operationCode))
				return false;
			Steps(() =>
			{
				Room room = findRoom();
				if (room != null && !enterRoomParams.RejoinOnly && operationCode != OperationCode.CreateGame)
				{
					if (!room.IsOpen)
						errorCode = ErrorCode.GameClosed;
					else if (room.MaxPlayers != 0 && room.PlayerCount >= room.MaxPlayers)
						errorCode = ErrorCode.GameFull;
					else
						errorCode = ErrorCode.Ok;
					if (errorCode != ErrorCode.Ok)
						room = null;
				}
				if (room == null)
				{
					Respond(operationCode, errorCode, errorMessage);
					return;
				}
				if (enterRoomParams.Lobby != null)
					CurrentLobby = enterRoomParams.Lobby;
				Respond(operationCode, ErrorCode.Ok, null, room.Name);
				State = ClientState.DisconnectingFromMasterserver;
				Steps(() => State = ClientState.ConnectingToGameserver,
					() => State = ClientState.Joining,
					() =>
					{
						if (enterRoomParams.PlayerProperties != null)
							LocalPlayer.SetCustomProperties(enterRoomParams.PlayerProperties);
						room.AddPlayer(LocalPlayer);
						CurrentRoom = room;
						State = ClientState.Joined;
						Respond(operationCode, ErrorCode.Ok, null, room.Name);
						var joinEvent = new EventData { Code = EventCode.Join };
						joinEvent[ParameterCode.ActorNr] = LocalPlayer.ActorNumber;
						OnEvent(joinEvent);
						if (room.Server != null)
							room.Server.OnJoin();
						else
							room.Server = GameServer.Open(this, room, enterRoomParams.Lobby);
					});
			});
			return true;
		}

		void EnterMaster()
		{
			State = ClientState.ConnectedToMaster;
			Respond(OperationCode.Authenticate, ErrorCode.Ok, null);
			if (AutoJoinLobby)
				OpJoinLobby(CurrentLobby);
		}

		void LeaveCurrentRoom(bool becomeInactive)
		{
			Room room = CurrentRoom;
			if (room == null)
				return;
			CurrentRoom = null;
			room.Players.Remove(LocalPlayer.ActorNumber);
			if (!(becomeInactive && room.PlayerTtl != 0) && room.PlayerCount == 0)
				rooms.Remove(room.Name);
		}

		void Respond(byte operationCode, short returnCode, string debugMessage, string roomName = null)
		{
			var response = new OperationResponse { OperationCode = operationCode, ReturnCode = returnCode, DebugMessage = debugMessage };
			if (roomName != null)
				response[ParameterCode.RoomName] = roomName;
			OnOperationResponse(response);
		}

		bool CheckState(bool allowed, string operation)
		{
			if (!allowed)
				Debug.LogError(operation + " not allowed in state " + State);
			return allowed;
		}

		void Steps(params Action[] steps)
		{
			Chain(steps, 0, generation);
		}

		void Chain(Action[] steps, int index, int stepsGeneration)
		{
			if (index >= steps.Length)
				return;
			pending.Enqueue(() =>
			{
				if (stepsGeneration != generation)
					return;
				steps[index]();
				Chain(steps, index + 1, stepsGeneration);
			});
		}
	}
}
