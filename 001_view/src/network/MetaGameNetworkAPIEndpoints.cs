/*
 * Lists the relative request paths for the meta-game server as static readonly strings. None of
 * the paths has a leading slash, and the paths are grouped by prefix: user/, friends/, facebook/,
 * teams/, stats/, tournament/ and promocodes/, while many actions have no prefix at all. Since
 * these are fields rather than const, callers read the current values at run time and do not need
 * a rebuild when a value changes.
 */
using System;

namespace network
{
    public class MetaGameNetworkAPIEndpoints {

        /// <summary>
        /// The declarations mix string and String; both are the same System.String type.
        /// </summary>
        public static readonly string AUTHENTICATE = "user/authenticate";
        public static readonly String CLAIM_INBOX_MESSAGE = "user/inbox/claim";
        public static readonly String CLAIM_CHECKIN_PRIZE = "user/claim_checkin_prize";
        public static readonly String SPIN_WHEEL = "spin_wheel";
        public static readonly String REWARDED_VIDEO_WATCHED = "rewarded_video_watched";
        public static readonly String CUSTOMIZE_USER = "user/customize";
        public static readonly String REFRESH_USER = "user/refresh";
        public static readonly String DELETE_PENDING_SERVER_MESSAGE = "user/delete_pending_server_message";
        public static readonly String SEND_GIFT_TO_FRIEND = "friends/send_gift";
        public static readonly String PURCHASED = "purchased";
        public static readonly String BUY_CHEST = "buy_chest";
        /// <summary>
        /// Both entries under the facebook/ prefix concern account connection and the friends list.
        /// </summary>
        public static readonly String FB_CONNECT = "facebook/connect";
        public static readonly String FB_UPDATE_FRIENDS = "facebook/update_friends";
        public static readonly String GET_LEADERBOARD = "leaderboard";
        public static readonly String FINISH_ONBOARDING_PHASE = "user/finish_onboarding_phase";
        public static readonly String SKIP_ONBOARDING = "user/skip_onboarding";
        public static readonly String CLAIM_FB_LIKE_REWARD = "facebook/claim_like_reward";
        public static readonly String REPORT_EVENT = "user/event";
        public static readonly String PING = "user/ping";
        public static readonly String GET_PUBLIC_STATE = "user/get_public_state";
        /// <summary>
        /// Holds the same path as CLAIM_MISSION further down, so both names send requests to one
        /// endpoint; editing one leaves the other unchanged.
        /// </summary>
        public static readonly String CLAIM_BONUS_MISSION_PRIZE = "claim_mission";
        public static readonly String FB_INVITES_SENT = "facebook/invites_sent";
        public static readonly String CONSUME_FB_PURCHASE = "facebook/consume_purchase";
        public static readonly String BECOME_FRIENDS = "friends/become";
        public static readonly String BUY_ABILITY_PACK = "buy_ability_pack";
        public static readonly String BUY_TOURNAMENT_TICKET = "buy_tournament_ticket";
        public static readonly String BUY_BOOSTER_REFILL_NOW = "buy_booster_refill_now";
        public static readonly String SELL_BOOSTERS = "sell_boosters";
        public static readonly String CLAIM_CHEST = "claim_chest";
        public static readonly String CONSUME_PROMOCODE = "promocodes/consume";
        public static readonly String START_UNLOCK_COUNTER = "start_unlock_counter";
        /// <summary>
        /// This entry and OFFER_CONVERSION below are the only two paths under the stats/ prefix.
        /// </summary>
        public static readonly String OFFER_IMPRESSION = "stats/offer_impression";
        public static readonly String OFFER_CONVERSION = "stats/offer_conversion";
        public static readonly String CUSTOM_LOG = "custom_log";
        public static readonly string BUY_SPECIAL_OFFER_FOR_COINS = "buy_special_offer_for_coins";
        public static readonly string CLAIM_DAILY_BOOSTER = "claim_daily_booster";
        public static readonly string CLAIM_DAILY_COINS = "claim_daily_coins";
        public static readonly string CLAIM_WEEKLY_BOOSTER = "claim_weekly_booster";
        /// <summary>
        /// The same value as CLAIM_BONUS_MISSION_PRIZE.
        /// </summary>
        public static readonly string CLAIM_MISSION = "claim_mission";
        public static readonly string CLAIM_PROGRESS_CHEST_PRIZE = "claim_progress_chest_prize";
		public static readonly string CLAIM_WEEKEND_TICKET_MISSION = "claim_weekend_ticket_mission";
        public static readonly string CLAIM_DAILY_OUTFIT = "claim_daily_outfit";
        /// <summary>
        /// Team paths run from here through TEAM_USER_MESSAGE_SENT, and all of them share the
        /// teams/ prefix.
        /// </summary>
        public static readonly string GET_TEAM_INFO = "teams/get_team_info";
        public static readonly string CREATE_TEAM = "teams/create";
        public static readonly string JOIN_TEAM = "teams/join";
        public static readonly string LEAVE_TEAM = "teams/leave";
        public static readonly string ALTER_TEAM_ATTRS = "teams/alter_attrs";
        public static readonly string PROMOTE_TEAM_MEMBER = "teams/promote_member";
        public static readonly string GIVE_TEAM_OWNERSHIP = "teams/give_ownership";
        public static readonly string KICK_TEAM_MEMBER = "teams/kick";
        public static readonly string TEAM_REQUEST = "teams/request";
        public static readonly string GIVE_HELP = "teams/give_help";
        public static readonly string CLAIM_TEAM_REQUEST = "teams/claim_request";
        public static readonly string SEARCH_TEAM = "teams/search";
        public static readonly string GENERATE_TEAM_INVITE_CODE = "teams/generate_invite_code";
        public static readonly string TEAM_USER_MESSAGE_SENT = "teams/user_message_sent";
        /// <summary>
        /// This is the only path under the tournament/ prefix.
        /// </summary>
        public static readonly string TOGGLE_WEEKEND_TOURNAMENT_NOTIFICATION = "tournament/toggle_weekend_notification";
        public static readonly string BOOSTER_CHALLENGE_DATA = "booster_challenge_data";
        public static readonly string SET_FAVORITE_PLAYERS = "set_favorites";
        /// <summary>
        /// This entry and FETCH_RESTORE_USER_DATA below are separate paths under user/: one
        /// restores the user, and the other fetches the data for a restore.
        /// </summary>
        public static readonly String RESTORE_USER = "user/restore";
        public static readonly String FETCH_RESTORE_USER_DATA = "user/fetch_restore_data";
        public static readonly String CLAIM_INVITED_FRIEND_REWARD = "claim_invited_friend_reward";
    }
}
