/*
 * Bundles a conversion model with an Action callback in one struct.
 */
using System;
using Match3Engine.Models;

namespace Match3Engine.Responses
{
    public struct ConversionResponse
    {
        public ConversionModel conversionModel;
        public Action onDoneCallback;
    }
}
