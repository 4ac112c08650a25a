namespace ui
{
    public enum OnFireState
    {
        Inactive,
        Active
    }
}
