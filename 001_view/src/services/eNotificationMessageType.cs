/*
 * Enumerates the two notification message kinds: CHALLENGE and INFO.
 */
using UnityEngine;

namespace services
{
    public enum eNotificationMessageType
    {
        CHALLENGE,
        INFO
    }
}
