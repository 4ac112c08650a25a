/*
 * Bundles a cells conversion model with an Action callback in one struct.
 */
using System;
using Match3Engine.Models;

namespace Match3Engine.Responses
{
    public struct CellsConversionResponse
    {
        public CellsConversionModel cellsConversionModel;
        public Action onDoneCallback;
    }
}
