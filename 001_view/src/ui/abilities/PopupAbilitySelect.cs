using System;
using controls;
using Match3Engine.Data;
using ui.screens;

namespace ui.abilities
{
    public class PopupAbilitySelect : PopupItem
    {
        public Action<SpecialAbilityType> onAbilitySelect;

        private PopupAbilityItem[] items;

        private void Awake()
        {
            items = content.GetComponentsInChildren<PopupAbilityItem>(true);
            var abilities = Configurations.logic.specialAbilities.abilities;
            var userState = MainUser.Instance.GetUserState();
            for (int i = 0; i < items.Length && i < abilities.Length; i++)
            {
                var item = items[i];
                var type = abilities[i].ToType();
                int amount;
                userState.abilityCharges.TryGetValue(type, out amount);
                item.Init(amount, abilities[i], false);
                item.onClick.AddListener(() => Select(item));
            }
        }

        private void Select(PopupAbilityItem selected)
        {
            foreach (var item in items)
            {
                item.Selected = item == selected;
            }
            onAbilitySelect?.Invoke(selected.Type);
        }
    }
}
