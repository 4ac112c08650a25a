// Stand-in for _2dxFX_Lightning (2DxFX asset): a lightning sprite effect; it holds its settings (nothing is drawn).
using UnityEngine;

public class _2dxFX_Lightning : MonoBehaviour
{
	public float _Value1;
	public float _Value2;
}
