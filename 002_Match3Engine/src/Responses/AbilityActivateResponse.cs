using System;

namespace Match3Engine.Responses
{
    public struct AbilityActivateResponse
    {
        public PlayerControl player;
        public Ability ability;
        public Action onDoneCallback;
    }
}
