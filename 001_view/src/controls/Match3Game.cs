using System;
using System.Collections.Generic;
using Match3Engine;
using Match3Engine.Data;
using network;
using services;
using ui.screens;
using UnityEngine;
using view;

namespace controls
{
    /// <summary>
    /// The game section: builds the board view for a room's game data and holds the running GameClientSide.
    /// </summary>
    public class Match3Game : MenuItem
    {
        // raised when a built game is ready to play
        public static event Action gameReady;

        public GameClientSide game { get; private set; }
        public Match3GameData gameData { get; private set; }
        public Match3GameData lastRoomData { get; private set; }
        public bool isRebuilding;

        private GameBuilder builder;

        private void Awake()
        {
            appPlace = AppPlace.Game;
        }

        public void StartGame(Match3GameData data)
        {
            Build(data, null);
        }

        public void RebuildGame(Match3GameData data)
        {
            isRebuilding = true;
            StopCurrentGame(false);
            GameBuilder.buildStartTime = Time.time;
            Build(data, data.CrashRecoveryGameModel);
        }

        private void Build(Match3GameData data, Match3Engine.Models.GameModel rebuildingModel)
        {
            gameData = data;
            lastRoomData = data;
            builder = new GameObject("GameBuilder").AddComponent<GameBuilder>();
            builder.transform.SetParent(transform, false);
            builder.Build(OnGameBuilt, data, rebuildingModel);
        }

        private void OnGameBuilt(GameClientSide builtGame, Match3GameData data)
        {
            game = builtGame;
            if (gameReady != null)
            {
                gameReady();
            }
            if (data.CrashRecoveryGameModel != null)
            {
                return;
            }
            if (PhotonNetworkManager.Instance.CurrentRoom == null)
            {
                // no room: a local game starts at once
                game.StartNewGame();
            }
            else
            {
                // tell the game server this client is ready; it answers with the game-ready event
                PhotonNetworkManager.Instance.SyncGameState(false);
            }
        }

        /// <param name="leaveRoom">also leave the game server's room</param>
        public void StopCurrentGame(bool leaveRoom)
        {
            if (game != null)
            {
                game.Destroy();
                game = null;
            }
            if (builder != null)
            {
                builder.Destroy();
                builder = null;
            }
            if (leaveRoom)
            {
                PhotonNetworkManager.Instance.MoveFromGameToMaster();
            }
        }

        public List<PlayerActionModel> GetPlayerLastMoves()
        {
            return game != null && game.Logic != null ? game.Logic.GetLastPlayerActions() : new List<PlayerActionModel>();
        }
    }
}
