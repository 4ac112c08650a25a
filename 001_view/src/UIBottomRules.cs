using Match3Engine.Data;
using TMPro;
using UnityEngine;

/// <summary>
/// Rules of the arena under the board (hidden when the arena has none)
/// </summary>
public class UIBottomRules : MonoBehaviour
{
    public void Init(Match3GameData gameData)
    {
        string rules = gameData.ShowSettings.infoTextPostUnlock;
        gameObject.SetActive(!string.IsNullOrEmpty(rules));
        GetComponentInChildren<TMP_Text>(true).text = rules;
    }
}
