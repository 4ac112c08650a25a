using controls;

public static class WeeklyGoldBoosterButton
{
    public static bool IsAvailable
    {
        get { return MainUser.Instance.GetUserState().nextWeeklyGoldBoosterTime <= network.MetaGameServerManager.Instance.EstimatedServerTime; }
    }
}
