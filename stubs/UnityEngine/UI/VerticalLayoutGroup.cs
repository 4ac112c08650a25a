// Stand-in for UnityEngine.UI.VerticalLayoutGroup: lays children out in a column.
namespace UnityEngine.UI
{
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}
