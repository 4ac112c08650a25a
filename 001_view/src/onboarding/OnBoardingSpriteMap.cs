using System.Linq;
using UnityEngine;

namespace onboarding
{
    /// <summary>Avatars of the tutorial opponents, by their skin id.</summary>
    public static class OnBoardingSpriteMap
    {
        private const string PATH = "images/Onboarding/Avatars";

        private static Sprite[] avatars;

        public static Sprite GetAvatar(string skinId)
        {
            if (avatars == null)
            {
                avatars = Resources.LoadAll<Sprite>(PATH);
            }
            return avatars.FirstOrDefault(avatar => avatar.name == skinId);
        }
    }
}
