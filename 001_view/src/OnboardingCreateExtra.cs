/// <summary>
/// How a special piece created during onboarding is shown (ExtraPacket: enlarged with a bounce)
/// </summary>
public enum OnboardingCreateExtra
{
    ExtraPacket,
    None
}
