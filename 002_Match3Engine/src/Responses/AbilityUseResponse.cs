using System;

namespace Match3Engine.Responses
{
    public struct AbilityUseResponse
    {
        public Ability ability;
        public Action onDoneCallback;
    }
}
