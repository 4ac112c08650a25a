using System.Linq;
using UnityEngine;

namespace services
{
    /// <summary>The picture of each outfit (skin), by skin id.</summary>
    public static class SkinSprites
    {
        private const string PATH = "images/Skins/Skins";

        private static Sprite[] sprites;

        public static Sprite GetSkin(string skinId)
        {
            if (sprites == null)
            {
                sprites = Resources.LoadAll<Sprite>(PATH);
            }
            return sprites.FirstOrDefault(sprite => sprite.name == skinId);
        }
    }
}
