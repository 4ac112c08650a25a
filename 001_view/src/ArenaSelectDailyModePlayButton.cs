/*
 * Picks the daily game mode by counting whole days since a configured start time on the estimated
 * server clock, then indexing a configured mode sequence with that count. When the picked id
 * changes, it shows the mode's title and pops the new badge. The info button shows a timed tooltip
 * with the mode's description and the time left until the next day boundary.
 */
using DG.Tweening;
using Match3Engine.Models;
using network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

public class ArenaSelectDailyModePlayButton : ArenaSelectPlayButton {
    /// <summary>
    /// Starts null, so the first non-null id always counts as a change.
    /// </summary>
    private string    currentDailyModeId;
    public  GameModeModel gameModeModel;
    private TMP_Text        modeText;
    private Button          infoButton;
    private Transform       tooltip;
    private Transform       newBadge;

    private int testClicks;

    protected override void Awake() {
        base.Awake();
        modeText = transform.Find("ModeText").GetComponent<TMP_Text>();
        infoButton = transform.Find("InfoButton").GetComponent<Button>();
        infoButton.onClick.AddListener(ShowTooltip);
        tooltip = transform.Find("ToolTip");
        tooltip.localScale = Vector3.zero;
        tooltip.gameObject.SetActive(false);
        newBadge = transform.Find("NewLabel");
        newBadge.localScale = Vector3.zero;
    }

    public void UpdateDailyModeIfNeeded() {
        string newDailyModeId = string.Empty;
        // With 10 days elapsed and 3 entries, the index is 10 % 3 = 1. An empty sequence throws
        // DivideByZeroException.
        newDailyModeId = controls.Configurations.general.dailyModeSequence[DaysSinceDailyModeStarted() % controls.Configurations.general.dailyModeSequence.Count];
        Debug.LogFormat("Days since start: {0}, daily mode is {1},", DaysSinceDailyModeStarted(), newDailyModeId);
        UpdateDailyModeIfNeeded(newDailyModeId);
    }
    private void UpdateDailyModeIfNeeded(string newDailyModeId) {
        if (newDailyModeId != currentDailyModeId) {
            currentDailyModeId = newDailyModeId;
            // Find returns null when no mode has this id, so the title line would then throw.
            gameModeModel = controls.Configurations.general.gameModes.Find(model => model.id == currentDailyModeId);
            modeText.text = gameModeModel.title;
            ShowNewBadge();
        }
    }

    private void ShowNewBadge() {
        newBadge.localScale = Vector3.zero;
        // Both tweens start at once; the shrink has a 3 s delay, so the badge pops in, stays about
        // 2.7 s, then shrinks.
        newBadge.DOScale(1, 0.3f).SetEase(Ease.OutBack);
        newBadge.DOScale(0, 0.3f).SetEase(Ease.OutBack).SetDelay(3f);
    }

    private void Update() {
    }

    public static int DaysSinceDailyModeStarted() {
        // Integer division truncates: 90000 s after the start gives day 1.
        return (Singleton<MetaGameServerManager>.Instance.EstimatedServerTime - controls.Configurations.general.dailyTournamentSequenceStartTime) / 60 / 60 / 24;
    }

    private void ShowTooltip() {
        // The sequence is tagged with the tooltip as its target, so clicks are ignored until the
        // show, hold and hide steps end.
        if (!DOTween.IsTweening(tooltip)) {
            tooltip.Find("TextDescription").GetComponent<TMP_Text>().text = gameModeModel.description;
            tooltip.Find("TextTimeLeft").GetComponent<TMP_Text>().text = "Ends in " + Helpers.SecondsToTimerString2(CurrentDailyModeEndTime());

            tooltip.gameObject.SetActive(true);
            tooltip.localScale = Vector3.zero;

            var tooltipSequence = DOTween.Sequence();
            tooltipSequence.Append(tooltip.DOScale(new Vector3(-1, 1, 1), 0.3f).SetEase(Ease.OutBack));
            tooltipSequence.AppendInterval(3);
            tooltipSequence.Append(tooltip.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack));
            tooltipSequence.AppendCallback(() => {
                tooltip.gameObject.SetActive(false);
                tooltip.localScale = Vector3.zero;
            });
            tooltipSequence.SetTarget(tooltip);
        }
    }

    private int CurrentDailyModeEndTime() {
        // Start 0, now 90000 gives day 1, ending at 172800, so 82800 s remain.
        return controls.Configurations.general.dailyTournamentSequenceStartTime + (DaysSinceDailyModeStarted() + 1) * 24 * 3600 - Singleton<MetaGameServerManager>.Instance.EstimatedServerTime;
    }
}
