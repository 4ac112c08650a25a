using controls;

public static class WeekendTicketButton
{
    public static bool IsClaimable
    {
        get
        {
            var mission = MainUser.Instance.GetUserState().weekendTicketMission;
            return mission != null && !mission.isClaimed && mission.progress >= mission.target;
        }
    }
}
