/*
 * Holds serializable settings for board abilities, each keyed by a string naming a
 * BoardAbilityType member. BoardAbilitiesModel finds an entry by turning the enum value into its
 * name and comparing it with each stored string, while ToType parses that string back into the
 * enum.
 */
using Match3Engine.Data;
using System;

namespace Match3Engine.Models
{
    [Serializable]
    public class BoardAbilityModel
    {
        public String type;
        public String name;
        public String description;
        public String title;
        public float timeAdditionOnActivate = 0f;
        public float timeAdditionOnUse = 3f;

        public BoardAbilityModel() {}

        public BoardAbilityModel(BoardAbilityModel copy)
        {
            this.type = copy.type;
            this.name = copy.name;
            this.description = copy.description;
            this.title = copy.title;
            this.timeAdditionOnActivate = copy.timeAdditionOnActivate;
            this.timeAdditionOnUse = copy.timeAdditionOnUse;
        }

        public BoardAbilityType ToType()
        {
            // Enum.Parse here is case-sensitive and throws if type is null or names no member of
            // BoardAbilityType.
            return (BoardAbilityType)Enum.Parse (typeof(BoardAbilityType), type);
        }   
    }

    [Serializable]
    public class BoardAbilitiesModel
    {
        public BoardAbilityModel[] abilities;

        public BoardAbilityModel GetConfig(BoardAbilityType abilityType)
        {
            string typeStr = abilityType.ToString();
            foreach (BoardAbilityModel ability in abilities)
            {
                // The first entry whose string equals the enum name wins, so later duplicates are
                // never reached.
                if (ability.type == typeStr)
                {
                    return ability;
                }
            }
            throw new Exception("Could not get the config of the board ability " + abilityType);
        }
    }        
}
