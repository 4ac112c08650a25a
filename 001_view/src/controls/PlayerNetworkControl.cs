/*
 * Replays the remote opponent's moves on this client. After RegisterToPhotonEvents, static
 * PhotonNetworkManager events deliver swap bundles, clicks, ability activations and deactivations,
 * and emotes. Every handler except the emote one first compares the sender's game-state string
 * with the one built from the local Logic, and acts only if they match. On a mismatch, both
 * strings are logged and reported and a state sync is requested. The swap and click overrides skip
 * the play-permission checks that the local control makes and apply the move directly. EndGame
 * removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using network;

namespace controls
{
    /// <summary>
    /// Represents network opponent player control
    /// </summary>
    public class PlayerNetworkControl : PlayerClientControl
    {

        public PlayerNetworkControl(PlayerModel player, UserState state, GameLogic logic)
            : base(player, state, logic, PlayerType.Remote)
        {
        }

        public override void TakeTurn()
        {
            base.TakeTurn();
        }

        public override void EndTurn()
        {
            base.EndTurn();	
		}

        /// <summary>
        /// Only unsubscribes and does not call base.EndGame. The events are static, so without this
        /// the handlers keep this instance reachable and keep acting on it after the match.
        /// </summary>
        public override void EndGame()
        {
            UnregisterFromPhotonEvents();
        }

        /// <summary>
        /// Does nothing here; on the local control this override sends the pending swap bundle.
        /// </summary>
        public override void BoardEndedProcessing()
        {
        }

        /// <summary>
        /// Initializes a user interaction with the board
        /// </summary>
        public override void InteractWithBoard()
        {
            base.InteractWithBoard();
        }

        /// <summary>
        /// The constructor does not subscribe, so the owner must call this once. A second call adds
        /// each handler again and every message would then be applied twice.
        /// </summary>
        public void RegisterToPhotonEvents()
        {
            PhotonNetworkManager.onBundle += OnBundleReceived;
            PhotonNetworkManager.onUsePowerup += OnUsePowerupReceived;
            PhotonNetworkManager.onActivateAbility += OnAbilityActivatedReceived;
            PhotonNetworkManager.onActivateBoardAbility += OnBoardAbilityActivatedReceived;
            PhotonNetworkManager.onDeactivateAbility += OnAbilityDeactivatedReceived;
            PhotonNetworkManager.onEmote += OnEmoteReceived;
        }

        private void UnregisterFromPhotonEvents()
        {
            PhotonNetworkManager.onBundle -= OnBundleReceived;
            PhotonNetworkManager.onUsePowerup -= OnUsePowerupReceived;
            PhotonNetworkManager.onActivateAbility -= OnAbilityActivatedReceived;
            PhotonNetworkManager.onActivateBoardAbility -= OnBoardAbilityActivatedReceived;
            PhotonNetworkManager.onDeactivateAbility -= OnAbilityDeactivatedReceived;
            PhotonNetworkManager.onEmote -= OnEmoteReceived;
        }

        /// <summary>
        /// Always returns true. Unlike the local control, it has no IsCanPlay/IsCanClick check and
        /// no click rate limit, because the opponent's side already applied them.
        /// </summary>
        public override bool TryToPerformClickOnPosition(Point position0)
        {
            base.TryToPerformClickOnPosition(position0);
            Click(position0);

            return true;
        }

		/// <summary>
		/// Activates current special ability
		/// </summary>
        public override void ActivateSpecialAbility(SpecialAbilityType type)
        {	
            base.ActivateSpecialAbility(type);
        }

        /// <summary>
        /// Always returns true and performs the swap without permission checks, mirroring what the
        /// sender already did.
        /// </summary>
        public override bool TryToPerformSwap(Point position0, Point position1)
        {
            base.TryToPerformSwap(position0, position1);

            Swap(position0, position1);

            return true;
        }

        /// <summary>
        /// Plays only the first swap in the received bundle and then removes it from that list; an
        /// empty bundle makes bundle[0] throw.
        /// </summary>
        private void OnBundleReceived(NetworkActionBundleModel actionModel)
        {
            // The sender builds its state string before calling Swap, and this check also runs
            // before the swap, so both strings describe the board before the move.
            if (!verifyReceivedAction(actionModel.gameStateHash))
            {
                return;
            }

            var swap = actionModel.bundle[0];
            TryToPerformSwap(swap.position1, swap.position2);
            UnityEngine.Debug.Log("Playing move " + swap.position1 + "," + swap.position2);

            actionModel.bundle.RemoveAt(0);
        }

        private void OnUsePowerupReceived(NetworkActionUseAbilityModel actionModel)
        {
            if (!verifyReceivedAction(actionModel.gameStateHash))
            {
                return;
            }

            // Calls Click directly, without the base TryToPerformClickOnPosition step that the
            // click override performs.
            Click(actionModel.position);
        }

        private void OnAbilityActivatedReceived(NetworkActionActivateAbilityModel actionModel)
        {
            if (!verifyReceivedAction(actionModel.gameStateHash))
            {
                return;
            }

            ActivateSpecialAbility(actionModel.abilityType);
        }

        private void OnBoardAbilityActivatedReceived(NetworkActionActivateBoardAbilityModel actionModel)
        {
            if (!verifyReceivedAction(actionModel.gameStateHash))
            {
                return;
            }

            ActivateBoardAbility(actionModel.abilityType);
        }

		/// <summary>
		/// Deactivates the ability when the opponent's deactivation is received
		/// </summary>
        private void OnAbilityDeactivatedReceived(NetworkMessageModel actionModel)
        {
            if (!verifyReceivedAction(actionModel.gameStateHash))
            {
                return;
            }

			DeactivateAbility();
        }

        /// <summary>
        /// Emotes carry no state string, so they are applied without verification.
        /// </summary>
        private void OnEmoteReceived(string emoteId)
        {
            Emote(emoteId);
        }

        /// <summary>
        /// Returns true only when the received string equals the local one. On false, the caller
        /// drops the action, and the sync requested here is expected to bring the states back
        /// together.
        /// </summary>
        private bool verifyReceivedAction(string gameStateHash)
        {
            bool stateVerified = gameStateHash == GameData.GetGameStateString(Logic);
            if (!stateVerified)
            {
                // Any exception from logging or reporting is swallowed so that the sync request
                // below still runs.
                try
                {
                    var gameState = GameData.GetGameStateString(Logic);
                    UnityEngine.Debug.LogError("Client requested sync due to state mismatch");
                    UnityEngine.Debug.LogErrorFormat("Client state: {0}", gameState);
                    UnityEngine.Debug.LogErrorFormat("Server state: {0}", gameStateHash);

                    Fabric.Crashlytics.Crashlytics.RecordCustomException(
                        "Client requested sync due to state mismatch",
                        string.Format("Client: {0} Server: {1}", gameState, gameStateHash),
                        Environment.StackTrace);

                    Singleton<MetaGameServerManager>.Instance.ReportEvent("client_resync_error", 
                        new Dictionary<string, object> { {"client_state", gameState}, {"server_state", gameStateHash} });
                }
                catch (Exception)
                {
                }

                // Outside the try block, so a sync is requested on every mismatch even if
                // reporting failed.
                PhotonNetworkManager.Instance.SyncGameState(true, null);
            }

            return stateVerified;
        }
    }
}
