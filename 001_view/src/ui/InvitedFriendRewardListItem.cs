/*
 * Extends the friend row for a friend the user invited with a trophy-milestone reward track. After
 * base.Init the row reads the last rewarded trophy count, and SetRewardState picks the first
 * configured reward above it, then shows a progress gauge, an active Collect button or a Collected
 * state, plus the matching prize icon. ClaimReward asks the server for the reward, plays coin
 * particles or opens a card raffle for a booster, records the milestone on the FriendUserState,
 * and three seconds later runs SetRewardState again for the next milestone. The top bar's coin
 * auto-update is switched off during the claim and back on afterwards.
 */
using DG.Tweening;
using Match3Engine;
using Match3Engine.Data;
using controls;
using services;
using utils;
using network;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ui
{
    public class InvitedFriendRewardListItem : FriendRewardListItem
    {
        /// <summary>
        /// Reward currently shown; once all are collected it holds the last configured reward so
        /// the prize icon still has data.
        /// </summary>
        private FriendRewardModel nextReward;
        /// <summary>
        /// Trophy count at which the last reward was claimed; the progress bar is measured from
        /// this value.
        /// </summary>
        private int lastRewardTrophies;
        private Transform prizeContainer;
        private Transform gauge;
        private Image barFill;
        private TMP_Text barText;
        private Button claimBtn;

        public override void Init(FriendUserState friendUserState)
        {
            base.Init(friendUserState);

            lastRewardTrophies = friendUserState.lastRewardTrophies;
            prizeContainer = transform.Find("PrizeContainer");
            claimBtn = transform.Find("ClaimButton").GetComponent<Button>();
            gauge = transform.Find("Gauge");
            barFill = gauge.Find("Fill").GetComponent<Image>();
            barText = gauge.Find("TextCount").GetComponent<TMP_Text>();

            SetRewardState();
        }

        private void SetRewardState()
        {
            // Clears the Collect listener first, because SetRewardState runs again after each
            // claim and would otherwise stack handlers.
            claimBtn.onClick.RemoveAllListeners();
            // Takes the first configured reward whose threshold exceeds the last claimed one,
            // which picks the next milestone only if the list is sorted by trophies. E.g.
            // thresholds 10, 25, 50 with lastRewardTrophies 10 picks 25.
            nextReward = controls.Configurations.general.invitedFriendRewards.FirstOrDefault(fr => fr.trophies > lastRewardTrophies);

            // No later threshold, or a non-positive one, means every reward is collected; Last()
            // throws if the configured list is empty.
            if (nextReward == null || nextReward.trophies <= 0)
            {
                nextReward = controls.Configurations.general.invitedFriendRewards.Last();
                claimBtn.interactable = false;
                claimBtn.transform.GetComponentInChildren<TMP_Text>().text = "Collected";
                claimBtn.gameObject.SetActive(true);
                gauge.gameObject.SetActive(false);
                transform.Find("PrizeText").GetComponent<TMP_Text>().text = $"<color=yellow>Invited by you</color>\nAll Rewards Collected";
            }
            else
            {

                transform.Find("PrizeText").GetComponent<TMP_Text>().text = $"<color=yellow>Invited by you</color> - Your'll get a reward when they reach <sprite name=trophy>{nextReward.trophies}";

                // Progress is the share of the gap between the last claimed threshold and the
                // next: last 10, next 25 and 16 trophies gives (16-10)/(25-10) = 0.4. fillAmount
                // clamps to 0–1, so values past the threshold show a full bar.
                var progress = (float)(trophies - lastRewardTrophies) / (nextReward.trophies - lastRewardTrophies);
                barText.text = $"<sprite name=trophy>{trophies}/{nextReward.trophies}";
                barFill.fillAmount = progress;

                // Reaching the threshold swaps the gauge for an active Collect button wired to
                // ClaimReward.
                if (trophies >= nextReward.trophies)
                {
                    claimBtn.gameObject.SetActive(true);
                    gauge.gameObject.SetActive(false);
                    claimBtn.GetComponentInChildren<TMP_Text>().text = "Collect";
                    claimBtn.interactable = true;
                    claimBtn.onClick.AddListener(ClaimReward);
                }
                else
                {
                    claimBtn.gameObject.SetActive(false);
                    gauge.gameObject.SetActive(true);
                }
            }

            // Picks which prize-container child to show: a box maps to the child named after its
            // rarity tier plus "Booster", coins to "Coins" with the amount written in; any other
            // prize type leaves cText null and hides every child.
            string cText = null;
            if (nextReward.prizeData.prizeType == PrizeType.Box)
            {
                cText = $"{nextReward.prizeData.rarityTier}Booster";
            }
            else if (nextReward.prizeData.prizeType == PrizeType.Coins)
            {
                cText = "Coins";
                prizeContainer.Find(cText).GetComponentInChildren<TMP_Text>().text = nextReward.prizeData.coinAmount.ToString();
            }

            foreach (Transform child in prizeContainer)
            {
                child.gameObject.SetActive(child.name == cText);
            }
        }

        private void ClaimReward()
        {
            // Disabled at once so repeated taps cannot send a second claim while the request is
            // pending.
            claimBtn.interactable = false;
            // Pauses the top bar's automatic coin update; EmitCoins or the delayed call below
            // turns it back on.
            AppManager.Flow.topBar.AutoUpdateCoins = false;
            MetaGameServerManager.Instance.ClaimInvitedFriendReward(userId, (r) =>
            {
                // The response can arrive after the rewards popup has closed; the row is then left
                // as it is.
                if (!AppManager.Flow.IsInStack(AppPlace.PopupFriendsReward))
                {
                    return;
                }

                claimBtn.transform.GetComponentInChildren<TMP_Text>().text = "Collected";
                var claimedFriendRewardModel = r.responseData["friendRewardModel"].ToObject<FriendRewardModel>();

                if (nextReward.prizeData.prizeType == PrizeType.Coins)
                {
                    EmitCoins();
                }
                else if (nextReward.prizeData.prizeType == PrizeType.Box && claimedFriendRewardModel.prizeData.boosterType != SpecialAbilityType.None)
                {
                    PopupCardRaffle popup = AppManager.Flow.GoToPlace(AppPlace.PopupCardRaffle).GetComponent<PopupCardRaffle>();
                    popup.Init(new List<CardInfo>() { new CardInfo(claimedFriendRewardModel.prizeData) }, 0, "");
                    popup.onClaim = (CardInfo boosterCardInfo) =>
                    {
                        popup.Close();
                    };
                }

                // Updates the FriendUserState object passed to Init, so any other holder of it
                // sees the claimed milestone.
                friendUserState.lastRewardTrophies = nextReward.trophies;

                // After three seconds, if the rewards popup is still open, the local threshold
                // advances and the row is rebuilt for the next milestone.
                DOVirtual.DelayedCall(3f, () =>
                {
                    if (!AppManager.Flow.IsInStack(AppPlace.PopupFriendsReward))
                    {
                        return;
                    }

                    lastRewardTrophies = nextReward.trophies;
                    SetRewardState();
                    AppManager.Flow.topBar.AutoUpdateCoins = true;
                });
            });
        }

        public override void ResetPrefab()
        {
            base.ResetPrefab();

            if (claimBtn != null)
            {
                claimBtn.onClick.RemoveAllListeners();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (claimBtn != null)
            {
                claimBtn.onClick.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Flies ten coin particles from the prize icon to the top bar's coin icon; when the first
        /// one arrives, coin auto-update is restored and the top bar is refreshed.
        /// </summary>
        private void EmitCoins()
        {
            var emitterParams = new view.effects.EmitterParams()
            {
                minDuration = 1.2f,
                maxDuration = 1.4f,
                lifetime = 0.1f,
                enableSpinning = true,
                amount = 10,
                spread = 1.4f,
                firstParticleReachedTarget = () =>
                {
                    bool showInfo = true;
                                  
                    AppManager.Flow.topBar.AutoUpdateCoins = true;
                    AppManager.Flow.topBar.UpdateInfo(showInfo);
                }
            };


            view.effects.OnScreenEffects.EmitParticlesCluster(PrefabTypes.Effects.CoinParticle, prizeContainer.position, AppManager.Flow.topBar.GetCoinIconTransform().position, emitterParams);

        }
    }
}
