/*
 * Drives the home-screen card for a master league studio. Awake caches the time label and rank
 * items, then Init starts a season countdown that writes into that label, places or reuses a rank
 * logo, and shows only the progress icon and background halo that match the studio's position in
 * the master league. Awake must run before Init, UpdateRank or the countdown callback, since they
 * all use what it caches.
 */
using ui;
using UnityEngine;
using Match3Engine.Data;
using TMPro;
using MainUser = controls.MainUser;
using UnityEngine.UI;
using utils;
using controls;
using ui.screens;
using services;

public class MastersLeagueHomeScreenItem : StudioSetItemBase
{
    private TMP_Text timeLeftText;
    private MastersLeagueRank[] rankItems;
    private MasterLeagueRankLogos masterLeagueLogo;
    protected override void Awake()
    {
        base.Awake();
        timeLeftText = transform.Find("TimeLeftText").GetComponent<TMP_Text>();
        progressBar.barTextTemplate = "<sprite name=trophy> %TROPHY_AMOUNT% / %TOTAL_AMOUNT";
        rankItems = GetComponentsInChildren<MastersLeagueRank>();
        transform.Find("ButtonPrizes").GetComponent<Button>().onClick.AddListener(OnPrizesClicked);
    }

    public override void Init(int studioIndex, ArenaTrophiesConfig arenaConfig, bool allStudiosView = false)
    {
        base.Init(studioIndex, arenaConfig, allStudiosView);
        var countdown = GetComponent<Countdown>();
        if (countdown == null)
        {
            countdown = gameObject.AddComponent<Countdown>();
        }

        // Removing before adding keeps a single subscription when Init runs again on the same
        // object, because the Countdown found by GetComponent is reused.
        countdown.onCountdownUpdate -= OnCountdownUpdate;
        countdown.onCountdownUpdate += OnCountdownUpdate;
        countdown.StartCountdown(Configurations.general.GetCurrentMasterSeason().endTime, false);

        var logoPlace = transform.Find("LogoPosition");
        // A logo already under LogoPosition is re-initialised for the new arena instead of having
        // a second one created.
        masterLeagueLogo = logoPlace.GetComponentInChildren<MasterLeagueRankLogos>();
        if (masterLeagueLogo == null)
        {
            masterLeagueLogo = MasterLeagueRankLogos.CreateMasterLeagueLogo(arenaConfig.arenaId, logoPlace);
        }
        else
        {
            masterLeagueLogo.Init(arenaConfig.arenaId);
        }

        var progressIcons = progressBar.transform.Find("Icons");
        int myStudioNumber = studioIndex + 1;
        int firstNumber = Configurations.GetMastersLeagueFirstArenaIndex();
        // This reduces to studioIndex - firstNumber. With a first index of 10 and studioIndex 12,
        // index is 2, so only the third icon stays active.
        int index = myStudioNumber - firstNumber - 1;
        for (int i = 0; i < progressIcons.childCount; i++)
        {
            progressIcons.GetChild(i).gameObject.SetActive(index == i);
        }

        int bgIndex = studioIndex - firstNumber;
        var halos = transform.transform.Find("BgContainer");
        for (int i = 0; i < halos.childCount; i++)
        {
            // Integer division groups studios in threes: bgIndex 0 to 2 shows halo 0, 3 to 5 shows
            // halo 1, and so on.
            halos.GetChild(i).gameObject.SetActive(bgIndex/3 == i);
        }
    }

    public void UpdateRank(int newRank)
    {
        foreach (var item in rankItems)
        {
            item.Init(newRank,newRank);
        }
    }

    private void OnCountdownUpdate(int time, string timeText)
    {
        timeLeftText.text = "Season ends in " + Helpers.SecondsToTimerString4(time, false);
    }

    private void OnPrizesClicked()
    {
        var popup = AppManager.Flow.GoToPlace(AppPlace.PopupMasterLeagueStudioRewards).GetComponent<PopupMasterLeagueSeasonRewards>();
        // arenaConfig is inherited, not declared here, so the popup shows rewards for the arena
        // this card was last initialised with.
        popup.Init(arenaConfig);
    }

    public override Vector3 GetProgressBarTargetPosition()
    {
        return progressBar.transform.position;
    }
}
