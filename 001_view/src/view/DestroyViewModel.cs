using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Models;

namespace view
{
    /// <summary>
    /// What the board view needs to show a destruction step (engine DestructionResponse plus the acting player's UI)
    /// </summary>
    public class DestroyViewModel
    {
        public List<ComboModel> combosToDestroy;
        public Dictionary<Point, ComboModel> positionToCombo;
        public PlayerUI player;
        public SlotColor playerColor;
        public int movesLeft;
        public int chainReaction;
        public int chainIndex;
        public SpecialAbilityType abilityType;
        public bool isChargeAbility;
        public bool deferFallPieces;
        public List<Point> energyGivenPositions;
    }
}
