namespace onboarding
{
    /// <summary>
    /// The scripted opponent of a tutorial game
    /// </summary>
    public class OnboardingOpponentInfo
    {
        public string name;
        public string skinId;
        public int trophies;
        public string showId;
    }
}
