/*
 * Shared base for studio and arena preview cards. Awake takes the first StudioTrophyProgressBar
 * among the children and hooks an optional SeasonRewardsButton to the OnSeasonRewardsClicked
 * delegate, hiding it at first. Init stores the config and passes its trophy bounds to the bar.
 * The progress calls forward to that bar and do nothing when the card has none.
 */
using ui;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ui.Studios;
using Match3Engine.Data;
using System;
/**
 * Base class to be used for Studios and Arena set item preview
 */
public class StudioSetItemBase : MonoBehaviour
{
    protected StudioTrophyProgressBar progressBar;
    protected ArenaTrophiesConfig arenaConfig;
    protected Button seasonRewardsButton;

    /// <summary>
    /// The click lambda reads this field when clicked, not when it is wired, so a callback assigned
    /// after Awake still runs.
    /// </summary>
    protected Action OnSeasonRewardsClicked;

    protected virtual void Awake()
    {
        this.progressBar = GetComponentInChildren<StudioTrophyProgressBar>();

        if (transform.Find("SeasonRewardsButton") != null)
        {
            this.seasonRewardsButton = transform.Find("SeasonRewardsButton").GetComponent<Button>();
            seasonRewardsButton.gameObject.SetActive(false);
            this.seasonRewardsButton.onClick.AddListener(() =>
            {
                OnSeasonRewardsClicked?.Invoke();
            });
        }
    }

    public virtual void Init(int studioIndex, ArenaTrophiesConfig arenaConfig, bool allStudiosView = false)
    {
        this.arenaConfig = arenaConfig;

        // The bar's bounds must be set before UpdateProgressBar, which divides by maxTrophies
        // minus minTrophies.
        if (progressBar != null) progressBar.Init(arenaConfig.minTrophies, arenaConfig.maxTrophies);
    }

    public void UpdateProgressBar(int newAmount, bool animate = true)
    {
        if (progressBar != null) progressBar.UpdateProgressBar(newAmount, animate);
    }

    public void SetProgressBarFill(float percent, string text = "")
    {
        if (progressBar != null) progressBar.SetProgressBarFill(percent, text);
    }

    public virtual Vector3 GetProgressBarTargetPosition()
    {
        // Returns Vector3.zero when there is no bar, so callers get the world origin rather than
        // an exception.
        return progressBar == null ? Vector3.zero : progressBar.trophyIcon.position;
    }
}
