/*
 * Holds string ids for UI animations. Because they are const, their values are compiled into each
 * caller, so changing one requires those callers to be rebuilt.
 */
using UnityEngine;

namespace models
{
	/// <summary>
	/// Animation id const
	/// </summary>
	public class AnimationIds
	{
		public const string DISABLE_CONTEXT = "DisableContext";
		public const string DISCONNECTION = "Disconnection";
		public const string DISCONNECTION_OVERLAY = "DisconnectionOverlay";
		/// <summary>
		/// Unlike the other ids, this value contains a space.
		/// </summary>
		public const string TOP_BAR = "Top Bar";
		public const string TIP_SCREEN = "MenuTipScreen";
		public const string MATCHMAKING_ENDING_SEQUENCE = "MatchmakingEnding";
		public const string PRE_GAME_TRANSITION = "PreGameTransition";
		public const string POST_GAME_TRANSITION = "PostGameTransition";
		public const string BOTTOM_BAR_TRANSITION = "BottomBarTransition";
		public const string GAME_CANCELED = "ShowGameCanceled";
	}
}
