using System;
using System.Collections.Generic;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using models;
using network;
using services;
using ui;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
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
            // the game's prefabs are built under the game section
            GameBuilder.targetTransform = transform;
        }

        public void StartGame(Match3GameData data)
        {
            StopCurrentGame(false);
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
            builder.Build(OnGameBuilt, data, rebuildingModel);
        }

        private void OnGameBuilt(GameClientSide builtGame, Match3GameData data)
        {
            game = builtGame;
            game.gameEnd += OnGameEnd;
            // the top panel's settings button opens the in-game settings, whose leave concedes the match
            GameUI.Elements.TopPanel.transform.Find("ButtonSettings").GetComponent<Button>().onClick.AddListener(GameBuilder.SettingsPopup.Show);
            GameBuilder.SettingsPopup.leaveGame = LeaveGame;
            if (gameReady != null)
            {
                gameReady();
            }
            if (data.CrashRecoveryGameModel != null)
            {
                return;
            }
            // the match starts once its opening (the characters enter, the gems drop) is over
            game.onOpeningSequenceComplete += StartPlaying;
            game.ShowOpeningSequence();
        }

        private void StartPlaying()
        {
            if (PhotonNetworkManager.Instance.CurrentRoom == null)
            {
                // no room: a local game starts at once
                game.StartNewGame();
            }
            else if (game.requestLeave)
            {
                // left during the opening: the game server's end of the match comes through
                PhotonNetworkManager.RelayEvents = true;
            }
            else
            {
                // tell the game server this client is ready; it answers with the game-ready event
                PhotonNetworkManager.Instance.SyncGameState(false);
            }
        }

        // The user concedes: the game waits for the game server's end of the match
        private void LeaveGame()
        {
            game.UserLeaveGame();
            game.RequestLeaveGame();
            PhotonNetworkManager.Instance.CloseRoom();
        }

        // The match is over: with the user's state as the meta server has it after the match, the match-end popup
        // shows the result; closing it returns to Home
        private void OnGameEnd(GameResultModel result)
        {
            MetaGameServerManager.Instance.RefreshUserState(response => ShowMatchEnd(result));
        }

        private void ShowMatchEnd(GameResultModel result)
        {
            UserState user = MainUser.Instance.GetUserState();
            UserState opponent = MainUser.GetOtherPlayer(gameData);
            bool player1Won = result.resultState == GameState.Player1Win || result.resultState == GameState.Player1TechnicalWin || result.resultState == GameState.Player1ConcedeWin;
            var popup = AppManager.Flow.GoToPlace(AppPlace.PopupMatchEnd).GetComponent<PopupMatchEnd>();
            popup.gameMatchConcluded = AppManager.Instance.ReturnFromGame;
            popup.Init(new MatchEndModel
            {
                userName = user.userName,
                userAvatar = user.PictureUrl(),
                userTrophies = user.trophies,
                userScore = game.LocalPlayer.Score,
                userCountry = user.country,
                opponentName = opponent.userName,
                isOpponentTutorialAvatar = gameData.IsTutorial,
                opponentAvatar = gameData.IsTutorial ? opponent.skinId : opponent.PictureUrl(),
                opponentOldTrophies = opponent.trophies,
                opponentNewTrophies = result.opponentNewTrophies,
                opponentScore = game.RemotePlayer.Score,
                opponentCountry = opponent.country,
                matchType = gameData.MatchType,
                // the give-up states are the receiving player's own
                didUserWon = result.resultState == GameState.OPPONENT_GIVE_UP || result.resultState != GameState.PLAYER_GIVE_UP && player1Won == (game.LocalPlayer.Index == 0),
                isRematchEnabled = !gameData.IsTutorial,
                isConcedeWin = result.resultState == GameState.Player1ConcedeWin || result.resultState == GameState.Player2ConcedeWin,
                abilityUsed = gameData.GetPlayer(user.userId).AbilityType,
                opponentAbilityUsed = gameData.GetOtherPlayer(user.userId).AbilityType,
                gameResultModel = result
            });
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
            // what the game built under the section (board, effects, UI, popups) goes with it
            foreach (Transform built in transform)
            {
                Destroy(built.gameObject);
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
