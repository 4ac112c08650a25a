using Match3Engine.Data;
using UnityEngine;

/// <summary>
/// Tournament rules banner, shown in tournament matches only
/// </summary>
public class UITournamentRules : MonoBehaviour
{
    public void Init(Match3GameData gameData)
    {
        gameObject.SetActive(gameData.MatchType == MatchType.Tournament);
    }
}
