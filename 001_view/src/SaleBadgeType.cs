public enum SaleBadgeType
{
    Triangle
}
