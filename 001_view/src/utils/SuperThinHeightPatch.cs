using UnityEngine;

namespace utils
{
    /// <summary>
    /// Layout help for screens thinner than the 9:16 design size: the canvas keeps the design width and grows in height.
    /// </summary>
    public static class SuperThinHeightPatch
    {
        public static readonly Vector2 WANTED_SIZE = new Vector2(1080, 1920);

        public static Rect SafeArea => Screen.safeArea;

        public static bool IsThinRatio()
        {
            return (float)Screen.height / Screen.width > WANTED_SIZE.y / WANTED_SIZE.x + 0.01f;
        }

        /// <summary>Size of the whole screen in canvas units.</summary>
        public static Vector2 GetFullScreenSize()
        {
            if (IsThinRatio())
            {
                return new Vector2(WANTED_SIZE.x, WANTED_SIZE.x * Screen.height / Screen.width);
            }
            return new Vector2(WANTED_SIZE.y * Screen.width / Screen.height, WANTED_SIZE.y);
        }
    }
}
