using System;
using System.Linq;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using TMPro;
using ui.abilities;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;

namespace view.tournaments
{
    public class PopupPickBoosterForTournament : PopupItem
    {
        private Transform boostersContainer;
        private Transform template;

        private void Awake()
        {
            appPlace = AppPlace.PopupPickBoosterForTournament;
            boostersContainer = content.Find("Boosters");
            template = boostersContainer.Find("Template");
            template.gameObject.SetActive(false);
        }

        // Lists the unlocked boosters of the tiers the tournament allows; picking one hands it to onPick.
        public void Init(TournamentEventModel tournamentEvent, Action<SpecialAbilityType> onPick)
        {
            content.Find("Title").GetComponent<TMP_Text>().text = tournamentEvent.description;
            var unlocked = MainUser.Instance.GetUserState().unlockedSpecialAbilities;
            var boosters = Configurations.logic.specialAbilities.abilities
                .Where(a => !a.isDisabled && tournamentEvent.allowedBoosterTiers.Contains(a.rarity) && unlocked.Contains(a.ToType()));

            foreach (SpecialAbilityModel booster in boosters)
            {
                var type = booster.ToType();
                Transform item = Instantiate(template, boostersContainer);
                item.gameObject.SetActive(true);
                item.name = type.ToString();
                item.Find("Image").GetComponent<Image>().sprite = AbilitiesSpriteMap.GetAbilitySprite(type);
                item.Find("Name").GetComponent<TMP_Text>().text = booster.title;
                item.GetComponent<Button>().onClick.AddListener(() => onPick(type));
            }
        }

        public void Close()
        {
            BackClicked();
        }
    }
}
