// Stand-in for _2dxFX_Color (2DxFX asset): a sprite tint effect component; it holds its settings (nothing is drawn).
using UnityEngine;

public class _2dxFX_Color : MonoBehaviour
{
	public Color _Color = Color.white;
}
