/*
 * Builds a trophy cabinet from the user's cup list in two sections: a scrolling list of
 * special-event cups, newest first, and rows of shelves holding core tournament cups. Init
 * rebuilds only on its first call or when the summed cup amount changes, destroying every trophy
 * and shelf it created in the previous build, which it tracks in objectsToDestroyOnReInit. While
 * laying out tournament cups it keeps the trophy whose type matches cupTypeToAnimate, and Animate
 * later plays its reveal on that trophy, so Animate relies on an earlier Init having found that
 * cup type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

public class CupsCabinet : MonoBehaviour
{
    private Transform mastersLeagueCupsCabinet;
    private Transform tournamentCupsCabinet;
    /// <summary>
    /// Every trophy and cloned shelf created by a build, so the next rebuild can remove them before
    /// adding new ones.
    /// </summary>
    private List<Transform> objectsToDestroyOnReInit;
    /// <summary>
    /// Summed amount of all cups at the last rebuild; comparing against it is how Init decides
    /// whether to rebuild.
    /// </summary>
    private int totalCups;
    private string cupTypeToAnimate;
    private SpecialEventTrophy cupToAnimate;

    /// <summary>
    /// Forces the first Init to build even when the user has no cups and the sum equals the default
    /// zero.
    /// </summary>
    private bool firstInit = true;

    private void Awake()
    {
        objectsToDestroyOnReInit = new List<Transform>();
    }

    public void Init(UserState userState, string cupTypeToAnimate = null)
    {
        mastersLeagueCupsCabinet = transform.Find("MastersLeagueCups");
        tournamentCupsCabinet = transform.Find("TournamentCups");
        this.cupTypeToAnimate = cupTypeToAnimate;

        // Replacing a null list on the passed state lets the Sum and Where calls below run on an
        // empty list instead of throwing.
        if (userState.cups == null)
        {
            userState.cups = new List<CupModel>();
        }

        // Only the total is compared: cups with amounts 2 and 3 give 5, and if the last build also
        // saw 5 nothing is rebuilt, and cupToAnimate keeps the trophy from that build.
        int cupAmountTotal = userState.cups.Sum(cup => cup.amount);
        if (cupAmountTotal != totalCups || firstInit)
        {
            firstInit = false;
            totalCups = cupAmountTotal;
            foreach (Transform trophy in objectsToDestroyOnReInit)
            {
                GameObject.Destroy(trophy.gameObject);
            }
            objectsToDestroyOnReInit.Clear();

            if (mastersLeagueCupsCabinet != null)
            {
                // Ordering by the negated createdAt puts the newest special-event cups first.
                List<CupModel> mastersCups = userState.cups.Where(cup => cup.cupSource == CupSource.SpecialEvent).OrderBy(cup => -cup.createdAt).ToList();
                if (mastersCups.Count > 0)
                {
                    mastersLeagueCupsCabinet.gameObject.SetActive(true);
                    foreach (CupModel cupModel in mastersCups)
                    {
                        SpecialEventTrophy specialEvent = SpecialEventTrophy.CreateTrophy(cupModel.cupType, mastersLeagueCupsCabinet.Find("ScrollView/Viewport/Trophies"));
                        specialEvent.transform.localScale = Vector3.one * 0.9f;
                        specialEvent.Label = cupModel.label;
                        objectsToDestroyOnReInit.Add(specialEvent.transform);
                    }
                    mastersLeagueCupsCabinet.Find("Text").gameObject.SetActive(false);
                    // Moves the masters section to second-to-last among the cabinet's children;
                    // this only happens when there is at least one special-event cup.
                    mastersLeagueCupsCabinet.SetSiblingIndex(transform.childCount - 2);
                }
                else
                {
                    mastersLeagueCupsCabinet.Find("Text").gameObject.SetActive(true);
                    mastersLeagueCupsCabinet.Find("Text").GetComponent<TMP_Text>().text = "Masters league unlocks at  <sprite name=trophy> " + Configurations.GetMastersLeagueTrophyThreshold().ToString();
                }
            }

            if (tournamentCupsCabinet != null)
            {
                List<string> ownedTournamentCups = userState.cups.Where(cup => cup.cupSource == CupSource.Core).Select(delegate (CupModel cupModel)
                {
                    return cupModel.cupType;
                }).ToList();
                // Shows core cup definitions that are either always shown or owned, ordered with
                // "DailyChampion" first, then always-shown cups, then by key; for example
                // DailyChampion, Zeta (always shown) and Alpha (owned only) come out as
                // DailyChampion, Zeta, Alpha.
                List<KeyValuePair<string, CupDefinitionModel>> cupsToShow = Configurations.general.cups.Where(kvp =>
                kvp.Value.source == CupSource.Core
                && (kvp.Value.alwaysShowInProfile || ownedTournamentCups.Contains(kvp.Key))
                ).OrderByDescending(kvp => kvp.Key == "DailyChampion")
                .ThenByDescending(kvp => kvp.Value.alwaysShowInProfile)
                .ThenBy(kvp => kvp.Key).ToList();

                // The "Shelf" child is a template that is cloned for each row and hidden once the
                // cups are placed.
                Transform shelf = tournamentCupsCabinet.Find("Shelf");
                Transform currentShelf = null;
                int cupsOnShelfCount = 0;
                foreach (KeyValuePair<string, CupDefinitionModel> kvp in cupsToShow)
                {
                    // Starts a new shelf for the first cup and after every five, so 12 cups fill
                    // shelves of 5, 5 and 2.
                    if (cupsOnShelfCount == 5 || currentShelf == null) // add new shelf
                    {
                        currentShelf = Instantiate(shelf);
                        currentShelf.SetParent(tournamentCupsCabinet, false);
                        currentShelf.localScale = Vector3.one;
                        currentShelf.gameObject.SetActive(true);
                        objectsToDestroyOnReInit.Add(currentShelf);
                        cupsOnShelfCount = 0;
                    }

                    string cupType = kvp.Key;
                    CupModel cup = userState.cups.Find(match => match.cupType == cupType);
                    bool isAnimated = cupTypeToAnimate == cupType;
                    // Always-shown cups the user does not own still appear, with an amount of 0.
                    int amount = cup == null ? 0 : cup.amount;
                    SpecialEventTrophy tournamentCup = SpecialEventTrophy.CreateTrophy(cupType, currentShelf);
                    tournamentCup.Amount = amount;
                    if (isAnimated)
                    {
                        cupToAnimate = tournamentCup;
                    }

                    var rectTransform = tournamentCup.GetComponent<RectTransform>();
                    // Keeps the trophy's width but fixes its height at 300.
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 300);
                    tournamentCup.transform.localScale = Vector3.one * 0.9f;
                    cupsOnShelfCount += 1;
                }

                shelf.gameObject.SetActive(false);
            }
        }
    }

    public void Animate(Action doneCallback)
    {
        // An override-sorting Canvas on the "Popups" layer at order 120 draws the trophy above the
        // rest of the UI while it animates.
        Canvas canvas = cupToAnimate.gameObject.GetComponent<Canvas>();
        if (canvas == null)
        {
            canvas = cupToAnimate.gameObject.AddComponent<Canvas>();
        }

        canvas.overrideSorting = true;
        canvas.sortingLayerName = "Popups";
        canvas.sortingOrder = 120;

        // A trophy with amount 0 (the first of its kind) gets a different particle effect and a
        // longer timeline; the effect object is destroyed after 10 seconds either way.
        var trophyPS = PrefabManager.InstantiatePrefab<ParticleSystem>(cupToAnimate.Amount == 0 ? PrefabTypes.Tournaments.GrabFirstTournamentTrophyPS : PrefabTypes.Tournaments.GrabTournamentTrophyPS);
        Destroy(trophyPS.gameObject, 10f);

        Sequence seq = DOTween.Sequence();
        // Moves the cabinet down by the trophy's world Y over one second, which brings the trophy,
        // a descendant of the cabinet, to about world Y 0.
        seq.Insert(0, transform.DOMoveY(-cupToAnimate.transform.position.y, 1f).SetEase(Ease.OutSine).SetRelative());
        seq.InsertCallback(1.5f, () =>
        {
            trophyPS.transform.position = cupToAnimate.transform.position + 0.2f * Vector3.up;
            trophyPS.Play();
        });
        // Timeline for a first trophy: particles at 1.5s, trophy animation at 2.5s, exit move from
        // 5s to 6s, callback at 6s; otherwise particles and animation at 1.5s, exit 4s to 5s,
        // callback at 5s.
        seq.InsertCallback(cupToAnimate.Amount == 0 ? 2.5f : 1.5f, () =>
        {
            cupToAnimate.Animate();
        });
        // Sends the cabinet to local Y 5000 with an InBack ease, so it dips briefly before
        // leaving.
        seq.Insert(cupToAnimate.Amount == 0 ? 5f : 4f, transform.DOLocalMoveY(5000, 1f).SetEase(Ease.InBack, 1f));
        seq.InsertCallback(cupToAnimate.Amount == 0 ? 6f : 5f, () =>
        {
            doneCallback();
        });
    }
}
