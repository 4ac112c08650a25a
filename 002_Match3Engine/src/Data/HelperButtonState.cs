namespace Match3Engine.Data
{
	public enum HelperButtonState
	{
		Available,
		Selected,
		Active,
		Used,
		Disabled
	}
}
