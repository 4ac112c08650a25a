namespace onboarding
{
    /// <summary>
    /// Onboarding phases in the order the server advances them (the user state's onboardingPhase)
    /// </summary>
    public enum OnboardingPhase
    {
        Opening = 0,
        FirstGame = 1,
        OnboardingArena = 2,
        ShowSelect = 3,
        Done = 4
    }
}
