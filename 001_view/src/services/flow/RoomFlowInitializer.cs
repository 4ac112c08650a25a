using System;
using System.Collections.Generic;
using controls;
using ui;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace services.flow
{
    /// <summary>
    /// Creates the menu sections (one room of the scrolled scaffold each, in RoomFlowManager.AppPlacesOrder)
    /// and the bars and overlays around them.
    /// </summary>
    public class RoomFlowInitializer
    {
        // width of one room, in canvas units
        public static int ScreenWidth { get; private set; } = (int)SuperThinHeightPatch.WANTED_SIZE.x;

        private static readonly Dictionary<AppPlace, object> sectionPrefabs = new Dictionary<AppPlace, object>
        {
            { AppPlace.Store, PrefabTypes.UI.ScreenStore },
            { AppPlace.Teams, PrefabTypes.UI.ScreenTeams },
            { AppPlace.Home, PrefabTypes.UI.ScreenArenaSelect },
            { AppPlace.Events, PrefabTypes.UI.ScreenEvents },
            { AppPlace.Outfits, PrefabTypes.UI.ScreenOutfits },
            { AppPlace.Game, PrefabTypes.Core.MainGame },
        };

        private static readonly Dictionary<AppPlace, Type> sectionTypes = new Dictionary<AppPlace, Type>
        {
            { AppPlace.Store, typeof(view.store.StoreScreen) },
            { AppPlace.Teams, typeof(view.teams.TeamsScreen) },
            { AppPlace.Home, typeof(ArenaSelectView) },
            { AppPlace.Events, typeof(TournamentScreen) },
            { AppPlace.Outfits, typeof(OutfitsScreen) },
            { AppPlace.Game, typeof(Match3Game) },
        };

        private readonly RoomFlowManager flow;

        public RoomFlowInitializer(RoomFlowManager flow)
        {
            this.flow = flow;
        }

        public void Initialize(AppPlace startingPlace)
        {
            ScreenWidth = (int)SuperThinHeightPatch.GetFullScreenSize().x;
            flow.appPlaceToExistingSection = new Dictionary<AppPlace, MenuItem>();

            var cameraUI = MainCameraController.Instance.CameraUI;
            var popupsUI = MainCameraController.Instance.CameraPopupsUI;

            flow.topBar = PrefabManager.InstantiatePrefab<TopUIBar>(PrefabTypes.UI.MenuTop);
            flow.topBar.transform.SetParent(cameraUI, false);

            flow.navigationBar = PrefabManager.InstantiatePrefab<NavigationUIBar>(PrefabTypes.UI.MenuNavigation);
            flow.navigationBar.startingPlace = startingPlace;
            flow.navigationBar.transform.SetParent(cameraUI, false);

            flow.bottomBar = PrefabManager.InstantiatePrefab<BottomBar>(PrefabTypes.UI.BottomBar);
            flow.bottomBar.transform.SetParent(cameraUI, false);

            flow.transitionBackground = PrefabManager.InstantiatePrefab<CanvasGroup>(PrefabTypes.UI.TransitionBg);
            flow.transitionBackground.transform.SetParent(popupsUI, false);
            flow.transitionBackground.gameObject.SetActive(false);

            flow.tipScreen = PrefabManager.InstantiatePrefab<CanvasGroup>(PrefabTypes.UI.TipScreen);
            flow.tipScreen.transform.SetParent(popupsUI, false);
            flow.tipScreen.gameObject.SetActive(false);

            // the sections come last: they use the bars as they wake up
            foreach (var place in RoomFlowManager.AppPlacesOrder)
            {
                if (place != AppPlace.Game)
                {
                    CreateSection(place);
                }
            }
        }

        /// <summary>
        /// Instantiates the section of a place into its room (the game section stays outside the menus, which are hidden in game).
        /// </summary>
        public MenuItem CreateSection(AppPlace place)
        {
            var section = (MenuItem)PrefabManager.InstantiatePrefab(sectionPrefabs[place]).GetComponent(sectionTypes[place]);
            section.appPlace = place;

            if (place != AppPlace.Game)
            {
                var content = flow.menusContainer.GetComponentInChildren<ScrollRect>().content;
                var index = Array.IndexOf(RoomFlowManager.AppPlacesOrder, place);
                while (content.childCount <= index)
                {
                    new GameObject("Room" + content.childCount).transform.SetParent(content, false);
                }
                section.transform.SetParent(content.GetChild(index), false);
            }

            section.FirstInit();
            flow.appPlaceToExistingSection[place] = section;
            return section;
        }
    }
}
