/*
 * Lists the three sources a gift can come from.
 */
namespace Match3Engine.Models
{
    public enum GiftSource
    {
        FriendSent,
        FriendJoined,
        General
    }
}
