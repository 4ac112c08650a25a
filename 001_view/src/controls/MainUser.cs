using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using network;

namespace controls
{
    /// <summary>
    /// The signed-in user: the state the meta-game server last sent (SetUserState, raising onUserStateUpdated
    /// with the old and the new state), the device's identity, and what the menus derive from the state.
    /// </summary>
    public class MainUser
    {
        private static MainUser instance;
        public static MainUser Instance => instance ?? (instance = new MainUser());

        public static SpecialAbilityType LastUsedAbility { get; set; }
        public static bool lastGameWon;

        public event Action<UserState, UserState> onUserStateUpdated;

        public string deviceID;
        public string userSource;
        public string pushUid;
        public string pushToken;

        // the opponent shown in a practice or tutorial game
        public UserState practiceState;

        private UserState userState;

        public UserState GetUserState()
        {
            return userState;
        }

        public void SetUserState(UserState newState)
        {
            var oldState = userState;
            userState = newState;
            if (onUserStateUpdated != null)
            {
                onUserStateUpdated(oldState, newState);
            }
        }

        public void ClearOnUserStateUpdated()
        {
            onUserStateUpdated = null;
        }

        public static bool IsFbConnected => Instance.userState != null && !string.IsNullOrEmpty(Instance.userState.fbUserId);

        public static bool HaveFriends => Instance.userState != null && Instance.userState.friendsData != null && Instance.userState.friendsData.Count > 0;

        public static int TotalGamesPlayed => Instance.userState == null || Instance.userState.stats == null ? 0
            : Instance.userState.stats.gamesWon + Instance.userState.stats.gamesLost;

        public static bool IsInMastersLeague => Instance.userState != null && Instance.userState.trophies >= Configurations.GetMastersLeagueTrophyThreshold();

        /// <summary>The free spin of the wheel is ready (its cooldown since the last spin is over).</summary>
        public static bool IsPendingWheel => Instance.userState != null &&
            MetaGameServerManager.Instance.EstimatedServerTime >= Instance.userState.lastSpinTime + (int)(Configurations.general.wheelSpinCooldown * 3600);

        /// <summary>The other player of a room.</summary>
        public static UserState GetOtherPlayer(Match3GameData gameData)
        {
            return gameData.GetOtherPlayer(Instance.userState.userId).UserState;
        }

        /// <summary>Tells the push service who the user is.</summary>
        public static void SetThirdPartiesUserData()
        {
            var state = Instance.userState;
            if (state != null)
            {
                OneSignal.SendTag("user_id", state.userId);
                OneSignal.SendTag("user_source", Instance.userSource);
            }
        }

        public int GetSpinBalance()
        {
            return userState.spinBalance + userState.paidSpinBalance;
        }

        public int GetTournamentTickets(RarityTier tier)
        {
            int tickets;
            return userState.tournamentTickets != null && userState.tournamentTickets.TryGetValue(tier, out tickets) ? tickets : 0;
        }

        public FriendUserState FindFriendByFbUserId(string fbUserId)
        {
            return userState.friendsData == null ? null : userState.friendsData.Find(friend => friend.fbUserId == fbUserId);
        }

        /// <summary>Friends whose trophies reached the next invited-friend reward.</summary>
        public int ClaimableFriendRewards()
        {
            if (userState == null || userState.friendsData == null || Configurations.general.invitedFriendRewards == null)
            {
                return 0;
            }
            return userState.friendsData.Count(friend =>
            {
                var nextReward = Configurations.general.invitedFriendRewards.FirstOrDefault(reward => reward.trophies > friend.lastRewardTrophies);
                return nextReward != null && friend.trophies >= nextReward.trophies;
            });
        }

        public SpecialOfferData GetSpecialOfferById(string offerId)
        {
            return userState.specialOffers == null ? null : userState.specialOffers.Find(offer => offer.offerId == offerId);
        }

        public SpecialOfferData CurrentPopupOffer => ActiveOffers(SpecialOfferSlot.Popup).FirstOrDefault();

        public SpecialOfferData CurrentBoosterSelectOffer => ActiveOffers(SpecialOfferSlot.BoosterSelect).FirstOrDefault();

        public List<SpecialOfferData> CurrentStoreOffers => ActiveOffers(SpecialOfferSlot.Store).ToList();

        private IEnumerable<SpecialOfferData> ActiveOffers(SpecialOfferSlot slot)
        {
            if (userState == null || userState.specialOffers == null)
            {
                return Enumerable.Empty<SpecialOfferData>();
            }
            var now = MetaGameServerManager.Instance.EstimatedServerTime;
            return userState.specialOffers.Where(offer => offer.slot == slot && !offer.purchased && offer.expiry > now);
        }

        /// <summary>Messages for the booster selection popup: unlocked boosters and booster-select offers.</summary>
        public List<PendingServerMessage> BoosterSelectPendningMessages()
        {
            return PendingMessages().Where(IsBoosterSelectMessage).ToList();
        }

        /// <summary>Messages for the home screen: all the others.</summary>
        public List<PendingServerMessage> HomeScreenPendningMessages()
        {
            return PendingMessages().Where(message => !IsBoosterSelectMessage(message)).ToList();
        }

        private IEnumerable<PendingServerMessage> PendingMessages()
        {
            return userState == null || userState.pendingServerMessages == null
                ? Enumerable.Empty<PendingServerMessage>()
                : userState.pendingServerMessages;
        }

        private static bool IsBoosterSelectMessage(PendingServerMessage message)
        {
            return message is PendingBoosterUnlockedMessage ||
                   (message is PendingSpecialOfferMessage && ((PendingSpecialOfferMessage)message).specialOfferSlot == SpecialOfferSlot.BoosterSelect);
        }

        // event sampling: only users whose id starts with one of the configured characters report
        public bool ShouldSendTutorialStepEvents()
        {
            return IsSampled(Configurations.general.sampleTutorialStepEventsByUIDStartsWith);
        }

        public bool ShouldSendUIEvents()
        {
            return IsSampled(Configurations.general.sampleUIEventsByUIDStartsWith);
        }

        private bool IsSampled(string firstCharacters)
        {
            return userState != null && !string.IsNullOrEmpty(userState.userId) && firstCharacters != null &&
                   firstCharacters.IndexOf(userState.userId[0]) >= 0;
        }
    }
}
