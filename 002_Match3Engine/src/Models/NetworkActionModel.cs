/*
 * Defines the payloads exchanged during a networked match. Every one derives from
 * NetworkMessageModel, so each carries a game state hash and a fast-forward flag. Subclasses cover
 * moves (single swaps, bundles of swaps, ability use and activation), emotes, state sync requests
 * and replies, verification, turn and game readiness, game end, timeouts, and rematch and bet
 * decisions.
 */
using Match3Engine.Data;
using System;
using System.Collections.Generic;

namespace Match3Engine.Models
{
	[Serializable]
    public class NetworkMessageModel
    {
        public string gameStateHash;
        public bool fastForward;
    }

	[Serializable]
    public class NetworkActionBundleModel : NetworkMessageModel
    {
		/// <summary>
		/// Each swap in the bundle is itself a full message, so it carries its own hash and
		/// fast-forward fields besides the bundle's.
		/// </summary>
		public List<NetworkActionSwapModel> bundle;
	}

	[Serializable]
    public class NetworkActionUseAbilityModel : NetworkMessageModel
    {
		public Point position;
	}

    public class NetworkActionActivateAbilityModel : NetworkMessageModel
    {
		public SpecialAbilityType abilityType;
	}

    public class NetworkActionActivateBoardAbilityModel : NetworkMessageModel
    {
        public BoardAbilityType abilityType;
    }

    [Serializable]
	public class NetworkActionSwapModel : NetworkMessageModel
	{
		public Point position1;
		public Point position2;
    }

	[Serializable]
	public class NetworkActionEmoteModel : NetworkMessageModel
	{
		public string emoteType;
	}

	[Serializable]
    public class NetworkActionSyncModel : NetworkMessageModel
    {
        public Match3GameData matchData;
    }

	[Serializable]
	public class NetworkActionSyncRequestModel : NetworkMessageModel
	{
		public bool isError;
		/// <summary>
		/// Goes out alongside the error flag and the last event index, so the other side can see
		/// which moves and events the sender already has.
		/// </summary>
		public List<PlayerActionModel> lastMoves;
		public int lastEventIndex;
    }

    [Serializable]
    public class NetworkActionVerifyModel : NetworkMessageModel
    {
        public Match3GameData matchData;
    }

    /// <summary>
    /// Carries no fields: receiving this type is the whole signal.
    /// </summary>
    [Serializable]
    public class NetworkActionTurnReady : NetworkMessageModel
    {

    }

    [Serializable]
    public class NetworkActionGameReady : NetworkMessageModel
    {
        public int[] coinBalances;
        public int[] maxBetAmounts;
    }

    [Serializable]
    public class NetworkActionGameEnd : NetworkMessageModel
    {
        public GameState result;
    }
    
    [Serializable]
    public class NetworkActionTimeup : NetworkMessageModel
    {
        public bool shouldAck;
        public int turnsLeft;
    }

    [Serializable]
    public class NetworkActionRematch : NetworkMessageModel
    {
        public bool decision;
        public SpecialAbilityType abilityType;
    }

    [Serializable]
    public class NetworkActionBetOffer : NetworkMessageModel
    {
        public bool decision;
        public int betAmount;
    }
}
