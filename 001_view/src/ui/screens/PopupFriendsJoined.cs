/*
 * Announces friends who have started playing and pays out a coin reward. Init clones a template
 * avatar for each friend id, builds a name list for the title, and labels the collect button with
 * the reward. It also logs one analytics event per invited user id to three services. Clicking
 * sends a delete request for the pending message, and the response always closes the popup,
 * emitting coin particles to the top bar on success. The top bar's coin auto-update is held off
 * until the first particle arrives or the request fails.
 */
using DG.Tweening;

using Facebook.Unity;

using System;
using System.Collections.Generic;

using controls;

using Match3Engine.Models;

using network;

using services;

using UnityEngine;
using UnityEngine.UI;

using utils.facebook;

using view.effects;

namespace ui.screens
{
	public class PopupFriendsJoined : PopupItem
	{
		private PendingFriendsJoinedMessage message;
		private Button collectButton;

		public PopupFriendsJoined()
		{
		}

		private void Awake()
		{
			isExitBackdrop = false;
			collectButton = content.Find("CollectButton").GetComponent<Button>();
		}

		public void Init(PendingFriendsJoinedMessage message)
		{
			this.message = message;

			Transform avatarContainer = content.Find("Avatars");
			Transform avatarOrig = avatarContainer.Find("FriendAvatar");

			foreach (string friendFbUserId in message.friendFbUserIds)
			{
				// The template is cloned once per id, and each clone's z position is forced to 0.
				GameObject avatarObj = UnityEngine.Object.Instantiate(avatarOrig.gameObject);
				string avatarUrl = FacebookUser.GetPicURLFromID(friendFbUserId);

				avatarObj.transform.SetParent(avatarContainer);
				avatarObj.transform.localScale = Vector3.one * 1.1f;
				avatarObj.transform.position = new Vector3(avatarObj.transform.position.x, avatarObj.transform.position.y, 0f);

				if (!string.IsNullOrEmpty(avatarUrl))
				{
					avatarObj.GetComponentInChildren<utils.ImageLoader>().LoadImage(avatarUrl, false);
				}
			}

			// The template is removed right after the loop so it does not appear as an extra
			// avatar beside the clones.
			UnityEngine.Object.DestroyImmediate(avatarOrig.gameObject);

			// Names are joined with commas and an ampersand before the last: [A] gives "A", [A, B]
			// gives "A & B", [A, B, C] gives "A, B & C". At least one name is required because
			// index 0 is read unconditionally.
			string names = message.friendNames[0];

			if (message.friendNames.Count > 1)
			{
				for (int i = 1; i < message.friendNames.Count - 1; i++)
				{
					names = names + ", " + message.friendNames[i];
				}

				names = names + " & " + message.friendNames[message.friendNames.Count - 1];
			}

			content.Find("Title").GetComponent<TMPro.TMP_Text>().text = string.Format("{0} started playing!", names);
			collectButton.GetComponentInChildren<TMPro.TMP_Text>().text = string.Format("Collect\n<sprite name=coins> {0}", message.coinReward);
			collectButton.onClick.AddListener(OnCollectClicked);

			if (message.invitedUserIds != null)
			{
				foreach (string userId in message.invitedUserIds)
				{
					FB.LogAppEvent("invited_friend_joined", 1, new Dictionary<string, object>() { { "friend_uuid", userId } });
					AppsFlyer.trackRichEvent("invited_friend_joined", new Dictionary<string, string>() { { "friend_uuid", userId } });
					FirebaseWrapper.LogEvent("invited_friend_joined", "friend_uuid", userId);
				}
			}
		}

		private void OnCollectClicked()
		{
			// The flags are held off on every click because this reward is always coins.
			AppManager.Flow.topBar.AutoUpdateCoins = false;
			AppManager.Flow.topBar.ignoreEnableAutoUpdate = true;

			collectButton.interactable = false;
			MetaGameServerManager.Instance.DeletePendingServerMessage(message.id, OnServerResponse);
		}

		private void OnServerResponse(MetaGameNetworkResponse response)
		{
			// Re-enabled on both outcomes, though the popup closes right after.
			collectButton.interactable = true;

			if (response.isSuccessful)
			{
				EmitterParams emitterParams = new EmitterParams()
				{
					minDuration = 1.2f,
					maxDuration = 1.4f,
					amount = 10,
					spread = 1.4f,
					firstParticleReachedTarget = () =>
					{
						AppManager.Flow.topBar.AutoUpdateCoins = true;
						AppManager.Flow.topBar.ignoreEnableAutoUpdate = false;
						AppManager.Flow.topBar.UpdateInfo(true);
					}
				};

				OnScreenEffects.EmitParticlesCluster(utils.PrefabTypes.Effects.CoinParticle, content.Find("CollectButton").position, AppManager.Flow.topBar.GetCoinIconTransform().position, emitterParams);
			}
			else
			{
				AppManager.Flow.topBar.AutoUpdateCoins = true;
				AppManager.Flow.topBar.ignoreEnableAutoUpdate = false;
			}

			// Runs on success and failure alike, so a failed claim also closes the popup.
			BackClicked();
		}
	}
}
