/*
 * Gathers one destruction step's results in one struct: score and stolen amounts, destroyed
 * combos, positions, slots and specials, new special and energy positions, the board with its
 * moves and refill positions, and flags for an extra move, more destruction or deferred falling.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine.Responses
{
    /// <summary>
    /// As a struct, each copy shares the same List instances, so a change to a list through one
    /// copy shows in all.
    /// </summary>
    public struct DestructionResponse
    {
        public int score;
        public int stolen;
        public List<ComboModel> combosToDestroy;
        public List<Point> positionsToDestroy;
        public List<Point> newSpecialItemsAdded;
        public List<Point> energyGivenPositions;
        public List<SlotModel> slotsDestroyed;
        public bool gotExtraMove;
        public int chainReaction;
        public List<SlotValueType> specialsDestroyed;
        public BoardModel board;
        public List<SlotMove> moveList;
        public List<Point> refillPositions;
        public bool isMoreToDestroy;
        public bool deferFallPieces;
        public Action onDoneCallback;
    }
}
