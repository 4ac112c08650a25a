using TMPro;
using UnityEngine;

/// <summary>
/// Round counter of the in-game top panel, in the colour of the player who starts the round
/// </summary>
public class UIRounds : MonoBehaviour
{
    private TMP_Text roundText;
    private GameObject tieBreaker;
    private GameObject blueMarker;
    private GameObject redMarker;
    private int roundsCount;

    private void Awake()
    {
        roundText = transform.Find("Text").GetComponent<TMP_Text>();
        tieBreaker = transform.Find("TieBreaker").gameObject;
        blueMarker = transform.Find("Blue").gameObject;
        redMarker = transform.Find("Red").gameObject;
    }

    public void Init(int roundsCount)
    {
        this.roundsCount = roundsCount;
        HideTieBreaker();
        SetRound(true, 0);
    }

    public void SetRound(bool isLeft, int round)
    {
        roundText.text = string.Format("ROUND {0}/{1}", Mathf.Min(round + 1, roundsCount), roundsCount);
        SwitchPlayer(isLeft);
    }

    public void SwitchPlayer(bool isLeft)
    {
        blueMarker.SetActive(isLeft);
        redMarker.SetActive(!isLeft);
    }

    public void ShowTieBreaker()
    {
        roundText.gameObject.SetActive(false);
        tieBreaker.SetActive(true);
    }

    public void HideTieBreaker()
    {
        roundText.gameObject.SetActive(true);
        tieBreaker.SetActive(false);
    }
}
