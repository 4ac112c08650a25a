/// <summary>
/// Lists user state scopes; it is declared in the global namespace, outside Match3Engine.
/// </summary>
public enum UserStateScope
{
 Full,
 MasterServer,
 GameServer,
 MatchEnd,
 Public
}
