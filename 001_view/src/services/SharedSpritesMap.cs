using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace services
{
    /// <summary>Sprites of the shared atlas (avatars, cards, tickets) and the team icons, by name.</summary>
    public static class SharedSpritesMap
    {
        private const string SHARED_PATH = "images/Shared/Shared";
        private const string TEAM_ICONS_PATH = "images/TeamIcons/TeamIcons";

        private static Dictionary<string, Sprite> sprites;
        private static Dictionary<string, Sprite> teamIcons;

        public static List<string> teamIconNames
        {
            get
            {
                LoadTeamIcons();
                return teamIcons.Keys.ToList();
            }
        }

        public static Sprite GetSprite(string name)
        {
            if (sprites == null)
            {
                sprites = Load(SHARED_PATH);
            }
            Sprite sprite;
            return sprites.TryGetValue(name, out sprite) ? sprite : null;
        }

        public static Sprite GetTeamIconSprite(string name)
        {
            LoadTeamIcons();
            Sprite sprite;
            return name != null && teamIcons.TryGetValue(name, out sprite) ? sprite : null;
        }

        private static void LoadTeamIcons()
        {
            if (teamIcons == null)
            {
                teamIcons = Load(TEAM_ICONS_PATH);
            }
        }

        private static Dictionary<string, Sprite> Load(string path)
        {
            var map = new Dictionary<string, Sprite>();
            foreach (var sprite in Resources.LoadAll<Sprite>(path))
            {
                map[sprite.name] = sprite;
            }
            return map;
        }
    }
}
