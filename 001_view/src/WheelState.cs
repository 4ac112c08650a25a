public enum WheelState
{
    Idle,
    Spinning,
    OutOfSpins,
    Purchasing,
    Error,
    PurchaseCooldown
}
