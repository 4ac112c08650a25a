/*
 * Image that shows an ability's sprite from AbilitiesSpriteMap, resizing to native size only when
 * a sprite was found.
 */
using Match3Engine.Data;
using UnityEngine.UI;

namespace ui.abilities
{
    public class AbilityImage : Image
    {
        public void SetAbility(SpecialAbilityType specialAbilityType, bool withShadow = true)
        {
            sprite = AbilitiesSpriteMap.GetAbilitySprite(specialAbilityType, withShadow);
            if (sprite != null) SetNativeSize();
        }
    }
}
