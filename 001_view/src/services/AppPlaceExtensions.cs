using System;
using System.Collections.Generic;
using utils;

namespace services
{
    public static class AppPlaceExtensions
    {
        private static readonly HashSet<AppPlace> sections = new HashSet<AppPlace>
        {
            AppPlace.Home, AppPlace.MainMenu, AppPlace.Store, AppPlace.Teams, AppPlace.Events, AppPlace.Outfits, AppPlace.Game
        };

        private static readonly HashSet<AppPlace> navigationBarPlaces = new HashSet<AppPlace>
        {
            AppPlace.Store, AppPlace.Teams, AppPlace.Home, AppPlace.Events, AppPlace.Outfits
        };

        private static readonly HashSet<AppPlace> underTopBar = new HashSet<AppPlace>
        {
            AppPlace.Friends, AppPlace.SpinWheel, AppPlace.PopupBoosterSelect, AppPlace.PopupBoosterShop, AppPlace.PopupCoinShop,
            AppPlace.PopupFreeStuff, AppPlace.PopupCardRaffle, AppPlace.PopupStarPrize, AppPlace.PopupChestOpen
        };

        private static readonly HashSet<AppPlace> autoUpdateDisabled = new HashSet<AppPlace>
        {
            AppPlace.PopupMatchEnd, AppPlace.SpinWheel, AppPlace.PopupChestOpen, AppPlace.PopupCardRaffle, AppPlace.PopupStarPrize,
            AppPlace.PopupClaimNotificationReward, AppPlace.PopupFriendsJoined
        };

        private static readonly HashSet<AppPlace> notificationSuppressed = new HashSet<AppPlace>
        {
            AppPlace.Boot, AppPlace.Game, AppPlace.PopupMatchEnd, AppPlace.PopupMatchMaking, AppPlace.PopupMatchMakingWaiting,
            AppPlace.PopupBoosterSelect, AppPlace.PopupPickBoosterForTournament, AppPlace.PopupTournamentEnd
        };

        // popups whose prefab name differs from the place name
        private static readonly Dictionary<AppPlace, object> prefabTypes = new Dictionary<AppPlace, object>
        {
            { AppPlace.Friends, PrefabTypes.UI.ScreenFriends },
            { AppPlace.SpinWheel, PrefabTypes.Wheel.WheelPopup },
            { AppPlace.PopupMatchMaking, PrefabTypes.UI.MatchmakingInProgressPopup },
            { AppPlace.PopupMatchMakingWaiting, PrefabTypes.UI.MatchmakingInProgressPopup },
            { AppPlace.PopupMasterLeagueStudioRewards, PrefabTypes.MasterLeague.PopupMasterLeagueSeasonRewards },
        };

        private static readonly Type[] prefabEnums =
        {
            typeof(PrefabTypes.UI), typeof(PrefabTypes.Teams), typeof(PrefabTypes.Chest), typeof(PrefabTypes.MasterLeague),
            typeof(PrefabTypes.Tournaments), typeof(PrefabTypes.Wheel)
        };

        public static bool IsSection(this AppPlace place)
        {
            return sections.Contains(place);
        }

        public static bool IsPopup(this AppPlace place)
        {
            return place == AppPlace.Friends || place == AppPlace.SpinWheel || place.ToString().StartsWith("Popup");
        }

        public static bool IsNavigationBar(this AppPlace place)
        {
            return navigationBarPlaces.Contains(place);
        }

        public static bool IsUnderTopBar(this AppPlace place)
        {
            return underTopBar.Contains(place);
        }

        public static bool IsInGame(this AppPlace place)
        {
            return place == AppPlace.Game || place == AppPlace.PopupMatchEnd;
        }

        public static bool IsInMatchMaking(this AppPlace place)
        {
            return place == AppPlace.PopupMatchMaking || place == AppPlace.PopupMatchMakingWaiting;
        }

        public static bool IsAutoUpdateDisabled(this AppPlace place)
        {
            return autoUpdateDisabled.Contains(place);
        }

        public static bool IsNotificationSuppressed(this AppPlace place)
        {
            return notificationSuppressed.Contains(place);
        }

        public static bool IsNoDisconnect(this AppPlace place)
        {
            return place == AppPlace.Boot || place == AppPlace.Undefined || place == AppPlace.Game;
        }

        /// <summary>The PrefabTypes value (UI, Teams, Chest, ... member of the same name) that the popup of this place is made from.</summary>
        public static object GetPrefabType(this AppPlace place)
        {
            object prefabType;
            if (prefabTypes.TryGetValue(place, out prefabType))
            {
                return prefabType;
            }
            foreach (var prefabEnum in prefabEnums)
            {
                if (Enum.IsDefined(prefabEnum, place.ToString()))
                {
                    return Enum.Parse(prefabEnum, place.ToString());
                }
            }
            throw new Exception($"No prefab for place {place}");
        }
    }
}
