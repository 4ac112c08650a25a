namespace models
{
	/// <summary>
	/// Slot Machine tile model.
	/// </summary>
	public class WheelTileModel
	{
		public int amount;
	}
}
