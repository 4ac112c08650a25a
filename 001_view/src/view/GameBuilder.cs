/*
 * Assembles the in-game view under a shared target transform. A coroutine instantiates the
 * background, effects, darkness, board, emotes popup and hidden settings popup over several
 * frames, initialises GameUI, then adds and initialises a GameClientSide and passes it to the
 * caller. The pieces are published through static properties, and the static built event fires
 * once GameUI is ready, then is cleared. When rebuilding a running game, an overlay covers the
 * assembly and the build time is taken off the model's timer.
 */
using System;
using System.Collections;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
// using view.gameengine;
// using view.gameflow;
using view.gameStandards;
using controls;
using utils;
using services;
// using view.gameboard;
using ui.screens;

namespace view
{
    public class GameBuilder : MonoBehaviour
    {
        /// <summary>
        /// Parent for every built piece; because it is static, once set it is shared by every
        /// builder until reassigned.
        /// </summary>
        public static Transform targetTransform = null;

        public static Transform GameBoard { get; private set; }

        public static BackgroundUnder BackgroundUnder { get; private set; }

        public static Transform Effects { get; private set; }

        public static Transform Darkness { get; private set; }

        public static Transform RebuildOverlay { get; private set; }

        public static Transform EmotesPopup { get; private set; }

        public static PopupInGameSettingsView SettingsPopup { get; private set; }

        public static Transform PlayerLeft => GameUI.PlayerLeft.transform;

        public static Transform PlayerRight => GameUI.PlayerRight.transform;

        /// <summary>
        /// Not assigned in this class; when it holds a time at the end of a rebuild, the elapsed
        /// build time is subtracted from the model's timer and the field is cleared.
        /// </summary>
        public static float? buildStartTime = null;

        /// <summary>
        /// Handlers run once after GameUI.Init and are then dropped; Clear and Destroy drop them
        /// without calling them.
        /// </summary>
        public static event Action built;

        Coroutine buildCoroutine;

        public static void Clear()
        {
            built = null;
        }

        public void Destroy()
        {
            // Stops an unfinished build so the coroutine does not go on instantiating pieces after
            // teardown.
            if (buildCoroutine != null)
            {
                StopCoroutine(buildCoroutine);
            }

            if (gameObject != null)
            {
                // Immediate destruction removes the hierarchy now rather than at the end of the
                // frame.
                DestroyImmediate(gameObject);
                if (EmotesPopup != null)
                {
                    DestroyImmediate(EmotesPopup.gameObject);
                }
            }
            built = null;
        }

        public void Build(Action<GameClientSide, Match3GameData> onBuildCallback, Match3GameData gameData, GameModel rebuildingModel)
        {
            // The first Build with no target set uses this builder's own transform.
            if (targetTransform == null)
            {
                targetTransform = gameObject.transform;
            }

            this.gameData = gameData;

            // The handle is kept so Destroy can stop the build midway.
            buildCoroutine = StartCoroutine(BuildCoroutine(onBuildCallback, gameData, rebuildingModel));
        }

        private IEnumerator BuildCoroutine(Action<GameClientSide, Match3GameData> onBuildCallback, Match3GameData gameData, GameModel rebuildingModel)
        {
            // The logic configuration is chosen before any piece is instantiated.
            if (gameData.IsTutorial)
            {
                Configurations.SetOnboardingLogic();
            }
            else
            {
                Configurations.SetNormalLogic();
            }

            // The overlay appears only for a rebuild while the app flow is in a game, and is
            // destroyed after the game is initialised.
            if (rebuildingModel != null && AppManager.Flow.IsInGame)
            {
                Debug.LogFormat("Instantiating {0}", PrefabTypes.Composition.Rebuild);
                RebuildOverlay = PrefabManager.InstantiatePrefab(PrefabTypes.Composition.Rebuild).transform;
                RebuildOverlay.transform.SetParent(targetTransform);
            }

            Debug.LogFormat("Instantiating {0}", PrefabTypes.Composition.BackgroundUnder);
            BackgroundUnder = PrefabManager.InstantiatePrefab(PrefabTypes.Composition.BackgroundUnder).GetComponent<BackgroundUnder>();
            BackgroundUnder.transform.SetParent(targetTransform);
            BackgroundUnder.transform.localPosition = Vector3.zero;
            BackgroundUnder.transform.localScale = Vector3.one;
            // The same boardSize is passed for both dimensions, so the checkers form a square
            // grid.
            BackgroundUnder.InitCheckers(gameData.ShowSettings.matchRules.boardSize, gameData.ShowSettings.matchRules.boardSize);

            // init effects
            Debug.LogFormat("Instantiating {0}", PrefabTypes.Composition.Effects);
            Effects = PrefabManager.InstantiatePrefab(PrefabTypes.Composition.Effects).transform;
            Effects.transform.SetParent(targetTransform);
            Effects.transform.localPosition = Vector3.zero;
            Effects.transform.localScale = Vector3.one;

            var darknessPrefab = PrefabTypes.Composition.Darkness;
            
            Debug.LogFormat("Instantiating {0}", darknessPrefab);
            Darkness = PrefabManager.InstantiatePrefab(darknessPrefab).transform;
            Darkness.transform.SetParent(targetTransform);
            Darkness.transform.localPosition = Vector3.zero;
            Darkness.transform.localScale = Vector3.one;
          
            // Each WaitForEndOfFrame resumes the coroutine after the current frame has rendered,
            // spreading the instantiation over several frames.
            yield return new WaitForEndOfFrame();

            Debug.LogFormat("Instantiating {0}", PrefabTypes.Composition.GameBoard);
            GameBoard = PrefabManager.InstantiatePrefab(PrefabTypes.Composition.GameBoard).transform;
            GameBoard.transform.SetParent(targetTransform);

            yield return new WaitForEndOfFrame();

            Debug.LogFormat("Instantiating {0}", PrefabTypes.Composition.EmotesPopup);
            EmotesPopup = PrefabManager.InstantiatePrefab(PrefabTypes.Composition.EmotesPopup).transform;
            EmotesPopup.transform.SetParent(targetTransform.transform);
            EmotesPopup.transform.localPosition = Vector3.zero;
            EmotesPopup.transform.localScale = Vector3.one;

            yield return new WaitForEndOfFrame();

            Debug.LogFormat("Instantiating {0}", PrefabTypes.UI.PopupInGameSettings);
            SettingsPopup = PrefabManager.InstantiatePrefab(PrefabTypes.UI.PopupInGameSettings).GetComponent<PopupInGameSettingsView>();
            SettingsPopup.transform.SetParent(targetTransform.transform);
            SettingsPopup.transform.localPosition = Vector3.zero;
            SettingsPopup.transform.localScale = Vector3.one;
            // Created inactive so the settings popup stays hidden until something shows it.
            SettingsPopup.gameObject.SetActive(false);
            yield return new WaitForEndOfFrame();

            // Runs after every piece exists; PlayerLeft and PlayerRight read through GameUI, so
            // they depend on this call.
            GameUI.Init(gameData);
            yield return new WaitForEndOfFrame();

            isBuilt = true;

            if (built != null)
            {
                // Clearing after the call makes each subscription fire at most once.
                built();
                built = null;
            }

            if (rebuildingModel != null && buildStartTime != null)
            {
                // If the build started at Time.time 10.0 and it is now 12.5, 2.5 s is taken off: a
                // timeDelta of 30 becomes 27.5, and a timeDelta of 2 is clamped to 0.
                float clientViewBuildTimeSeconds = Time.time - (float)buildStartTime;

                rebuildingModel.timeDelta = Mathf.Max(0f, rebuildingModel.timeDelta - clientViewBuildTimeSeconds);
    
                Debug.LogFormat("subtracting {0} seconds from timer (client view build time) new timer is {1}", clientViewBuildTimeSeconds, rebuildingModel.timeDelta);

                buildStartTime = null;
            }
            // The component is added to this builder's GameObject, so game.transform is the
            // builder's own transform, and the next lines reparent the builder.
            var game = gameObject.AddComponent<GameClientSide>();
            game.transform.SetParent(targetTransform);
            game.transform.localPosition = Vector3.zero;
            game.Init(gameData, rebuildingModel);

            if (RebuildOverlay != null)
            {
                Destroy(RebuildOverlay.gameObject);
                RebuildOverlay = null;
            }

            if (rebuildingModel != null)
            {
                // During a rebuild, one more frame passes before the caller receives the game.
                yield return new WaitForEndOfFrame();
            }

            onBuildCallback(game, gameData);
        }

        private Match3GameData gameData;
        private bool isBuilt;
    }
}
