using onboarding;

namespace ui.screens
{
    /// <summary>
    /// Onboarding progress as the in-game settings see it
    /// </summary>
    public static class OnboardingState
    {
        /// <summary>
        /// The player is still in the first tutorial game (skipping the tutorial is offered)
        /// </summary>
        public const OnboardingPhase NotStarted = OnboardingPhase.Opening;
    }
}
