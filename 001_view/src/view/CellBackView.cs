/*
 * Tints a cell's background sprite to a colour looked up by surface type, fading over 0.2 seconds,
 * and raises the sprite's sorting order when the surface becomes unoccupied.
 */
using System.Collections.Generic;
using DG.Tweening;
using Match3Engine.Data;
using UnityEngine;

namespace view
{
    public class CellBackView : MonoBehaviour
    {
        private const float FADE_DURATION = 0.2f;
        /// <summary>
        /// Unoccupied and None both map to black. A surface type missing from this map makes Occupy
        /// throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<SurfaceType, Color> colorMap = new Dictionary<SurfaceType, Color>
        {
            { SurfaceType.Unoccupied, Color.black },
            { SurfaceType.Red, new Color(1f, 0.7f, 0.7f) },
            { SurfaceType.Blue, new Color(0.7f, 0.7f, 1f) },
            { SurfaceType.Yellow, new Color(1f, 1f, 0.7f) },
            { SurfaceType.None, Color.black },
        };
        
        private SpriteRenderer sRenderer;
        

        private void Awake()
        {
            sRenderer = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
        }

        public void Occupy(SurfaceType backgroundType)
        {
            sRenderer.DOColor(colorMap[backgroundType], FADE_DURATION);
            if (backgroundType == SurfaceType.Unoccupied)
            {
                // Only the Unoccupied case changes sorting order; other types keep whatever order
                // the sprite already has.
                sRenderer.sortingOrder = 100;
            }
        }
    }
}
