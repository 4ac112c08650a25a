public enum UIOnboardingProgression
{
    FirstGame,
    NoBooster,
    FirstBooster,
    EarlyBoosters,
    Done
}
