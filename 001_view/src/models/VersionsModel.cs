/*
 * Serializable wrapper for an array of game-mode models.
 */
using System;
using Match3Engine.Models;

namespace models
{
    [Serializable]
    public class VersionsModel
    {
        public GameModeModel[] modes;
    }
}
