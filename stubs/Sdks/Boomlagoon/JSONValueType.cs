// Stand-in for Boomlagoon.JSON.JSONValueType (Boomlagoon JSON asset): the kind a JSONValue holds.
namespace Boomlagoon.JSON
{
	public enum JSONValueType
	{
		String,
		Number,
		Object,
		Array,
		Boolean,
		Null
	}
}
