/*
 * Every half second, counts how many of four static availability flags are true and shows that
 * count on the child NotificationBadge found in Awake.
 */
using UnityEngine;

public class ButtonFreeStuff : MonoBehaviour
{
    private NotificationBadge badge;
    private float lastUpdateTime;

    private void Awake()
    {
        badge = GetComponentInChildren<NotificationBadge>();
    }

    private void Update()
    {
        // lastUpdateTime starts at 0, so no count happens until game time passes 0.5 s, and after
        // that at most once per 0.5 s.
        if (Time.time - lastUpdateTime < 0.5f)
        {
            return;
        }

        lastUpdateTime = Time.time;
        int notificationCount = 0;

        var userState = controls.MainUser.Instance.GetUserState();

        if (DailySpinButton.IsAvailable)
        {
            notificationCount++;
        }

        if (WeekendTicketButton.IsClaimable)
        {
            notificationCount++;
        }

        if (BonusMissionButton.IsAvailable)
        {
            notificationCount++;
        }

        if (WeeklyGoldBoosterButton.IsAvailable)
        {
            notificationCount++;
        }

        badge.NotificationCount = notificationCount;
    }
}
