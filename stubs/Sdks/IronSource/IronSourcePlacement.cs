// Stand-in for IronSourcePlacement (ironSource Mediation SDK for Unity): the placement a rewarded video was shown for.
public class IronSourcePlacement
{
	readonly string placementName;

	internal IronSourcePlacement(string placementName)
	{
		this.placementName = placementName;
	}

	public string getPlacementName()
	{
		return placementName;
	}
}
