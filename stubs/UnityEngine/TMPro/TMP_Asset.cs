// Stand-in for TMPro.TMP_Asset: base of TextMesh Pro assets, with their material.
using UnityEngine;

namespace TMPro
{
	public class TMP_Asset : ScriptableObject
	{
		public Material material;
	}
}
