/*
 * Enumerates five kinds of video reward, from skipping waits to coins.
 */
using UnityEngine;

namespace services
{
    public enum VideoRewardType
    {
        SkipDailyBoosterWait,
        Coins,
        ReshuffleBoosters,
        FreeBoosterTimeDecrease,
        DropSkip
    }

}
