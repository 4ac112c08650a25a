// Stand-in for _2dxFX_Shiny_Reflect (2DxFX asset): a shine sweep sprite effect; it holds its settings (nothing is drawn).
using UnityEngine;

public class _2dxFX_Shiny_Reflect : MonoBehaviour
{
	public float Light;
	public bool UseShinyCurve = true;
}
