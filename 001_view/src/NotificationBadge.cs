/*
 * Shows a count on this object's Image and child TMP text, hiding the badge when the count is zero
 * or less. It can also pulse its scale in an endless loop. Each pulse change first restores the
 * scale saved in Awake, so repeated toggles never compound.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NotificationBadge : MonoBehaviour
{
    public bool isText = true;
    private Image imageNotification;
    private TMP_Text textNotificationCount;

    private int giftNotificationCount = 0;
    private bool shouldAnimate = false;
    private Vector3 originalScale;

    //Gets and sets notifications count
    public int NotificationCount
    {
        get
        {
            return giftNotificationCount;
        }
        set
        {
            // Components are looked up on each set rather than in Awake, so a count assigned to a
            // badge that is still inactive is applied.
            imageNotification = transform.GetComponent<Image>();
            textNotificationCount = imageNotification.GetComponentInChildren<TMP_Text>(true);
            giftNotificationCount = value;
            if (textNotificationCount != null)
            {
                textNotificationCount.text = value.ToString();
            }
            if (imageNotification != null)
            {
                imageNotification.gameObject.SetActive(value > 0);
            }
        }
    }

    void Awake()
    {
        if (!isText)
        {
            transform.GetComponentInChildren<TMP_Text>(true).gameObject.SetActive(false);
        }
        originalScale = transform.localScale;
    }

    //Set notification animated
    public bool ShouldAnimate
    {
        set
        {
            shouldAnimate = value;
            transform.DOKill();
            transform.localScale = originalScale;
            if (shouldAnimate)
            {
                // The scale is relative, adding 0.2 per axis, so a badge at scale 1 grows to 1.2
                // over 0.3 s and back, with -1 looping forever.
                transform.DOScale(.2f, .3f).SetRelative().SetLoops(-1, LoopType.Yoyo);
            }
        }
    }
}
