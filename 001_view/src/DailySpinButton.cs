using controls;

public static class DailySpinButton
{
    public static bool IsAvailable
    {
        get { return MainUser.IsPendingWheel || MainUser.Instance.GetSpinBalance() > 0; }
    }
}
