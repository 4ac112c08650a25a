/// <summary>Development switches of controls.Configurations.</summary>
public enum DEVELOPMENT_FLAG
{
    SKIP_BOOT_FB_CONNECT,
    FORCE_SHORT_ROUND_START,
    RESET_ONBOARDING,
    FORCE_ENABLE_ONBOARDING,
}
