using System.Collections.Generic;

namespace view
{
    /// <summary>
    /// Slots that JeevesBot turns around together, and the turning direction
    /// </summary>
    public class JeevesBotViewRotationGroup
    {
        public List<SlotView> slots = new List<SlotView>();
        public bool clockwise;
    }
}
