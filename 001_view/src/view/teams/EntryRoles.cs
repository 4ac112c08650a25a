namespace view.teams
{
    public static class EntryRoles
    {
        public const int Member = 0;
        public const int Admin = 1;
        public const int Owner = 2;
    }
}
