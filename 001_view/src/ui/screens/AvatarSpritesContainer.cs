using UnityEngine;

namespace ui.screens
{
    /// <summary>Blurred avatars rolling in the matchmaking popup while an opponent is searched.</summary>
    public static class AvatarSpritesContainer
    {
        private const string PATH = "images/Avatars/Blurred";

        private static Sprite[] blurred;

        public static Sprite GetRandomAvatarSpriteBlurred()
        {
            if (blurred == null)
            {
                blurred = Resources.LoadAll<Sprite>(PATH);
            }
            return blurred.Length == 0 ? null : blurred[Random.Range(0, blurred.Length)];
        }
    }
}
