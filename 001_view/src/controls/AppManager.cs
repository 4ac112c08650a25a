using DG.Tweening;
using Match3Engine.Data;
using network;
using services;
using services.flow;
using UnityEngine;

namespace controls
{
    /// <summary>
    /// Root of the main scene: owns the menus flow and the running game.
    /// </summary>
    public class AppManager : MonoBehaviour
    {
        public static AppManager Instance { get; private set; }

        public static RoomFlowManager Flow => Instance.flow;

        // true during the frame in which the hardware back button was handled
        public static bool IsJustBack { get; private set; }

        public RoomFlowManager flow;
        public Match3Game activeGame { get; private set; }
        public bool allowHardwareBackButton = true;

        private bool rebootScheduled;
        private Tween gameTransition;

        private void Awake()
        {
            Instance = this;
            Camera.main.GetComponent<MainCameraController>().Init();
            flow = new RoomFlowManager();
        }

        private void Start()
        {
            flow.Init();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                flow.Destroy();
                Instance = null;
            }
        }

        private void Update()
        {
            PhotonNetworkManager.Instance.Service();

            IsJustBack = false;
            if (allowHardwareBackButton && Input.GetKeyDown(KeyCode.Escape) && !flow.IsAnimating && flow.CurrentPlace != AppPlace.Home)
            {
                IsJustBack = true;
                flow.GoToBack();
            }

            if (rebootScheduled && !flow.IsInGame && !flow.CurrentPlace.IsInMatchMaking())
            {
                rebootScheduled = false;
                BootManager.Reboot();
            }
        }

        /// <summary>Reboots (reloading the configuration) as soon as no game or matchmaking is running.</summary>
        public void ScheduleReboot()
        {
            rebootScheduled = true;
        }

        public void StartGame(Match3GameData gameData)
        {
            gameTransition = flow.ShowTipScreen().OnComplete(() =>
            {
                gameTransition = null;
                // with no menus up (none came up) the game section, made while the tip screen shows, is used as it is
                activeGame = flow.Section != null ? flow.GoToPlace(AppPlace.Game).GetComponent<Match3Game>() : (Match3Game)flow.GetSection(AppPlace.Game);
                activeGame.StartGame(gameData);
                flow.HideTipScreen();
            });
        }

        /// <summary>Creates the game section (its prefabs) while the tip screen covers the menus.</summary>
        public void InitGamePrefabs()
        {
            if (!flow.appPlaceToExistingSection.ContainsKey(AppPlace.Game))
            {
                new RoomFlowInitializer(flow).CreateSection(AppPlace.Game);
            }
        }

        public void CancelGameTransition()
        {
            if (gameTransition != null)
            {
                gameTransition.Kill(false);
                gameTransition = null;
                flow.HideTipScreen();
            }
        }

        public void ReturnFromGame()
        {
            if (activeGame != null)
            {
                activeGame.StopCurrentGame(false);
                activeGame = null;
            }
            // the menus come back before moving to Home, or to the tournament under way (their scroll view is looked up among the active objects)
            flow.FromGameToMenus();
            flow.GoToPlace(PhotonNetworkManager.Instance.TournamentID != null ? AppPlace.Events : AppPlace.Home);
        }
    }
}
