using System;
using System.Collections.Generic;

namespace Match3Engine.Models
{
    /// <summary>
    /// Game mode model.
    /// ATTN: Do NOT name any variable here the same as python logic configuration.
    /// It will result in incorrect config loading
    /// Used as config variable
    /// </summary>
    [Serializable]
    public class GameModeModel
    {
        public string id;

        public List<string> stageIds;

        public string rulesId;

        public string title;

        public string description;
    }
}
