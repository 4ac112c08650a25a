using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Player's score with the tab that opens under it while a move scores, showing the move's points
/// </summary>
public class UIPlayerScore : MonoBehaviour
{
    private const float TAB_CLOSE_DELAY = 1f;
    private const float TAB_CLOSE_DELAY_LONG = 3f;
    private const float TAB_DURATION = 0.25f;

    public event Action ScoreTabOpened;
    public event Action ScoreTabClosed;

    private TMP_Text scoreText;
    private TMP_Text tabText;
    private Transform tab;

    private int score;
    private int tabScore;
    private bool isTabOpen;
    private bool isManualClose;
    private float closeDelay = TAB_CLOSE_DELAY;
    private Tween closeTween;
    private readonly Dictionary<int, int> pendingByChain = new Dictionary<int, int>();

    private void Awake()
    {
        scoreText = transform.Find("Text").GetComponent<TMP_Text>();
        tab = transform.Find("Tab");
        tabText = tab.Find("Text").GetComponent<TMP_Text>();
        tab.localScale = new Vector3(1, 0, 1);
    }

    public void SetScore(int score)
    {
        this.score = score;
        scoreText.text = score.ToString();
    }

    /// <summary>
    /// Registers the points of a destruction step; they show when its score particles arrive
    /// </summary>
    public void AddExpectedScore(int amount, bool isMoreToDestroy, int chainIndex)
    {
        int pending;
        pendingByChain.TryGetValue(chainIndex, out pending);
        pendingByChain[chainIndex] = pending + amount;
        OpenTab();
    }

    /// <summary>
    /// Adds the points of the chain step to the score and the tab
    /// </summary>
    public void ShowScoreIncrease(int chainIndex)
    {
        int amount;
        if (!pendingByChain.TryGetValue(chainIndex, out amount))
        {
            return;
        }
        pendingByChain.Remove(chainIndex);

        tabScore += amount;
        tabText.text = "+" + tabScore;
        SetScore(score + amount);
        scoreText.transform.DOPunchScale(Vector3.one * 0.2f, 0.2f).SetTarget(this);
        ScheduleClose();
    }

    public void SetCloseDelayLong()
    {
        closeDelay = TAB_CLOSE_DELAY_LONG;
    }

    public void SetManualClose()
    {
        isManualClose = true;
        KillClose();
    }

    public void SetAutoClose()
    {
        isManualClose = false;
        ScheduleClose();
    }

    public Sequence CloseTab()
    {
        KillClose();
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        if (!isTabOpen)
        {
            return sequence;
        }
        isTabOpen = false;
        sequence.Append(tab.DOScaleY(0, TAB_DURATION).SetEase(Ease.InBack));
        sequence.AppendCallback(() =>
        {
            tabScore = 0;
            closeDelay = TAB_CLOSE_DELAY;
            if (ScoreTabClosed != null)
            {
                ScoreTabClosed();
            }
        });
        return sequence;
    }

    /// <summary>
    /// Shows the round's final score, then calls done
    /// </summary>
    public void EndRound(Action done)
    {
        pendingByChain.Clear();
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        sequence.Append(scoreText.transform.DOPunchScale(Vector3.one * 0.4f, 0.5f));
        sequence.AppendCallback(() => done());
    }

    private void OpenTab()
    {
        KillClose();
        if (isTabOpen)
        {
            return;
        }
        isTabOpen = true;
        tabText.text = "+" + tabScore;
        tab.DOScaleY(1, TAB_DURATION).SetEase(Ease.OutBack).SetTarget(this);
        if (ScoreTabOpened != null)
        {
            ScoreTabOpened();
        }
    }

    private void ScheduleClose()
    {
        KillClose();
        if (!isManualClose && pendingByChain.Count == 0)
        {
            closeTween = DOVirtual.DelayedCall(closeDelay, () => CloseTab());
        }
    }

    private void KillClose()
    {
        if (closeTween != null)
        {
            closeTween.Kill();
            closeTween = null;
        }
    }
}
