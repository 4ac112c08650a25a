/*
 * Builds a tournament ticket card: after the base Init it stores the tier and sets a frame sprite
 * whose key depends on that tier.
 */
using Match3Engine.Models;

public class TournamentTicketCard : ItemCard
{
    public RarityTier tier { get; private set; }
    
    public void Init(RarityTier tier)
    {
        Init();
        this.tier = tier;

        string color;
        // Platinum uses the diamond sprite key, and tiers other than Silver, Gold and Platinum
        // fall back to bronze.
        switch(tier)
        {
            case RarityTier.Silver:
                color = "silver";
                break;
            case RarityTier.Gold:
                color = "gold";
                break;
            case RarityTier.Platinum:
                color = "diamond";
                break;
            default:
                color = "bronze";
                break;
        }
        
        var sprite = services.SharedSpritesMap.GetSprite($"boosters-selection-{color}-ticket-card");
        
        frontImage.sprite = sprite;
        // The inner image is hidden, so only the ticket frame sprite shows.
        frontInnerImage.gameObject.SetActive(false);
    }
}
