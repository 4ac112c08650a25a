using controls;

public static class BonusMissionButton
{
    public static bool IsAvailable
    {
        get
        {
            var mission = MainUser.Instance.GetUserState().bonusMission;
            return mission != null && !mission.isClaimed && mission.progress >= mission.target;
        }
    }
}
