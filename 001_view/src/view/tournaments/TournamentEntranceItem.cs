/*
 * Drives one tournament card on the Home screen. Init stores the model and entry callback and
 * caches the entry button and the optional trophy-lock label. SetState then repaints the card from
 * the model and the current user state: it picks skins by matching child names to the tournament
 * id, fills chests and coins through SetPrizes, and gates entry on the user's trophies. Init must
 * run before SetState, which reads the cached button and model. Clicking enter passes the model,
 * and whether an Epic ticket covers entry, to the callback.
 */
using System;
using Match3Engine.Data;
using Match3Engine.Models;
using controls;
using utils;
using UnityEngine;
using UnityEngine.UI;

namespace view.tournaments
{
    /// <summary>
    /// A UI element inside the Home screen used to represent a Tournament.
    /// The Tournament can be entered when this screen is clicked.
    /// </summary>
    public class TournamentEntranceItem : MonoBehaviour
    {
        protected Button entryButton;
        public TournamentEventModel tournamentModel;

        protected Action<TournamentEventModel, bool> onEnterCallback;
        protected Transform trophyLock;

        public virtual void Init(TournamentEventModel tournamentModel, Action<TournamentEventModel, bool> onEnterCallback)
        {
            this.tournamentModel = tournamentModel;
            this.onEnterCallback = onEnterCallback;
            // A child named Button must exist, because GetComponent is called on the Find result
            // without a check, while TrophyLock is optional and is null-checked wherever it is
            // used.
            entryButton = transform.Find("Button").GetComponent<Button>();
            trophyLock = transform.Find("TrophyLock");
            if (trophyLock != null)
            {
                trophyLock.GetComponent<TMPro.TMP_Text>().text = $"This tournament requires <sprite name=trophy> {tournamentModel.minTrophies}";
            }
        }

        public virtual void SetState()
        {
            // Activates the proper skin based on the tournament ID
            var bg = transform.Find("BG");
            // Removes every occurrence of "32" from the id's string form to get the skin name, so
            // an id rendering as X32 selects the child named X; skins for ids that differ only by
            // that substring collapse to one name.
            var bgName = tournamentModel.id.ToString().Replace("32", string.Empty);
            for (var i = 0; i < bg.childCount; i++)
            {
                var obj = bg.GetChild(i).gameObject;
                // Only children whose name equals the skin name stay active; if none match, every
                // child of BG is hidden.
                obj.SetActive(obj.name == bgName);
            }

            // Activates the proper skin based on the tournament ID
            var logos = transform.Find("Logos");
            for (var i = 0; i < logos.childCount; i++)
            {
                var obj = logos.GetChild(i).gameObject;
                obj.SetActive(obj.name == bgName);
            }

            // Enables a bg and number of players
            var playerCount = transform.Find("PlayerCountBg");
            for (var i = 0; i < playerCount.childCount; i++)
            {
                var obj = playerCount.GetChild(i).gameObject;
                // The Text child stays on next to the matching skin, so the player count shows
                // whichever skin is chosen.
                obj.SetActive(obj.name == bgName || obj.name == "Text");
            }
            // Tournaments of 32 or more players show the badge at full scale; a 16-player one is
            // shrunk to 0.85.
            playerCount.localScale = Vector3.one * (tournamentModel.size >= 32 ? 1f : 0.85f);
            playerCount.GetComponentInChildren<TMPro.TMP_Text>().text = $"<size=92>{tournamentModel.size}</size> PLAYERS";

            SetPrizes();

            transform.Find("RulesText").GetComponent<TMPro.TMP_Text>().text = tournamentModel.description;

            // Clearing first keeps repeated SetState calls from stacking duplicate OnEnterClicked
            // handlers.
            entryButton.onClick.RemoveAllListeners();
            entryButton.onClick.AddListener(OnEnterClicked);
            // Button and lock are complementary: with minTrophies 100, a user with 100 trophies
            // sees the button and one with 99 sees the lock.
            entryButton.gameObject.SetActive(tournamentModel.minTrophies <= MainUser.Instance.GetUserState().trophies);
            if (trophyLock != null)
            {
                trophyLock.gameObject.SetActive(tournamentModel.minTrophies > MainUser.Instance.GetUserState().trophies);
            }

            var freeEntry = HasFreeTicket();
            var enterButtonFreeEntry = entryButton.transform.Find("FreeEntry");
            var enterButtonEnterText = entryButton.transform.Find("EnterText");

            enterButtonFreeEntry.gameObject.SetActive(freeEntry);
            enterButtonEnterText.gameObject.SetActive(!freeEntry);
            if (freeEntry)
            {
                enterButtonFreeEntry.gameObject.SetActive(true);
                // With one ticket the label reads "1 ticket left"; with 3 it reads "3 tickets
                // left".
                var ticketCount = MainUser.Instance.GetTournamentTickets(RarityTier.Epic);
                enterButtonFreeEntry.Find("FreeEntry").GetComponent<TMPro.TMP_Text>().text = $"PLAY FREE\n<size=34>{ticketCount} ticket{(ticketCount > 1 ? "s" : string.Empty)} left";
            }
            else if (tournamentModel.costBooster)
            {
                // Booster-cost tournaments show plain PLAY; all others append the coin entry
                // price.
                enterButtonEnterText.GetComponentInChildren<TMPro.TMP_Text>().text = "PLAY";
            }
            else
            {
                enterButtonEnterText.GetComponentInChildren<TMPro.TMP_Text>().text = "PLAY\n<sprite name=coins>" + tournamentModel.coinEntryPrice.ToString();
            }
        }

        protected void SetPrizes()
        {
            var trophy = transform.Find("Trophy");
            // The trophy is built only while the holder is empty, so later SetPrizes calls keep
            // the existing one.
            if (trophy.childCount == 0)
            {
                SpecialEventTrophy.CreateTrophy(tournamentModel.prizes.cupType, transform.Find("Trophy"));
            }
            // Sets the initial chest object to be invisible
            var prizes = transform.Find("Prizes");
            // Hiding slot 1 first keeps it off when the chest list is null or empty; the loop
            // turns slots back on for each chest present.
            prizes.Find("RewardChest1").gameObject.SetActive(false);
            // Set the chests
            if (tournamentModel.prizes.chests != null)
            {
                for (int i = 0; i < tournamentModel.prizes.chests.Count; i++)
                {
                    var chestTier = tournamentModel.prizes.chests[i];
                    // Chest i fills slot RewardChest(i+1), so the card must hold one slot per
                    // chest in the list.
                    var prizesChests = transform.Find("Prizes/RewardChest" + (i + 1));
                    prizesChests.gameObject.SetActive(true);
                    ChestImageIcons imageIcon;
                    // The icon is instantiated only on the first fill and reused after that; Epic
                    // chests are scaled to 1.15.
                    if (prizesChests.GetComponentInChildren<ChestImageIcons>() == null)
                    {
                        imageIcon = PrefabManager.InstantiatePrefab<ChestImageIcons>(PrefabTypes.Chest.ChestImageIcons);
                        imageIcon.transform.SetParent(prizesChests);
                        imageIcon.transform.localScale = Vector3.one * (chestTier == ChestTier.Epic ? 1.15f : 1f);
                        imageIcon.transform.localPosition = Vector3.zero;
                    }
                    else
                    {
                        imageIcon = prizesChests.GetComponentInChildren<ChestImageIcons>();
                    }
                    prizesChests.GetComponent<Button>().onClick.RemoveAllListeners();
                    // prizesChests and chestTier are declared inside the loop, so each listener
                    // captures its own slot and tier.
                    prizesChests.GetComponent<Button>().onClick.AddListener(() => { OnChestInfoClicked(prizesChests, chestTier); });
                    imageIcon.DisplayChest(chestTier);
                }
            }
            // Set the coins
            var coins = transform.Find("Prizes/Coins");
            // A coin prize of zero hides the coin row entirely.
            if (tournamentModel.prizes.coins == 0)
            {
                coins.gameObject.SetActive(false);
            }
            else
            {
                coins.gameObject.SetActive(true);
                coins.GetComponentInChildren<TMPro.TMP_Text>().text = $"<sprite name=coin>{tournamentModel.prizes.coins}";
            }
        }

        /// <summary>
        /// Call the tournament entry
        /// </summary>
        public virtual void OnEnterClicked()
        {
            // The free-ticket flag is evaluated at click time, not when the card was last drawn.
            onEnterCallback(this.tournamentModel, HasFreeTicket());
        }

        /// <summary>
        /// Whether the user has a Free Ticket for this tournament
        /// </summary>
        protected bool HasFreeTicket()
        {
            // Only Epic-type tournaments can use tickets, and they draw on the Epic ticket count.
            return tournamentModel.type == TournamentType.Epic &&
                MainUser.Instance.GetTournamentTickets(RarityTier.Epic) >= 1;
        }

        private void OnUserStateChanged(UserState oldState, UserState newState)
        {
            // Repaints the whole card so trophy gating and ticket counts follow the new user
            // state.
            SetState();
        }

        private void OnChestInfoClicked(Transform chest, ChestTier chestTier)
        {
            // Nothing happens when the slot has no ChestTooltip or the tier has no configured
            // model.
            var chestTooltip = chest.GetComponentInChildren<ChestTooltip>();
            if (chestTooltip != null)
            {
                var chestTierModel = Configurations.GetChestTierModel(chestTier);
                if (chestTierModel != null)
                {
                    chestTooltip.ShowTooltip(chestTierModel);
                }
            }
        }
    }
}
