public enum DailyOutfitItemState
{
    Filling,
    Full
}
