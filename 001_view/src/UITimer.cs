using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turn timer of the in-game top panel: a fill in the current player's colour, the seconds left and the last seconds countdown
/// </summary>
public class UITimer : MonoBehaviour
{
    private const int TIME_UP_COUNTDOWN = 5;

    public bool DisableTimeUpEffect;
    public bool ShowNextAddition;

    private Image blueFill;
    private Image redFill;
    private Image currentFill;
    private TMP_Text timeText;
    private TMP_Text additionText;
    private UIEffectTimeUp timeUp;
    private int lastSeconds = -1;

    private void Awake()
    {
        blueFill = transform.Find("BlueFill").GetComponent<Image>();
        redFill = transform.Find("RedFill").GetComponent<Image>();
        timeText = transform.Find("Time").GetComponent<TMP_Text>();
        additionText = transform.Find("Addition").GetComponent<TMP_Text>();
        timeUp = transform.Find("TimeUp").GetComponent<UIEffectTimeUp>();
        additionText.gameObject.SetActive(false);
        currentFill = blueFill;
    }

    public void SetPlayer(bool isLeft)
    {
        blueFill.gameObject.SetActive(isLeft);
        redFill.gameObject.SetActive(!isLeft);
        currentFill = isLeft ? blueFill : redFill;
    }

    public void StartTimer(bool isLeft)
    {
        SetPlayer(isLeft);
        lastSeconds = -1;
        gameObject.SetActive(true);
    }

    public void Rebuild(bool isLeft)
    {
        StartTimer(isLeft);
    }

    public void StopTimer()
    {
        DOTween.Kill(this);
        currentFill.fillAmount = 0;
        lastSeconds = -1;
    }

    /// <summary>
    /// Shows the time left; added time shows as "+N" once ShowNextAddition is set
    /// </summary>
    public void SetTimer(float fill, float remainingTime)
    {
        currentFill.fillAmount = fill;
        int seconds = Mathf.CeilToInt(remainingTime);
        if (seconds == lastSeconds)
        {
            return;
        }

        if (ShowNextAddition && lastSeconds >= 0 && seconds > lastSeconds)
        {
            ShowNextAddition = false;
            additionText.text = "+" + (seconds - lastSeconds);
            additionText.gameObject.SetActive(true);
            additionText.transform.DOPunchScale(Vector3.one * 0.3f, 0.5f).SetTarget(this)
                .OnComplete(() => additionText.gameObject.SetActive(false));
        }

        lastSeconds = seconds;
        timeText.text = seconds.ToString();
        if (!DisableTimeUpEffect && seconds > 0 && seconds <= TIME_UP_COUNTDOWN)
        {
            timeUp.Show(seconds);
        }
    }

    public void ShakeText()
    {
        timeText.transform.DOShakePosition(0.4f, 10f, 20).SetTarget(this);
    }
}
