// Stand-in for the global-namespace SpriteMask component the client uses (view/Beam.cs, view/effects/*: not
// UnityEngine.SpriteMask, which has neither getRenderer() nor size): a mask of the given size, drawn by its
// object's SpriteRenderer.
using UnityEngine;

public class SpriteMask : MonoBehaviour
{
	public Vector2 size = Vector2.one;

	public Renderer getRenderer()
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		return spriteRenderer != null ? spriteRenderer : gameObject.AddComponent<SpriteRenderer>();
	}
}
