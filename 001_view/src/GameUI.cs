using System.Collections.Generic;
using Match3Engine.Data;
using UnityEngine;
using utils;

/// <summary>
/// The in-game UI: the players' UI, the top panel's elements, the onboarding overlays and the controller that runs them
/// </summary>
public static class GameUI
{
    public static UIController Controller { get; private set; }
    public static PlayerUI PlayerLeft { get; private set; }
    public static PlayerUI PlayerRight { get; private set; }
    public static IEnumerable<PlayerUI> Players => new[] { PlayerLeft, PlayerRight };
    public static UIOnboarding Onboarding => UIOnboarding.Instance;

    public static class Elements
    {
        public static UITimer Timer { get; internal set; }
        public static UIEffectRoundStart RoundStart { get; internal set; }
        public static UIEffectSwitchTurn SwitchTurn { get; internal set; }
        public static UIRounds Rounds { get; internal set; }
        public static UITournamentRules TournamentRules { get; internal set; }
        public static UIBottomRules BottomRules { get; internal set; }
        public static Canvas TopPanel { get; internal set; }
        public static Transform Moves { get; internal set; }
        public static Transform Onboarding { get; internal set; }
        public static UIOverlay Overlay { get; internal set; }
    }

    public static void Init(Match3GameData gameData)
    {
        Transform root = PrefabManager.InstantiatePrefab(PrefabTypes.Composition.GameUI).transform;
        root.SetParent(view.GameBuilder.targetTransform);
        root.localPosition = Vector3.zero;
        root.localScale = Vector3.one;

        Elements.TopPanel = root.Find("TopPanel").GetComponent<Canvas>();
        Elements.Timer = root.Find("TopPanel/Timer").GetComponent<UITimer>();
        Elements.Rounds = root.Find("TopPanel/Rounds").GetComponent<UIRounds>();
        Elements.Moves = root.Find("TopPanel/Moves");
        Elements.TournamentRules = root.Find("TopPanel/TournamentRules").GetComponent<UITournamentRules>();
        Elements.BottomRules = root.Find("BottomRules").GetComponent<UIBottomRules>();
        Elements.RoundStart = root.Find("RoundStart").GetComponent<UIEffectRoundStart>();
        Elements.SwitchTurn = root.Find("SwitchTurn").GetComponent<UIEffectSwitchTurn>();
        Elements.Onboarding = root.Find("Onboarding");
        Elements.Overlay = root.Find("Overlay").GetComponent<UIOverlay>();

        PlayerLeft = root.Find("PlayerLeft").GetComponent<PlayerUI>();
        PlayerLeft.isLeft = true;
        PlayerRight = root.Find("PlayerRight").GetComponent<PlayerUI>();
        PlayerRight.isLeft = false;

        Onboarding.Init(gameData.ShowSettings);
        Controller = new DefaultUIController();
    }
}
