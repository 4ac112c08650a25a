/*
 * Builds the team header on the team screen. It shows the team's icon, name, trophies and online
 * count, an invite button, and a team-chest section that is either a progress gauge with claim and
 * status panels or a cooldown panel. Awake caches the chest sections, wires the buttons and
 * subscribes to two Countdown components. Init then reads the team from MainUser's state and fills
 * everything in. When either countdown completes, Init runs again so the header switches sections
 * without outside help. Invite shares a link directly for open teams, and for closed teams first
 * requests an invite code from the server.
 */
using System;
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using services;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;
using view.chests;
using controls;
using TMPro;

namespace view.teams
{
    public class TeamTitleItem : MonoBehaviour
    {
        /// <summary>
        /// Composite format whose placeholder 0 takes the user id and placeholder 1 takes the team
        /// id; Invite may append an invite-code parameter to the result.
        /// </summary>
        private static string INVITE_LINK_FORMAT =
            "https://invite.example/share?fid={0}&tid={1}";

        /// <summary>
        /// Nothing shown clears this flag, so Init sets the gauge fill directly instead of tweening
        /// it.
        /// </summary>
        private bool isFirstSetView = true;

        /// <summary>
        /// Set only by Init; Invite, ShouldShowChestSection and the info popup all read it, so they
        /// assume Init has found a team first.
        /// </summary>
        private TeamModel team;
        public Action AfterInit;

        private UnityEngine.Transform teamChestSection;
        private UnityEngine.Transform teamChestSectionCooldown;
        private TMP_Text chestTimeLeftText;
        private TMP_Text chestCooldownTimeLeftText;
        /// <summary>
        /// Index of the first tier in team.chestStarsPerLevel that is still above the current star
        /// count. Init computes it, and the countdown text and the chest tooltip read it.
        /// </summary>
        private int chestLevel;

        /// <summary>
        /// These expression-bodied properties call transform.Find on every access instead of
        /// caching the result, so a renamed child path fails only when the property is used.
        /// </summary>
        private Image background => transform.Find("BG").GetComponent<Image>();

        private Image iconImage => transform.Find("Image/IconImage").GetComponent<Image>();
        private TMP_Text nameText => transform.Find("NameText").GetComponent<TMP_Text>();
        private TMP_Text trophiesText => transform.Find("Trophies/Text").GetComponent<TMP_Text>();
        private TMP_Text onlineText => transform.Find("Online/Text").GetComponent<TMP_Text>();
        private Button inviteButton => transform.Find("InviteButton").GetComponent<Button>();
        private Button infoButton => transform.Find("InfoButton").GetComponent<Button>();
        
        private TextMeshProUGUI countText => transform.Find("TeamChestSection/Gauge/Text").GetComponent<TextMeshProUGUI>();
        private Image barFill => transform.Find("TeamChestSection/Gauge/Fill").GetComponent<Image>();
        private Transform processing => transform.Find("TeamChestSection/Processing");

        private TMP_Text processingText => processing.Find("Text").GetComponent<TMP_Text>();

        private Transform claim => transform.Find("TeamChestSection/Claim");
        private Countdown teamChestTimeLeftCountdown => teamChestSection.GetComponent<Countdown>();
        private Countdown teamChestCooldownCountdown;

        /// <summary>
        /// The two section transforms and the cooldown Countdown are cached here because the
        /// handlers subscribed below and Init depend on them. The subscriptions happen once per
        /// component, not once per Init call.
        /// </summary>
        private void Awake()
        {
            teamChestSection = transform.Find("TeamChestSection");
            chestTimeLeftText = teamChestSection.Find("Time").GetComponent<TMP_Text>();
            
            teamChestSectionCooldown = transform.Find("TeamChestSectionCooldown");
            teamChestCooldownCountdown = teamChestSectionCooldown.GetComponent<Countdown>();
            chestCooldownTimeLeftText = teamChestSectionCooldown.Find("Time").GetComponent<TMP_Text>();

            inviteButton.onClick.AddListener(Invite);
            infoButton.onClick.AddListener(() =>
            {
                AppManager.Flow.GoToPlace(AppPlace.PopupTeamInfo).GetComponent<PopupTeamInfo>().Init(team);
            });
            
            teamChestTimeLeftCountdown.onCountdownUpdate += OnChestTimeCountdownUpdate;
            teamChestTimeLeftCountdown.onCountdownComplete += OnChestTimeCountdownComplete;
            teamChestCooldownCountdown.onCountdownUpdate += OnChestCooldownCountdownUpdate;
            teamChestCooldownCountdown.onCountdownComplete += OnChestCooldownCountdownComplete;

            claim.GetComponent<Button>().onClick.AddListener(ClaimTeamChest);
            // Passing true lets GetComponentInChildren find a tooltip that starts inactive.
            chestTooltip = GetComponentInChildren<ChestTooltip>(true);
        }

        public void Init()
        {
            // With no team the method returns before SetActive(true), so the header keeps whatever
            // active state it had.
            if (MainUser.Instance.GetUserState().team == null)
            {
                return;
            }

            gameObject.SetActive(true);
            team = MainUser.Instance.GetUserState().team;
            if (!string.IsNullOrEmpty(team.icon))
            {
                iconImage.sprite = SharedSpritesMap.GetTeamIconSprite(team.icon);
            }
            nameText.text = team.name;
            trophiesText.text = team.trophies.AddCommasToNumber();
            // Max keeps the denominator from dropping below the online count: 5 online with 4
            // members shows "ONLINE 5/5".
            onlineText.text = $"ONLINE {team.onlineUsers}/{Mathf.Max(team.onlineUsers, team.memberCount)}";

            // Only show Invite when I am the leader or when the team is open
            inviteButton.gameObject.SetActive(team.isOpen || MainUser.Instance.GetUserState().teamEntry.role > EntryRoles.Member);

            // The gauge section shows when the cooldown has passed or a team chest is waiting to
            // be claimed. Otherwise the cooldown section shows.
            if (this.ShouldShowChestSection())
            {
                //resize div
                var bgRT = this.background.GetComponent<RectTransform>();
                bgRT.offsetMin = new Vector2(bgRT.offsetMin.x, -230);
                
                teamChestSection.gameObject.SetActive(true);
                chestTimeLeftText.text = string.Empty;
                //calculate next chest range, gauge and icon
                int chestCurrent = team.currentChestCounter;

                //get next chest tier
                int chestTotal = 0;
                chestLevel = 0;
                // Walks the ascending thresholds. With tiers [10,25,50] and 30 stars, the loop
                // skips 10 and 25 and stops at 50, giving chestLevel 2 and chestTotal 50.
                foreach(var tier in team.chestStarsPerLevel)
                {
                    if (chestCurrent < tier)
                    {
                        chestTotal = tier;
                        break;
                    }
                    chestLevel++;
                }

                // Passed every threshold: chestLevel equals the tier count and the target falls
                // back to the last threshold.
                if(chestTotal == 0){
                    chestTotal = team.chestStarsPerLevel.Last();
                }

                int chestProgressTarget = 0;
                // The gauge runs from the previous threshold to the next one. With tiers
                // [10,25,50] and 30 stars, the base is 25, so the bar reads 5/25 (0.2). Past the
                // top, for example at 60 stars, the base is the second-to-last threshold, 25. The
                // target becomes 50-25=25 and the count is clamped to 25, so the bar is full. At
                // level 0 the base stays 0.
                if(chestLevel > 0 && team.chestStarsPerLevel.Count > 1){                    
                    if (chestLevel == team.chestStarsPerLevel.Count)
                    {
                        chestProgressTarget = team.chestStarsPerLevel[chestLevel - 2];
                    }
                    else
                    {
                        chestProgressTarget = team.chestStarsPerLevel[chestLevel - 1];
                    }
                }

                //update progress bar
                chestCurrent -= chestProgressTarget;
                chestTotal -= chestProgressTarget;
                if(chestCurrent > chestTotal){
                    chestCurrent = chestTotal;
                }
                // No guard for a zero chestTotal, which happens when two thresholds are equal.
                float percentage = (float)chestCurrent / chestTotal;
                if (isFirstSetView || !gameObject.activeInHierarchy)
                {
                    barFill.fillAmount = percentage;
                }
                else
                {
                    // Animates the fill over 0.4 seconds with a DOTween tween.
                    barFill.DOFillAmount(percentage, 0.4f);
                }

                // Picks the prize tier for this level and falls back to the last configured prize
                // when the prize list is shorter than the tier list.
                ChestTier chestTier = controls.Configurations.general.teamChestTierPrizes.Count > chestLevel 
                    ? controls.Configurations.general.teamChestTierPrizes[chestLevel] 
                    : controls.Configurations.general.teamChestTierPrizes.Last();
                string chestType = controls.Configurations.GetChestTierModel(chestTier).rarityTier[0].ToString();
                countText.text = string.Format("<sprite name=star> {0}/{1}", chestCurrent, chestTotal);
                // The "to … Box" suffix is left off once every threshold has been passed.
                if (chestLevel < team.chestStarsPerLevel.Count)
                {
                    countText.text += " to " + chestType + " Box";
                }

                Transform chestIconsPlace = transform.Find("TeamChestSection/ChestIconsPlace");
                ChestImageIcons chestImage;

                // The chest icon prefab is created only on the first Init. Later calls reuse child
                // 0.
                if (chestIconsPlace.childCount == 0)
                {
                    chestImage = PrefabManager.InstantiatePrefab<ChestImageIcons>(PrefabTypes.Chest.ChestImageIcons);
                    chestImage.transform.SetParent(chestIconsPlace);
                    chestImage.transform.localScale = Vector3.one;
                    chestImage.transform.localPosition = Vector3.zero;
                }
                else
                {
                    chestImage = chestIconsPlace.GetChild(0).GetComponent<ChestImageIcons>();
                }

                chestImage.DisplayChest(chestTier);
                var chestIconsButton = chestIconsPlace.GetComponent<Button>();
                if (chestIconsButton != null)
                {
                    chestIconsButton.onClick.AddListener(OnChestInfoClicked);
                }
                
                UnclaimedChestData ucd = ClaimableTeamChest();
                // The chest end time has passed but the server has not yet delivered a claimable
                // team chest.
                bool almostAvailable = team.currentChestEndTime <= MetaGameServerManager.Instance.EstimatedServerTime && ucd == null;

                // Status panels are chosen in priority order. "Box already started" shows for a
                // member not taking part with nothing to claim. "Preparing Box..." shows when the
                // chest is due but absent. "Invite more friends" shows when the chest is inactive
                // and the team has fewer members than the configured minimum. Otherwise the panel
                // is hidden.
                if(ucd == null && !MainUser.Instance.GetUserState().teamEntry.isParticipatingInTeamChest){
                    processing.gameObject.SetActive(true);
                    processingText.text = "Box already started";
                }else if(almostAvailable){
                    //show processing and dont even try to claim it, wait knowing that the chest should arrive real soon
                    processing.gameObject.SetActive(true);
                    processingText.text = "Preparing Box...";
                }else if(!team.currentChestActivated && team.memberCount < Configurations.general.minimumMembersToEnableTeamChest){
                    processing.gameObject.SetActive(true);
                    processingText.text = "Invite more friends to enable the team box";
                }else{
                    processing.gameObject.SetActive(false);
                }

                claim.gameObject.SetActive(ucd != null);

                // Shows only the claim icon whose GameObject name matches the tier's string form.
                if(ucd != null){
                    Transform icons = claim.Find("ChestIcons");
                    for (int i = 0; i < icons.childCount; i++)
                    {
                        GameObject icon = icons.GetChild(i).gameObject;
                        icon.SetActive(icon.name == ucd.tier.ToString());
                    }
                }

                teamChestSectionCooldown.gameObject.SetActive(false);
            }
            else
            {
                var bgRT = this.background.GetComponent<RectTransform>();
                bgRT.offsetMin = new Vector2(bgRT.offsetMin.x, -145); 
                
                teamChestSection.gameObject.SetActive(false);
                teamChestSectionCooldown.gameObject.SetActive(true);
            }

            // Both countdowns are started or stopped whichever section is visible. On completion,
            // each one re-runs Init, which is how the header moves between the cooldown and gauge
            // sections.
            int currentChestTimeLeftInSeconds = team.currentChestEndTime - MetaGameServerManager.Instance.EstimatedServerTime;
            if (currentChestTimeLeftInSeconds > 0)
            {
                teamChestTimeLeftCountdown.StartCountdown(team.currentChestEndTime, true);
            }
            else
            {
                teamChestTimeLeftCountdown.StopCounting();
            }
            int nextTeamChestTimeLeftInSeconds = team.nextChestTime - MetaGameServerManager.Instance.EstimatedServerTime;
            if (nextTeamChestTimeLeftInSeconds > 0)
            {
                teamChestCooldownCountdown.StartCountdown(team.nextChestTime, true);
            }
            else
            {
                teamChestCooldownCountdown.StopCounting();
            }
            
            AfterInit?.Invoke();
        }

        public void Invite()
        {
            // The link is built up front but used only in the closed-team branch. The open-team
            // branch opens the in-app invite popup instead.
            string link = string.Format(INVITE_LINK_FORMAT, MainUser.Instance.GetUserState().userId, team.teamId);
            // If team is open, no need to request for team invite code
            if (team.isOpen)
            {
                PopupInviteFriends.ShowInvitePopup(team.teamId);
            }
            else
            {
                // Disabled until the server callback returns, to block repeated code requests. The
                // link is shared even if the request fails, just without the code.
                inviteButton.interactable = false;
                MetaGameServerManager.Instance.GenerateTeamInviteCode(r =>
                {
                    if (r.isSuccessful && r.responseData["inviteCode"] != null)
                    {
                        link += "&tic=" + r.responseData["inviteCode"].ToString();
                    }

                    NativeShare.Instance.Share(Configurations.general.teamInviteShareText, url: link);
                    MetaGameServerManager.Instance.ReportEvent("friend_share");
                    inviteButton.interactable = true;
                });
            }
        }

        public bool ShouldShowChestSection()
        {
            // A nextChestTime of 0 or less always hides the chest section, even when a team chest
            // is claimable.
            return team.nextChestTime > 0 && (team.nextChestTime <= MetaGameServerManager.Instance.EstimatedServerTime || ClaimableTeamChest() != null);
        }

        public int GetTitleHeight()
        {
            // Header height for the layout, using the same test that Init uses to pick a section.
            return ShouldShowChestSection() ? -530 : -440;
        }
        
        private UnclaimedChestData ClaimableTeamChest()
        {
            // Returns the first unclaimed chest whose source is the team, or null when there is
            // none.
            return MainUser.Instance.GetUserState().chests.FirstOrDefault(ucd => ucd.source == ChestSource.Team);
        }

        private void ClaimTeamChest()
        {
            UnclaimedChestData ucd = ClaimableTeamChest();
            if (ucd != null)
            {
                // The claim goes through the chest-opening view by chest id. This header refreshes
                // only when Init is called again.
                ChestOpenView.ClaimChest(ucd.id);
            }
        }

        private void OnChestTimeCountdownUpdate(int time, string timeText)
        {
            // At level 0 the timer reads as time left in the current chest. Once a tier has been
            // reached it reads as time until that box is obtained.
            if(chestLevel > 0){
                chestTimeLeftText.text = $"Get in {Helpers.SecondsToTimerString4(time)}";
            }else{
                chestTimeLeftText.text = $"{Helpers.SecondsToTimerString4(time)} left";
            }            
        }

        private void OnChestTimeCountdownComplete()
        {
            chestTimeLeftText.text = string.Empty;
            // Init runs again only while the header is visible in the hierarchy, so it is not
            // rebuilt while hidden.
            if(gameObject.activeInHierarchy){
                Init();
            }
        }

        private void OnChestCooldownCountdownUpdate(int time, string timeText)
        {
            chestCooldownTimeLeftText.text = $"Available again in {Helpers.SecondsToTimerString4(time)}";
        }

        private void OnChestCooldownCountdownComplete()
        {
            chestCooldownTimeLeftText.text = string.Empty;
            if (gameObject.activeInHierarchy)
            {
                Init();
            }
        }
        
        ChestTooltip chestTooltip;
        /// <summary>
        /// Uses the same level-to-prize selection as Init, so the tooltip describes the chest shown
        /// in the gauge.
        /// </summary>
        private void OnChestInfoClicked()
        {
            if (chestTooltip != null)
            {
                ChestTierModel chestTierModel =
                    Configurations.GetChestTierModel(Configurations.general.teamChestTierPrizes.Count > chestLevel
                        ? Configurations.general.teamChestTierPrizes[chestLevel]
                        : Configurations.general.teamChestTierPrizes.Last());
                if (chestTierModel != null)
                {
                    chestTooltip.ShowTooltip(chestTierModel);
                }
            }
        }
    }
}
