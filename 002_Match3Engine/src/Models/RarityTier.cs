/*
 * Defines serializable rarity tiers, with None at -1 so Bronze starts at zero.
 */
using System;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    [Serializable]
    public enum RarityTier
    {
        None = -1,
        Bronze,
        Silver,
        Gold,
        Diamond,
        Platinum,
        BLUE,
        GREEN,
        ORANGE,
        RED,
        Epic,
        Hosting
    }
}
