public enum BoosterState
{
    Locked,
    BeforeBoosterReveal,
    EnergyBar,
    ActivateButtonEnabled,
    ActivateButtonPressed,
    ActivateButtonDisabled,
    ActivateButtonDisabledCooldown
}
