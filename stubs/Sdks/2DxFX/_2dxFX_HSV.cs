// Stand-in for _2dxFX_HSV (2DxFX asset): a hue/saturation/brightness sprite effect; it holds its settings (nothing is drawn).
using UnityEngine;

public class _2dxFX_HSV : MonoBehaviour
{
	public float _HueShift;
	public float _Saturation = 1f;
	public float _ValueBrightness = 1f;
}
