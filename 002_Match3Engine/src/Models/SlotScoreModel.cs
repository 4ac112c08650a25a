using Match3Engine.Data;

namespace Match3Engine.Models
{
    /// <summary>
    /// Slot score model.
    /// ATTN: Do NOT name any variable here the same as python logic configuration.
    /// It will result in incorrect config loading
    /// Used as config variable
    /// </summary>
    public class SlotScoreModel
    {
        public SlotColor slotType;
        public int score;
        public bool isVictory;

        public SlotScoreModel(SlotColor slotType)
        {
            this.slotType = slotType;
        }
    }
}
