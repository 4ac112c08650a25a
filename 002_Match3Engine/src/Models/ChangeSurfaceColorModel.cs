/*
 * Records a surface color change at one board point, holding both the old and the new color.
 */
using Match3Engine.Data;

namespace Match3Engine.Models
{
    public class ChangeSurfaceColorModel
    {
        public Point position;
        public SurfaceType originalColor;
        public SurfaceType newColor;

        public ChangeSurfaceColorModel(Point position, SurfaceType originalColor, SurfaceType newColor)
        {
            this.position = position;
            this.originalColor = originalColor;
            this.newColor = newColor;
        }
    }
}
