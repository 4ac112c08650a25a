/*
 * Builds form-encoded POST requests for the metagame server and routes each reply back to game
 * code. Every public request method starts from CreateRequest, which stamps the stored credentials
 * and client version fields. It then adds its own fields and hands the request to SendRequest, or,
 * for three profile updates, to EnqueueRequest. Update releases queued requests one at a time,
 * only after OnRequestFinished has cleared pendingRequest. A reply goes through OnRequestFinished,
 * which deserializes it and lets ProcessMetaResponse refresh server time and the user state before
 * the request's own callback runs.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BestHTTP;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using controls;
using core;
using Match3Engine;
using Match3Engine.Models;
using ui;
using Match3Engine.Data;
using utils.facebook;
using Fabric.Answers;
using Fabric.Crashlytics;

namespace network
{
	/// <summary>
	/// Unity component reached through Singleton&lt;MetaGameServerManager&gt;.Instance; Update and
	/// the InvokeRepeating pinger need it to live on an active GameObject.
	/// </summary>
	public class MetaGameServerManager : Singleton<MetaGameServerManager>
	{
		/// <summary>
		/// Holds Time.realtimeSinceStartup of the most recent send; Awake, Authenticate and
		/// SendRequest write it.
		/// </summary>
		private float lastRequestTimestamp = 0f;
		/// <summary>
		/// FIFO of requests added by EnqueueRequest; Update drains it one request at a time.
		/// </summary>
		private Queue<MetaGameNetworkRequestInfo> queuedRequests = new Queue<MetaGameNetworkRequestInfo>();

		private const string PROD_ADDRESS = "https://mm2.metagame.example/";
		private const string DEV_ADDRESS = "https://mmdev.metagame.example/";
		/// <summary>
		/// Read from PlayerPrefs on every access, so storing a different "serverAddress" redirects
		/// every later send without a restart. The endpoint is appended with no separator, so a
		/// stored value must end with "/" like the default does.
		/// </summary>
		private static string serverAddress => PlayerPrefs.GetString("serverAddress", PROD_ADDRESS);

		/// <summary>
		/// Keys whose values SendRequest masks as "*hidden*" in its debug log line; the real values
		/// are still sent to the server.
		/// </summary>
		private static readonly HashSet<string> sensitiveFields = new HashSet<string> { "userToken", "password", "fbAuthToken", "fbAccessToken", "receipt", "signedRequest" };

		/// <summary>
		/// The dequeued request now in flight. Only Update assigns it, so requests sent directly
		/// through SendRequest never hold up the queue. The queue stays blocked until
		/// OnRequestFinished matches this exact object by reference.
		/// </summary>
		private MetaGameNetworkRequestInfo pendingRequest = null;
		/// <summary>
		/// Seconds of unscaled real time since ServerTime was last set from a reply;
		/// ProcessMetaResponse resets it to zero.
		/// </summary>
		private float estimatedServerTimeDelta = 0;

		/// <summary>
		/// Server clock in seconds, apparently since the Unix epoch given how GetServerToday
		/// converts it; ProcessMetaResponse overwrites it only when a reply carries a positive
		/// serverTime.
		/// </summary>
		public double ServerTime { get; set;}
		/// <summary>
		/// Extrapolates the server clock between replies and truncates toward zero. For example,
		/// ServerTime 1000.0 and a delta of 2.7 seconds give 1002.
		/// </summary>
		public int EstimatedServerTime => (int)(this.ServerTime + this.estimatedServerTimeDelta);

		public MetaGameServerManager() : base()
		{
		}

		private void Awake()
		{
			// Starts the timestamp at component creation, so it has a value before any request is
			// sent.
			this.lastRequestTimestamp = Time.realtimeSinceStartup;
		}

		void Update()
		{
			// Uses unscaledDeltaTime so a paused or slowed Time.timeScale does not make the
			// estimated server clock fall behind.
			this.estimatedServerTimeDelta += Time.unscaledDeltaTime;

			// At most one queued request starts per frame, and only while no earlier queued
			// request is still awaiting its reply.
			if (this.queuedRequests != null &&
				queuedRequests.Count > 0 &&
				pendingRequest == null)
			{
				// Recorded before sending so OnRequestFinished can recognise this request's reply
				// and unblock the queue.
				pendingRequest = queuedRequests.Dequeue();
				SendRequest(pendingRequest);
			}
		}

		public void StartPinger()
		{
			// Cancelling first means calling StartPinger again restarts the schedule instead of
			// adding a second repeating Ping. The first Ping fires after one full interval, not
			// immediately.
			CancelInvoke("Ping");
			InvokeRepeating("Ping", Configurations.general.pingInterval, Configurations.general.pingInterval);
		}

		/// <summary>
		/// Sends at once rather than through the queue. The deviceID field is taken from
		/// MainUser.Instance.deviceID and is added only when that value is non-empty. Credentials
		/// from CreateRequest are added only if they already exist in local storage, so a first run
		/// sends without userId or userToken.
		/// </summary>
		public void Authenticate(string deviceID, string advertisingID, Action<MetaGameNetworkResponse> callback)
		{
			lastRequestTimestamp = Time.realtimeSinceStartup;

			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.AUTHENTICATE, callback);

			if (!String.IsNullOrEmpty(MainUser.Instance.deviceID))
			{
				requestInfo.AddField("deviceID", MainUser.Instance.deviceID);
			}

			// Any platform other than an iOS or Android player, the Unity editor included, reports
			// "desktop"; the same mapping is repeated in the other platform-aware methods.
			string platformName = "desktop";
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				platformName = "ios";
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				platformName = "android";
			}
			requestInfo.AddField("platform", platformName);

			if (MainUser.Instance.userSource != null)
			{
				requestInfo.AddField("userSource", MainUser.Instance.userSource);
			}

			// isFB and fbUserId require both the BootManager.IsFB flag and an active FBManager
			// login.
			if ((BootManager.IsFB) && FBManager.IsLoggedIn)
			{
				requestInfo.AddField("isFB", "true");
				requestInfo.AddField("fbUserId", FBManager.AccessToken.UserId);
			}

			// If reading the token throws, the exception is recorded to Crashlytics with the
			// current stack and the request is still sent without fbAuthToken.
			try
			{
				if (FBManager.IsLoggedIn && FBManager.AccessToken != null)
				{
					requestInfo.AddField("fbAuthToken", FBManager.AccessToken.TokenString);
				}
			}
			catch (System.Exception)
			{
				Crashlytics.RecordCustomException("Can't fetch fb token", "",		System.Environment.StackTrace);
			}
			SendRequest(requestInfo);
		}

		/// <summary>
		/// Reports a completed store purchase together with its receipt for the server to process.
		/// </summary>
		public void Purchased(Product product, string specialOfferId, Action<MetaGameNetworkResponse> callback, string serverItemId = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.PURCHASED, callback);
			// A non-empty serverItemId replaces the store's product id. For example, passing
			// "pack_a" sends "pack_a" whatever product.definition.id is, while null or "" sends
			// the definition id.
			requestInfo.AddField("appStoreProductId", String.IsNullOrEmpty(serverItemId) ? product.definition.id : serverItemId);
			requestInfo.AddField("currencyType", product.metadata.isoCurrencyCode);
			// Sent as the decimal's ToString() text, so the exact format follows the device's
			// current culture.
			requestInfo.AddField("currencyAmount", product.metadata.localizedPrice.ToString());
			requestInfo.AddField("receipt", product.receipt);

			// An empty string is still sent as offerId; only null omits the field.
			if (specialOfferId != null)
			{
				requestInfo.AddField("offerId", specialOfferId);
			}
			requestInfo.AddField("isDebug", "false");
			SendRequest(requestInfo);
		}

		/// <summary>
		/// Forwards the identifiers of a Facebook-style payment for server-side consumption;
		/// purchaseOrigin is sent as the SpecialOfferSlot enum name.
		/// </summary>
		public void ConsumeFBPurchase(string productID, string signedRequest, string paymentID, string developerPayload, SpecialOfferSlot purchaseOrigin, Action<MetaGameNetworkResponse> callback)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CONSUME_FB_PURCHASE, callback);
			requestInfo.AddField("productID", productID);
			requestInfo.AddField("signedRequest", signedRequest);
			requestInfo.AddField("paymentID", paymentID);
			requestInfo.AddField("developerPayload", developerPayload);
			requestInfo.AddField("purchaseOrigin", purchaseOrigin.ToString());
			SendRequest(requestInfo);
		}

		public void ReportOfferImpression(string offerId)
		{
			// Created without a callback, so the reply only goes through ProcessMetaResponse.
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.OFFER_IMPRESSION);
			requestInfo.AddField("offerId", offerId);
			SendRequest(requestInfo);
		}

		public void SetArena(string arenaId, Action<MetaGameNetworkResponse> callback = null)
		{
		}

		public void ToggleWeekendTournamentNotification(bool shouldSend, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.TOGGLE_WEEKEND_TOURNAMENT_NOTIFICATION, callback);
			// bool.ToString() produces "True" or "False" with a capital letter, unlike the methods
			// that send lowercase "true" or "false" literals.
			requestInfo.AddField("shouldSend", shouldSend.ToString());
			SendRequest(requestInfo);
		}

		public void BuyChest(string chestTier, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.BUY_CHEST, callback);
			requestInfo.AddField("chestTier", chestTier);
			SendRequest(requestInfo);
		}

		internal void BuySpecialOfferForCoins(string offerId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.BUY_SPECIAL_OFFER_FOR_COINS, callback);
			requestInfo.AddField("offerId", offerId);
			SendRequest(requestInfo);
		}

		/// <summary>
		/// chestId and chestTier are each optional and are sent only when non-null. reclaim is
		/// always sent, as "True" or "False".
		/// </summary>
		public void ClaimChest(string chestId, ChestTier? chestTier, bool reclaim = false, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_CHEST, callback);
			if (chestId != null)
			{
				requestInfo.AddField("chestId", chestId);
			}

			if (chestTier != null)
			{
				// Sends the enum member name of the tier, not its numeric value.
				requestInfo.AddField("chestTier", chestTier.Value.ToString());
			}

			requestInfo.AddField("reclaim", reclaim.ToString());
			SendRequest(requestInfo);
		}

		public void ClaimDailyCoins(int amount, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_DAILY_COINS, callback);
			// The client supplies the amount to claim; it is sent as decimal text.
			requestInfo.AddField("amount", amount.ToString());
			SendRequest(requestInfo);
		}

		public void ClaimWeeklyGoldBooster(SpecialAbilityType boosterType, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_WEEKLY_BOOSTER, callback);
			requestInfo.AddField("boosterType", boosterType.ToString());
			SendRequest(requestInfo);
		}

		public void ClaimMission(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_MISSION, callback);
			SendRequest(requestInfo);
		}

		public void ClaimWeekendTicketMission(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_WEEKEND_TICKET_MISSION, callback);
			SendRequest(requestInfo);
		}

		public void ClaimDailyOutfit(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_DAILY_OUTFIT, callback);
			SendRequest(requestInfo);
		}

		/// <summary>
		/// Builds the prize description field by field from the card. For example, a Coins card
		/// with 50 coins and no ability sends only prizeType=Coins and coinsAmount=50.
		/// </summary>
		public void ClaimProgressChestPrize(CardInfo cardInfo, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_PROGRESS_CHEST_PRIZE, callback);
			requestInfo.AddField("prizeType", cardInfo.prizeType.ToString());

			if (cardInfo.prizeType != PrizeType.Coins)
			{
				// The rarity is sent as the numeric value of cardColor, not as its name.
				requestInfo.AddField("rarityTier", ((int)cardInfo.cardColor).ToString());
			}
			if (cardInfo.abilityType != SpecialAbilityType.None)
			{
				requestInfo.AddField("boosterType", cardInfo.abilityType.ToString());
			}
			if (cardInfo.coinsAmount > 0)
			{
				requestInfo.AddField("coinsAmount", cardInfo.coinsAmount.ToString());
			}

			SendRequest(requestInfo);
		}

		/// <summary>
		/// amount defaults to 3 when the caller omits it; every argument is sent as text.
		/// </summary>
		public void BuyAbilityPack(SpecialAbilityType abilityType, bool refillMode, int amount = 3, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.BUY_ABILITY_PACK, callback);
			requestInfo.AddField("abilityType", abilityType.ToString());
			requestInfo.AddField("refillMode", refillMode.ToString());
			requestInfo.AddField("amount", amount.ToString());
			SendRequest(requestInfo);
		}

		public void BuyTournamentTicket(RarityTier tournamentType, bool isRefill, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.BUY_TOURNAMENT_TICKET, callback);
			// The tier enum name is sent under the key ticketTier even though the parameter is
			// named tournamentType.
			requestInfo.AddField("ticketTier", tournamentType.ToString());
			requestInfo.AddField("refillMode", isRefill.ToString());
			SendRequest(requestInfo);
		}

		public void BuyBoosterRefillNow(SpecialAbilityType boosterType, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.BUY_BOOSTER_REFILL_NOW, callback);
			requestInfo.AddField("boosterType", boosterType.ToString());
			SendRequest(requestInfo);
		}

		public void SellBoosters(SpecialAbilityType abilityType, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.SELL_BOOSTERS, callback);
			requestInfo.AddField("abilityType", abilityType.ToString());
			SendRequest(requestInfo);
		}

		public void SetSkin(string skinId, Action<MetaGameNetworkResponse> callback = null)
		{
			// CUSTOMIZE_USER serves many methods in this class. Each one sends only the fields it
			// changes alongside the common credential fields.
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			requestInfo.AddField("skinId", skinId);
			SendRequest(requestInfo);
		}

		/// <summary>
		/// Goes through the queue, so it is sent in order with the other queued profile updates
		/// instead of in parallel with them. pushToken and oneSignalID are each added only when
		/// non-null.
		/// </summary>
		public void SetPushIdentity(string oneSignalId, string pushToken, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			Debug.LogFormat("SetPushIdentity oneSignalId - {0} | pushToken - {1}",oneSignalId, pushToken);
			string platformName = "desktop";
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				platformName = "ios";
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				platformName = "android";
			}

			if (pushToken != null)
			{
				requestInfo.AddField("pushToken", pushToken);
			}

			if (oneSignalId != null)
			{
				requestInfo.AddField("oneSignalID", oneSignalId);
			}

			requestInfo.AddField("platform", platformName);
			// Added unconditionally, unlike Authenticate, which skips an empty deviceID.
			requestInfo.AddField("deviceID", MainUser.Instance.deviceID);

			// The request is held until a later Update finds no queued request in flight.
			EnqueueRequest(requestInfo);
		}

		/// <summary>
		/// Queued like SetPushIdentity; advertisingID is omitted when null while deviceID and
		/// platform are always added.
		/// </summary>
		public void SetAdvertisingId(string advertisingId, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			string platformName = "desktop";
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				platformName = "ios";
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				platformName = "android";
			}

			requestInfo.AddField("deviceID", MainUser.Instance.deviceID);

			if (advertisingId != null)
			{
				requestInfo.AddField("advertisingID", advertisingId);
			}

			requestInfo.AddField("platform", platformName);

			EnqueueRequest(requestInfo);
		}

		/// <summary>
		/// Either value may be null and is then left out, so a call with both null sends only the
		/// common fields. The request is queued.
		/// </summary>
		public void SetCampaignName(string campaignName, string afPayload, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			if (campaignName != null)
			{
				requestInfo.AddField("campaignName", campaignName);
			}
			if (afPayload != null)
			{
				requestInfo.AddField("afPayload", afPayload);
			}
			EnqueueRequest(requestInfo);
		}

		public void ToggleChallengesFromNonFriend(bool status, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			// Booleans here are sent as lowercase literals, not through bool.ToString().
			requestInfo.AddField("allowChallengesFromNonFriends", status ? "true" : "false");
			SendRequest(requestInfo);
		}


		public void SetUserName(string userName, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			requestInfo.AddField("userName", userName);
			SendRequest(requestInfo);
		}

		public void ToggleAllowNotfiyFriends(bool status, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			requestInfo.AddField("notifyFriendsWhenPlaying", status ? "true" : "false");
			SendRequest(requestInfo);
		}

		public void ToggleUseNewUI(bool status, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			requestInfo.AddField("useNewUI", status ? "true" : "false");
			SendRequest(requestInfo);
		}

		/// <summary>
		/// Each possibly-null value is replaced by an empty string, so every field except
		/// advertisingID is always present.
		/// </summary>
		public void FBConnect(string userAccessToken, Action<MetaGameNetworkResponse> callback = null)
		{
			var userState = MainUser.Instance.GetUserState();
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.FB_CONNECT, callback);
			requestInfo.AddField("fbAccessToken", userAccessToken ?? "");
			requestInfo.AddField("deviceID", MainUser.Instance.deviceID ?? "");

			string platformName = "desktop";
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				platformName = "ios";
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				platformName = "android";
			}
			requestInfo.AddField("platform", platformName);

			// Uses the advertising id saved in PlayerPrefs under "advertisingId", not a live
			// lookup. The field is omitted when that key was never stored.
			if (PlayerPrefs.HasKey("advertisingId"))
			{
				requestInfo.AddField("advertisingID", PlayerPrefs.GetString("advertisingId"));
			}

			requestInfo.AddField("pushNotificationUserId", MainUser.Instance.pushUid ?? "");
			requestInfo.AddField("pushNotificationsToken", MainUser.Instance.pushToken ?? "");
			SendRequest(requestInfo);
		}

		public void SetAbility(SpecialAbilityType specialAbility, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);
			requestInfo.AddField("specialAbility", specialAbility.ToString());
			SendRequest(requestInfo);
		}

		public void RefreshUserState(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.REFRESH_USER, callback);
			SendRequest(requestInfo);
		}

		public void FinishOnboardingPhase(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.FINISH_ONBOARDING_PHASE, callback);
			SendRequest(requestInfo);
		}

		public void SkipOnboarding(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.SKIP_ONBOARDING, callback);
			SendRequest(requestInfo);
		}

		public void DeletePendingServerMessage(string messageId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.DELETE_PENDING_SERVER_MESSAGE, callback);
			requestInfo.AddField("messageId", messageId);
			SendRequest(requestInfo);
		}

		public void ClaimFbLikeReward(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_FB_LIKE_REWARD, callback);
			SendRequest(requestInfo);
		}

		public void ClaimBonusMissionPrize(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_BONUS_MISSION_PRIZE, callback);
			SendRequest(requestInfo);
		}

		public void FBInvitesSent(List<string> friendNames, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.FB_INVITES_SENT, callback);
			// Names are joined with commas, so an empty list sends an empty string and a null list
			// throws before anything is sent.
			requestInfo.AddField("friendNames", string.Join(",", friendNames.ToArray()));
			SendRequest(requestInfo);
		}

		public void GetLeaderboardData(WeeklyLeaderboardTab leaderboardType, int lastResponseTime, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.GET_LEADERBOARD, callback);
			requestInfo.AddField("leaderboardType", leaderboardType.ToString());
			// lastResponseTime is forwarded as whole-number text supplied by the caller.
			requestInfo.AddField("lastResponseTime", lastResponseTime.ToString());

			SendRequest(requestInfo);
		}

		public void ClaimInboxMessage(string messageId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_INBOX_MESSAGE, callback);
			requestInfo.AddField("messageId", messageId);
			SendRequest(requestInfo);
		}

		public void UpdateFacebookFriends(string userAccessToken, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.FB_UPDATE_FRIENDS, callback);
			requestInfo.AddField("fbAccessToken", userAccessToken);
			SendRequest(requestInfo);
		}

		public void ClaimCheckinPrize(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_CHECKIN_PRIZE, callback);
			SendRequest(requestInfo);
		}

		public void ReduceStars(int starsLost, Action<MetaGameNetworkResponse> callback = null)
		{
			// Uses a literal endpoint path rather than a MetaGameNetworkAPIEndpoints constant.
			var requestInfo = this.CreateRequest("user/reduce_stars", callback);
			requestInfo.AddField("starsLost", starsLost.ToString());
			SendRequest(requestInfo);
		}

		public void SpinWheel(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.SPIN_WHEEL, callback);
			SendRequest(requestInfo);
		}

		/// <summary>
		/// The entries of extraParams become top-level form fields after rewardType, each under its
		/// own key.
		/// </summary>
		public void RewardedVideoWatched(string rewardType, Dictionary<string, string> extraParams, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.REWARDED_VIDEO_WATCHED, callback);
			requestInfo.AddField("rewardType", rewardType);

			if (extraParams != null)
			{
				foreach (var entry in extraParams)
				{
					requestInfo.AddField(entry.Key, entry.Value);
				}
			}

			SendRequest(requestInfo);
		}

		/// <summary>
		/// Fire-and-forget: no callback is attached.
		/// </summary>
		public void ReportEvent(string eventName, Dictionary<string, object> extraData = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.REPORT_EVENT);

			// The whole dictionary is serialized with Json.NET into one JSON string field, and
			// only when it has at least one entry.
			if (extraData != null && extraData.Count > 0)
			{
				var jsonExtraData = JsonConvert.SerializeObject(extraData);
				Debug.LogFormat("ReportEvent: {0}", jsonExtraData);
				requestInfo.AddField("extraData", jsonExtraData);
			}

			requestInfo.AddField("eventName", eventName);
			SendRequest(requestInfo);
		}

		/// <summary>
		/// Wraps the caller's typed callback in a raw response handler. The handler converts
		/// "public_user_state" from the response data into a UserState, or passes null when that
		/// entry is null.
		/// </summary>
		public void GetPublicUserState(string userId, bool isInPhase, Action<UserState> callback = null)
		{
			Action<MetaGameNetworkResponse> serverCallback = (MetaGameNetworkResponse res) =>
			{
				// With no caller callback the reply is still processed by ProcessMetaResponse but
				// otherwise ignored.
				if (callback != null)
				{
					if (res.responseData["public_user_state"] != null)
					{
						callback(res.responseData["public_user_state"].ToObject<UserState>());
					}
					else
					{
						callback(null);
					}
				}
			};

			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.GET_PUBLIC_STATE, serverCallback);
			if (userId != null)
			{
				requestInfo.AddField("uid", userId);
			}

			// The flag is sent as "1" or "0", not "True" or "False".
			requestInfo.AddField("isInPhase", isInPhase ? "1" : "0");

			this.SendRequest(requestInfo);
		}

		public void BecomeFriends(string friendUserId, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.BECOME_FRIENDS, callback);
			requestInfo.AddField("friendUserId", friendUserId);
			if (!String.IsNullOrEmpty(MainUser.Instance.deviceID))
			{
				requestInfo.AddField("deviceID", MainUser.Instance.deviceID);
			}
			SendRequest(requestInfo);
		}

		public void ConsumePromocode(string code, Action<MetaGameNetworkResponse> callback = null)
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CONSUME_PROMOCODE, callback);
			requestInfo.AddField("code", code);
			SendRequest(requestInfo);
		}

		/// <summary>
		/// Called by name through InvokeRepeating from StartPinger, so renaming it breaks the
		/// pinger silently. It reports the configured interval it runs on.
		/// </summary>
		public void Ping()
		{
			MetaGameNetworkRequestInfo requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.PING);
			requestInfo.AddField("interval", Configurations.general.pingInterval.ToString());
			SendRequest(requestInfo);
		}

		public void GetTeamInfo(string teamId, string inviteCode, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.GET_TEAM_INFO, callback);
			requestInfo.AddField("teamId", teamId);

			if (!String.IsNullOrEmpty(inviteCode))
			{
				requestInfo.AddField("inviteCode", inviteCode);
			}

			SendRequest(requestInfo);
		}

		public void GenerateTeamInviteCode(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.GENERATE_TEAM_INVITE_CODE, callback);
			SendRequest(requestInfo);
		}

		/// <summary>
		/// An empty or null password is left out, so the team is created without one.
		/// </summary>
		public void CreateTeam(string name, string description, string icon, int trophiesRequired, bool isOpen, string password = null, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CREATE_TEAM, callback);
			requestInfo.AddField("name", name);
			requestInfo.AddField("description", description);
			requestInfo.AddField("icon", icon);
			requestInfo.AddField("trophiesRequired", trophiesRequired.ToString());
			requestInfo.AddField("isOpen", isOpen.ToString());
			if (!String.IsNullOrEmpty(password))
			{
				requestInfo.AddField("password", password);
			}
			SendRequest(requestInfo);
		}

		public void JoinTeam(string teamId, string password = null, string inviteCode = null, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.JOIN_TEAM, callback);
			requestInfo.AddField("teamId", teamId);
			if (!String.IsNullOrEmpty(password))
			{
				requestInfo.AddField("password", password);
			}
			if (!String.IsNullOrEmpty(inviteCode))
			{
				requestInfo.AddField("inviteCode", inviteCode);
			}
			SendRequest(requestInfo);
		}

		public void LeaveTeam(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.LEAVE_TEAM, callback);
			SendRequest(requestInfo);
		}

		public void AlterTeamAttrs(string name, string description, string icon, int trophiesRequired, bool isOpen, string password = null, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.ALTER_TEAM_ATTRS, callback);
			requestInfo.AddField("name", name);
			requestInfo.AddField("description", description);
			requestInfo.AddField("icon", icon);
			requestInfo.AddField("trophiesRequired", trophiesRequired.ToString());
			requestInfo.AddField("isOpen", isOpen.ToString());
			// Unlike CreateTeam, an empty string is still sent here; only null omits the field.
			if (password != null)
			{
				requestInfo.AddField("password", password);
			}
			SendRequest(requestInfo);
		}

		public void PromoteTeamMember(string teamEntryId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.PROMOTE_TEAM_MEMBER, callback);
			requestInfo.AddField("teamEntryId", teamEntryId);
			SendRequest(requestInfo);
		}

		public void GiveTeamOwnership(string teamEntryId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.GIVE_TEAM_OWNERSHIP, callback);
			requestInfo.AddField("teamEntryId", teamEntryId);
			SendRequest(requestInfo);
		}

		public void KickTeamMember(string teamEntryId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.KICK_TEAM_MEMBER, callback);
			requestInfo.AddField("teamEntryId", teamEntryId);
			SendRequest(requestInfo);
		}

		public void TeamRequest(PrizeType itemType, string itemName, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.TEAM_REQUEST, callback);
			requestInfo.AddField("itemType", itemType.ToString());
			requestInfo.AddField("itemName", itemName);
			SendRequest(requestInfo);
		}

		public void GiveHelp(string teamEntryId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.GIVE_HELP, callback);
			requestInfo.AddField("teamEntryId", teamEntryId);
			SendRequest(requestInfo);
		}

		public void ClaimTeamRequest(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_TEAM_REQUEST, callback);
			SendRequest(requestInfo);
		}

		public void SearchTeam(string teamName, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.SEARCH_TEAM, callback);
			requestInfo.AddField("teamName", teamName);
			SendRequest(requestInfo);
		}

		public void TeamUserMessageSent(Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.TEAM_USER_MESSAGE_SENT, callback);
			SendRequest(requestInfo);
		}

        public void GetBoosterChallengeData(Action<MetaGameNetworkResponse> callback = null)
        {
            var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.BOOSTER_CHALLENGE_DATA, callback);
            SendRequest(requestInfo);
        }

		public void SetFavoritePlayers(List<string> favoriteUserIds, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.SET_FAVORITE_PLAYERS, callback);
			// Same comma join as FBInvitesSent: an empty list sends "" and a null list throws.
			requestInfo.AddField("favoriteUserIds", string.Join(",", favoriteUserIds.ToArray()));

			SendRequest(requestInfo);
		}

		/// <summary>
		/// Text fields are skipped when null or empty, and byte arrays when null or of zero length.
		/// Each binary field becomes a file part named after its key.
		/// </summary>
		public void SendCustomLogToServer(string mailId, string keyword = null, byte[] customLog = null, byte[] framesZip = null, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOM_LOG, callback);

			if (!string.IsNullOrEmpty(mailId))
			{
				requestInfo.AddField("mailId", mailId);
			}

			if (!string.IsNullOrEmpty(keyword))
			{
				requestInfo.AddField("keyword", keyword);
			}

			if (customLog != null && customLog.Length > 0)
			{
				requestInfo.AddBinaryField("customLog", customLog);
			}

			if (framesZip != null && framesZip.Length > 0)
			{
				requestInfo.AddBinaryField("framesZip", framesZip);
			}

			this.SendRequest(requestInfo);
		}

		public void FetchRestoreUserData(string newUserId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.FETCH_RESTORE_USER_DATA, callback);

			requestInfo.AddField("newUserId", newUserId);
			this.SendRequest(requestInfo);
		}

		public void RestoreUser(string newUserId, string code, string expiry, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.RESTORE_USER, callback);

			requestInfo.AddField("newUserId", newUserId);
			requestInfo.AddField("code", code);
			requestInfo.AddField("expiry", expiry);
			this.SendRequest(requestInfo);
		}

		public void ClaimInvitedFriendReward(string friendUserId, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CLAIM_INVITED_FRIEND_REWARD, callback);

			requestInfo.AddField("friendUserId", friendUserId);
			this.SendRequest(requestInfo);
		}

		public void EnterInvitationCode(string invitationCode, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = this.CreateRequest(MetaGameNetworkAPIEndpoints.CUSTOMIZE_USER, callback);

			requestInfo.AddField("invitationCode", invitationCode);
			this.SendRequest(requestInfo);
		}

		/// <summary>
		/// Every request starts here: it is stamped with the current realtimeSinceStartup and gets
		/// the optional callback. The stored userId and userToken are each added only when
		/// non-null, and both client version numbers are always added.
		/// </summary>
		private MetaGameNetworkRequestInfo CreateRequest(string endPoint, Action<MetaGameNetworkResponse> callback = null)
		{
			var requestInfo = new MetaGameNetworkRequestInfo(endPoint, Time.realtimeSinceStartup, callback);

			// Credentials are reread from local storage on each request, so a token that
			// ProcessMetaResponse saves is used by the very next call.
			var currentUserCredentials = RemoteUserCredentials.GetFromLocalStorage();
			if (currentUserCredentials.userId != null)
			{
				requestInfo.AddField("userId", currentUserCredentials.userId);
			}
			if (currentUserCredentials.userToken != null)
			{
				requestInfo.AddField("userToken", currentUserCredentials.userToken);
			}
			requestInfo.AddField("clientVersion", Configurations.currentGameVersion.ToString());
			requestInfo.AddField("minorClientVersion", Configurations.minorGameVersion.ToString());

			return requestInfo;
		}
		public void ProcessMetaResponse(MetaGameNetworkResponse networkResponse)
		{
			// A missing or zero serverTime leaves the clock alone and lets the local estimate keep
			// running.
			if (networkResponse.serverTime > 0)
			{
				ServerTime = networkResponse.serverTime;
				this.estimatedServerTimeDelta = 0f;
			}
			// The token and firebaseToken handling below also runs only when the reply includes a
			// user state.
			if (networkResponse.userState != null)
			{
				// Set User State
				UserState userState = null;
				// A partial scope copies only the listed fields from the reply's state onto the
				// object returned by GetUserState. The list is the scope's configured fields plus
				// the base fields. Other fields keep their local values.
				if (networkResponse.userStateScope != UserStateScope.Full)
				{
					Type userStateType = typeof(UserState);
					userState = MainUser.Instance.GetUserState();
					var fieldNames = Configurations.general.userStateScopes[networkResponse.userStateScope].Concat(Configurations.general.userStateBaseFields).ToArray();

					foreach (var name in fieldNames)
					{
						// Type.GetField(string) finds only public fields, so a configured name
						// that is a property, is non-public or does not exist is skipped without
						// error.
						var field = userStateType.GetField(name);
						if (field != null)
						{
							field.SetValue(userState, field.GetValue(networkResponse.userState));
						}
					}
				}
				else
				{
					userState = networkResponse.userState;
				}

				if (networkResponse.responseData["userToken"] != null)
				{
					string userToken = (string)networkResponse.responseData["userToken"];
					Debug.Log("settings user token");
					// The token is stored under the userId of the merged state. In a partial
					// update that userId comes from the local state unless userId is one of the
					// copied fields.
					RemoteUserCredentials.WriteToLocalStorage(userState.userId, userToken);
				}
				if (networkResponse.responseData["firebaseToken"] != null)
				{
					Singleton<services.FirebaseClient>.Instance.token = networkResponse.responseData["firebaseToken"].ToString();
				}

				// Runs after the token is saved, so any code triggered by the new state already
				// sees the updated credentials.
				MainUser.Instance.SetUserState(userState);
			}
		}

		/// <summary>
		/// Sends immediately whether or not a queued request is in flight. BestHTTP calls
		/// OnRequestFinished for this request when it ends.
		/// </summary>
		private void SendRequest(MetaGameNetworkRequestInfo requestInfo, bool disableRetry = true)
		{
			try
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();

				// The full URL is serverAddress followed directly by the endpoint. For example, a
				// base ending in "/" plus "user/reduce_stars" forms the path.
				HTTPRequest requestWithBody = new HTTPRequest(
					new Uri(serverAddress + requestInfo.endPoint),
					HTTPMethods.Post,
					this.OnRequestFinished
				);

				// Add regular fields
				foreach (var x in requestInfo.fields)
				{
					// Each field is added to the POST body. The matching log entry shows sensitive
					// keys as *hidden*, without changing what is sent.
					requestWithBody.AddField(x.Key, x.Value);
					builder.AppendFormat("{0}={1} ", x.Key, sensitiveFields.Contains(x.Key) ? "*hidden*" : x.Value);
				}

				// Add binary fields
				foreach (var x in requestInfo.binaryFields)
				{
					// The key is also passed as the file name of the binary part.
					requestWithBody.AddBinaryData(x.Key, x.Value, x.Key);
					builder.AppendFormat("{0}=*binary* ", x.Key);
				}
				// The request info rides on the HTTP request so OnRequestFinished can recover its
				// endpoint, callback and queue identity.
				requestWithBody.Tag = requestInfo;
				// Every call in this class uses the default of true, so a failed request is
				// reported once and not resent.
				requestWithBody.DisableRetry = disableRetry; //This is to avoid retry if request fails

				Debug.Log(string.Format("{0} Sending request: {1} {2}",
					Time.time,
					requestInfo.endPoint,
					builder.ToString())
				);

				// Updated just before Send, so the timestamp reflects the latest send attempt.
				lastRequestTimestamp = Time.realtimeSinceStartup;
				requestWithBody.Send();
			}
			catch (Exception e)
			{
				// The rethrown exception names the endpoint and the request's creation time and
				// keeps the original as its inner exception.
				string message = String.Format("SendRequest Exception: {0} —\u00A0{1}",
					requestInfo.endPoint,
					requestInfo.timestamp);

				throw new Exception(message, e);
			}
		}

		/// <summary>
		/// Only adds to the queue; Update performs the send on a later frame.
		/// </summary>
		void EnqueueRequest(MetaGameNetworkRequestInfo requestInfo)
		{
			Debug.Log("ENQUEUE REQUEST");
			queuedRequests.Enqueue(requestInfo);
		}

		public MetaGameNetworkResponse DeserializeResponse(string responseJson)
		{
			MetaGameNetworkResponse responseObject;
			try
			{
				// CustomJsonResolver controls how the JSON is mapped onto MetaGameNetworkResponse.
				responseObject = JsonConvert.DeserializeObject<MetaGameNetworkResponse>(responseJson, new JsonSerializerSettings { ContractResolver = new CustomJsonResolver() });
			}
			catch (System.Exception exception)
			{
				// Logs the raw body that failed to parse, then rethrows. When this happens inside
				// OnRequestFinished, that request's callback is never called.
				Debug.LogError("Failed to deserialize json response: " + responseJson);
				throw exception;
			}
			return responseObject;
		}
		/// <summary>
		/// Handles every reply for requests sent through SendRequest. A non-null response is
		/// deserialized and processed before the callback runs. A null response produces a
		/// synthetic failure with "connection_failure" so the callback still learns of the outcome.
		/// </summary>
		public void OnRequestFinished(HTTPRequest request, HTTPResponse response)
		{
			if (response != null)
			{
				MetaGameNetworkRequestInfo requestInfo = (MetaGameNetworkRequestInfo)request.Tag;
				// Compared by reference, so only the queued request now in flight unblocks the
				// queue; replies to direct sends leave pendingRequest unchanged.
				if (requestInfo == pendingRequest)
				{
					pendingRequest = null;
				}

				MetaGameNetworkResponse resp = this.DeserializeResponse(response.DataAsText);

				bool allowResponseProcess = true;

				Debug.Log("Response received for " + requestInfo.endPoint);

                // The reboot is scheduled only when both the local and the server checksum are
                // known and they differ. Replies without a checksum never trigger it.
                if (resp.responseData["configChecksum"] != null && AppManager.Instance != null && controls.Configurations.checksum != null &&
                    controls.Configurations.checksum != resp.responseData["configChecksum"].Value<string>())
				{
					AppManager.Instance.ScheduleReboot();
				}

				// Runs before the failure check, so a reply marked unsuccessful can still update
				// server time and the user state.
				this.ProcessMetaResponse(resp);

				if (!resp.isSuccessful)
				{
					Debug.Log("Request " + requestInfo.endPoint + " failed! " + resp.failureReason);
				}

				if (allowResponseProcess && requestInfo.gameCallback != null)
				{
					// An exception thrown by game code in the callback is recorded to Crashlytics
					// and logged, so it does not escape into the HTTP library.
					try
					{
						requestInfo.gameCallback(resp);
					}
					catch (System.Exception exception)
					{
						Crashlytics.RecordCustomException("MetaGameServerManager", "Error while executing the OnRequestFinished callback", exception.StackTrace);
						Debug.LogException(exception);
					}
				}
			} else {

				// The queue is unblocked here as well, so a lost connection on a queued request
				// does not stall the requests behind it.
				MetaGameNetworkRequestInfo requestInfo = (MetaGameNetworkRequestInfo)request.Tag;
				if (requestInfo == pendingRequest)
				{
					pendingRequest = null;
				}
				Debug.LogError("Null response from server " + requestInfo.endPoint);
				MetaGameNetworkResponse errorResp = new MetaGameNetworkResponse();
				errorResp.isSuccessful = false;
				errorResp.failureReason = "connection_failure";
				// Unlike the success path, this callback call is not wrapped in a try/catch.
				if (requestInfo.gameCallback != null)
				{
					requestInfo.gameCallback(errorResp);
				}
			}
		}

		/// <summary>
		/// Converts the current ServerTime to the UTC calendar day. For example, 90000.9 floors to
		/// 90000 seconds, one day and one hour after the epoch, and the time of day is then dropped
		/// to give midnight of the epoch's next day.
		/// </summary>
		public static DateTime GetServerToday()
		{
			var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			// Math.Floor drops the fractional second before the text is parsed into a whole number
			// of seconds.
			var time = long.Parse(Math.Floor(Singleton<MetaGameServerManager>.Instance.ServerTime).ToString());
			dateTime = dateTime.AddSeconds(time);
			return dateTime.Date;
		}
	}
}
