/*
 * Holds only the single board point of an invalid click.
 */
using Match3Engine.Data;

namespace Match3Engine.Responses
{
    public struct InvalidClickResponse
    {
        public Point position1;
    }
}
