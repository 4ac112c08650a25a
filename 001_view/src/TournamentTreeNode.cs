/*
 * Attaches a match view to a node of a tournament bracket whose nodes link to two parents and one
 * child; on Awake the node creates and embeds its match.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using view;
using controls;
using network;
using utils;
using services;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine;


public class TournamentTreeNode : MonoBehaviour
{
    public TournamentTreeNode leftParent;
    public TournamentTreeNode rightParent;
    public TournamentTreeNode child;
    public TournamentMatch match;

    public int depth;

    void Awake()
    {
        // A node with no child is taken as the final and gets the final-match prefab, so child
        // must already be set when Awake runs.
        var prefabType = child == null ? PrefabTypes.Tournaments.TrophyTournament_Match_Final : PrefabTypes.Tournaments.TrophyTournament_Match;
        match = PrefabManager.GetPrefab<TournamentMatch>(prefabType);
        match.node = this;

        // The match is parented under the node and reset to its origin and unit scale, so it
        // appears exactly where the node is placed.
        match.transform.SetParent(transform);
        match.transform.localPosition = Vector3.zero;
        match.transform.localScale = Vector3.one;
    }
}
