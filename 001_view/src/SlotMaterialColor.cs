/*
 * Component that needs a SpriteRenderer on the same object and keeps a public slot color, which
 * starts at None.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Match3Engine.Data;

[RequireComponent(typeof(SpriteRenderer))]
public class SlotMaterialColor : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    public SlotColor color = SlotColor.None;

    void Awake()
    {

    }

    public void SetColor(SlotColor color)
    {
    }

    public void setRendererColor()
    {
    }
}
