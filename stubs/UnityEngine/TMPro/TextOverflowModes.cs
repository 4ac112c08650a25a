// Stand-in for TMPro.TextOverflowModes: what text does when it overflows.
namespace TMPro
{
	public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
}
