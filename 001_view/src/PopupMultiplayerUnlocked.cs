/*
 * Plays the reveal animation for the multiplayer-unlocked popup and logs onboarding completion.
 * Enter fades the whole popup in through its CanvasGroup. Init builds a separate DOTween sequence
 * that scales in the title and subtitle, plays two sounds, pulses eight circles and pops in five
 * opponent avatars and five spots. Its start times, scales and easing come from named entries of
 * an AnimationSequenceParams component on the same object. Init also sends the completion events
 * to GameAnalytics, the Firebase wrapper and Facebook. Enter does not call Init, so the caller
 * must call it separately.
 */
using System.Collections.Generic;
using System.Linq;
using ui.screens;
using DG.Tweening;
using controls;
using ui;
using UnityEngine;
using UnityEngine.UI;
using view;
using services;
using GameAnalyticsSDK;

public class PopupMultiplayerUnlocked : PopupItem
{
    CanvasGroup mainCanvasGroup;
    /// <summary>
    /// When set to true, the next Update clears it and calls Init once. This replays the animation
    /// and also sends the analytics events again.
    /// </summary>
    public bool showTest;

    Image title;
    public float trophiesIconScale1Duration = 0.5f;
    public Ease trophiesIconScale1Ease;
    public float trophiesIconScale2Delay = 0.5f;
    public float trophiesIconScale2Duration = 0.5f;
    public Ease trophiesIconScale2Ease;

    void Awake()
    {
        // Enter fades this CanvasGroup, so it must be on the same GameObject as the popup.
        mainCanvasGroup = GetComponent<CanvasGroup>();
        title = content.Find("Title").GetComponent<Image>();
    }

    public override Tween Enter()
    {
        InitEnter();
        backdrop.color = Color.white;
        // Alpha is forced to 0 before the fade is built, so the fade always starts from fully
        // hidden, even when the popup is entered again.
        mainCanvasGroup.alpha = 0.0f;
        // SetTarget(this) ties the sequence to this popup, so DOTween can find or kill it by
        // target.
        var sequence = DOTween.Sequence().SetTarget(this);
        sequence.Append(mainCanvasGroup.DOFade(1.0f, 0.2f));
        // The entered callback fires only after the 0.2s fade has finished. If nothing subscribed,
        // the null-conditional call does nothing.
        sequence.AppendCallback(() =>
        {
            entered?.Invoke();
        });
        return sequence;
    }

    public void Init()
    {
        var title = content.Find("Title");
        // Starting at zero scale makes the DOScale below grow the title from nothing rather than
        // from its authored size.
        title.localScale = Vector3.zero;

        var sequence = DOTween.Sequence();

        var animParams = GetComponent<AnimationSequenceParams>();
        var param = animParams["TitleScale"];
        sequence.Insert(param.start, title.transform.DOScale(param.floatValue, param.duration).SetEase(param.ease, param.easeParams.x, param.easeParams.y));

        var subtitle = content.Find("Subtitle");
        subtitle.localScale = Vector3.zero;
        // The subtitle reuses the TitleScale parameters but starts 0.2s later. For example, a
        // TitleScale start of 0.5 puts the subtitle at 0.7.
        sequence.Insert(param.start+0.2f, subtitle.transform.DOScale(param.floatValue, param.duration).SetEase(param.ease, param.easeParams.x, param.easeParams.y));
        sequence.InsertCallback(param.start, () => {
            SoundsManager.PlaySound(SFX.SFX_MULTIPLAYER_UNLOCKED, 0.0f, 0.9f);
            SoundsManager.PlaySound(SFX.CUE_MULTIPLAYER_UNLOCKED, 0.0f, 0.9f);
        });

        param = animParams["CircleScale"];
        // Each of Circle1..Circle8 gets its own subsequence. At time 0, zero-duration tweens snap
        // it to scale 0 and full alpha. From 0.01s it grows to floatValue while fading out
        // linearly, and the small offset lets the reset apply first. SetLoops(3, Restart) repeats
        // this reset-and-grow three times. The (i-1)*0.3 offset staggers the circles, so Circle8
        // starts 2.1s after Circle1.
        for (int i = 1; i <= 8; ++i)
        {
            var secondaryMenuScaleSequence = DOTween.Sequence();
            var circleIndicator = content.Find("Circles/Circle" + i);
            secondaryMenuScaleSequence.Insert(0, circleIndicator.DOScale(0.0f, 0.0f));
            secondaryMenuScaleSequence.Insert(0, circleIndicator.GetComponent<Image>().DOFade(1.0f, 0.0f));
            secondaryMenuScaleSequence.Insert(0.01f,  circleIndicator.DOScale(param.floatValue, param.duration).SetEase(param.ease, param.easeParams.x, param.easeParams.y));
            secondaryMenuScaleSequence.Insert(0.01f, circleIndicator.GetComponent<Image>().DOFade(0.0f, param.duration).SetEase(Ease.Linear));

            secondaryMenuScaleSequence.SetLoops(3, LoopType.Restart);
            sequence.Insert(param.start + (i-1)* .3f, secondaryMenuScaleSequence);
        }

        param = animParams["AvatarPopup"];
        var avatarSequence = DOTween.Sequence();
        // Opponent1..Opponent5 start at zero scale and are staggered 0.3s apart inside
        // avatarSequence. The whole group is then placed at the AvatarPopup start, so Opponent5
        // begins 1.2s after that start.
        for (var i=1; i<= 5; ++i)
        {
            var avatar = content.Find("Opponents/Opponent" + i);
            avatar.localScale = Vector3.zero;
            avatarSequence.Insert((i-1) * .3f, avatar.DOScale(param.floatValue, param.duration).SetEase(param.ease, param.easeParams.x, param.easeParams.y));
        }
        sequence.Insert(param.start, avatarSequence);

        param = animParams["SpotsPopup"];
        var spotsSequence = DOTween.Sequence();
        // This works the same way as the avatars, using Spot1..Spot5 and the SpotsPopup timing.
        for (var i = 1; i <= 5; ++i)
        {
            var spot = content.Find("Opponents/Spot" + i);
            spot.localScale = Vector3.zero;
            spotsSequence.Insert((i - 1) * .3f, spot.DOScale(param.floatValue, param.duration).SetEase(param.ease, param.easeParams.x, param.easeParams.y));
        }
        sequence.Insert(param.start, spotsSequence);

        // These events are sent on every Init call, including replays triggered through showTest.
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "onboarding_complete");

        FirebaseWrapper.LogEvent("onboarding_complete");


        var facebookDictionary = new Dictionary<string, object>();
        facebookDictionary["fb_success"] = 1;
        Facebook.Unity.FB.LogAppEvent(Facebook.Unity.AppEventName.CompletedTutorial, parameters: facebookDictionary);

        // A fresh dictionary is created so the level event does not also carry the fb_success
        // parameter.
        facebookDictionary = new Dictionary<string, object>();
        facebookDictionary["fb_level"] = 1;
        Facebook.Unity.FB.LogAppEvent(Facebook.Unity.AppEventName.AchievedLevel, parameters: facebookDictionary);

    }

    void Update()
    {
        if (showTest)
        {
            showTest = false;
            Init();
        }
    }
}
