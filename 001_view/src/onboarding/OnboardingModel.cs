using Match3Engine.Models;

namespace onboarding
{
    /// <summary>
    /// The onboarding configuration: the logic of the tutorial games and the steps of each phase
    /// </summary>
    public class OnboardingModel
    {
        public LogicModel logic;
        public OnboardingStep[] steps_opening;
        public OnboardingStep[] steps_firstGame;
        public OnboardingStep[] steps_boosters;
        public OnboardingStep[] steps_showSelectWaitForCharUnlock;
    }
}
