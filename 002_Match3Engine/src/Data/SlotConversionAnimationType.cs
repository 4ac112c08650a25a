namespace Match3Engine.Data
{
	public enum SlotConversionAnimationType
	{
		None,
		Spin,
		Flip,
		Scale
	}
}
