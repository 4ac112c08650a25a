using System.Collections.Generic;
using UnityEngine;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.AI;
using Match3Engine.Models;
using Match3Engine.Utils;
using network;

namespace controls
{
    /// <summary>
    /// Represents local player
    /// </summary>
    public class PlayerLocalControl : PlayerClientControl
    {
        private float bundleStartTime;
        private List<NetworkActionSwapModel> swapBundle;
        private bool isShuffleUsed = false;
        private float lastClickTime;

        private AIAnalyzer analyzer; // for countdown hint
        private uint currSeed;
		private int currTurns = -1;

        public PlayerLocalControl(PlayerModel player, UserState state, GameLogic logic)
            : base(player, state, logic, PlayerType.Local)
        {
            if (logic.gameRules.hintsEnabled)
            {
                analyzer = new AIAnalyzer(this, 0.5f, logic, AnalyzerType.Advanced);
            }
        }

        /// <summary>
        /// Returns hint move
        /// </summary>
        /// <returns>Best move i analyzer sense</returns>
        public PlayerActionModel GetHintMove()
        {
			// determinisitc hints
			if (Logic.Turns != currTurns) {
				analyzer.aiRandom = new RandomWrapper ();
				currSeed = analyzer.aiRandom.Seed;
				currTurns = Logic.Turns;
			} else {
				analyzer.aiRandom = new RandomWrapper ((int)currSeed);
			}

            PlayerActionModel hintMove = analyzer.CalculateNextMove(false);
            analyzer.Cleanup();
            return hintMove;
        }

		/// <summary>
		/// Register view with control events.
		/// </summary>
		/// <param name="view">ui view to register to</param>
		public override void SetView(PlayerUI view) {
			base.SetView(view);

            view.SpecialAbilityActivated += () => {
                if (!IsCanPlay)
                    return;

                if (IsCanDeactivateAbility())
                {
                    DeactivateAbility();
                    return;
                }

                if (!IsHasSpecialAbility)
                    return;
                
                var ability = GetAvailableSpecialAbility();
                ActivateSpecialAbility(ability);
            };

			view.BoardAbilityActivated += (boardAbilityType) => {
				if (!IsCanPlay)
					return;

                if (IsCanDeactivateAbility())
                {
                    DeactivateAbility();
                    return;
                }

                ActivateBoardAbility(boardAbilityType);
            };

		}

        /// <summary>
        /// Activates current special ability with necessary network call
        /// </summary>
        public override void ActivateSpecialAbility(SpecialAbilityType type)
        {
            if ((!IsCanPlay) || (!IsCanUseAbility))
                return;

            if (PhotonNetworkManager.Instance.CurrentRoom != null)
            {
                PhotonNetworkManager.Instance.BroadcastAbilityActivated(type, GameData.GetGameStateString(Logic));
            }
            base.ActivateSpecialAbility(type);
        }

        /// <summary>
        /// Activates board ability with necessary network call
        /// </summary>
        public override void ActivateBoardAbility(BoardAbilityType type)
        {
            if ((!IsCanPlay) || (!IsCanSwap) || (!IsCanUseBoardAbility(type)))
                return;

            if (PhotonNetworkManager.Instance.CurrentRoom != null)
            {
                PhotonNetworkManager.Instance.BroadcastAbilityActivated(type, GameData.GetGameStateString(Logic));
            }
            base.ActivateBoardAbility(type);
        }

        /// <summary>
        /// Deactivates current ability with the network manager
        /// </summary>
        public override void DeactivateAbility()
        {
            if (IsCanDeactivateAbility())
            {
                if (IsCanClick || IsCanSwap) 
                {
                    if (PhotonNetworkManager.Instance.CurrentRoom != null)
                    {
                        PhotonNetworkManager.Instance.BroadcastAbilityDeactivated(GameData.GetGameStateString(Logic));
                    }
                }
            }
            base.DeactivateAbility();
        }

        /// <summary>
        /// Tryies to perform swap at positions. Necessary network calls are executed.
        /// </summary>
        /// <param name="position1">position1</param>
        /// <param name="position2">position2</param>
        /// <returns>true, if swap was performed. Otherwice false</returns>
        public override bool TryToPerformSwap(Point position1, Point position2)
        {
            if ((!IsCanPlay) || (!IsCanSwap))
                return false;

            base.TryToPerformSwap(position1, position2);        

            // Sending move action through the network
            if (PhotonNetworkManager.Instance.CurrentRoom != null)
            {
                if (swapBundle == null)
                {
                    bundleStartTime = Time.time;
                    swapBundle = new List<NetworkActionSwapModel>();
                }
                swapBundle.Add(new NetworkActionSwapModel { position1 = position1, position2 = position2 });
                SendSwapBundle();
            }

            Swap(position1, position2);
            return true;
        }

		/// <summary>
		/// Tryies to perform click at position. Necessary network calls are executed.
		/// </summary>
		/// <param name="position">ability activation position</param>
        public override bool TryToPerformClickOnPosition(Point position)
        {
            if ((!IsCanPlay) || (!IsCanClick))
                return false;

            // in case of special ability deactivation or undefined position, 
            // make call wo limiting the frequency of calls, otherwise check the frequency
            if ((Time.time - lastClickTime >= Configurations.general.minTimeBetweenPlayerClicks)
                || (position == Point.MinValue))
            {
                base.TryToPerformClickOnPosition(position);

                // Sending move action through the network
                if (PhotonNetworkManager.Instance.CurrentRoom != null)
                {
                    PhotonNetworkManager.Instance.BroadcastUsePowerup(position, GameData.GetGameStateString(Logic));
                }

                Click(position);
                lastClickTime = Time.time;
                return true;
            }

            return false;
        }

        public override void BoardEndedProcessing()
        {
            if (PhotonNetworkManager.Instance.CurrentRoom != null)
            {
                SendSwapBundle();
            }
        }

        private void SendSwapBundle()
        {
            if (swapBundle != null && swapBundle.Count > 0)
            {
                var msgBundle = new NetworkActionBundleModel();
                msgBundle.bundle = swapBundle;
                msgBundle.gameStateHash = GameData.GetGameStateString(Logic);
                PhotonNetworkManager.Instance.BroadcastBundle(msgBundle);

                swapBundle = null;
            }
        }

    }
}
