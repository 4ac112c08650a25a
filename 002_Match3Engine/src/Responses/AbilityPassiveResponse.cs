using System;

namespace Match3Engine.Responses
{
    public struct AbilityPassiveResponse
    {
        public PlayerControl player;
        public SpecialAbility ability;
        public Action onDoneCallback;
    }
}
