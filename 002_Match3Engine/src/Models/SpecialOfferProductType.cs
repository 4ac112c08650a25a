/*
 * Lists the kinds of product a special offer can hold, from coins through tournament tickets.
 */
namespace Match3Engine.Models
{
    public enum SpecialOfferProductType
    {
        Coins,
        Booster,
        OutfitPart,
        Outfit,
        Ticket,
        Chest,
        OnFireGames,
        OnFireTime,
        Spins,
        SpecialAbility,
        SkinParts,
        TournamentTicket
    }
}
