// Stand-in for UnityEngine.CanvasGroup: alpha and interactivity for a UI subtree.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		float groupAlpha = 1f;

		public float alpha { get { return groupAlpha; } set { groupAlpha = Mathf.Clamp01(value); } }
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}
