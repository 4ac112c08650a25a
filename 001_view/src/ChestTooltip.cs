using DG.Tweening;
using Match3Engine.Models;
using TMPro;
using UnityEngine;

public class ChestTooltip : MonoBehaviour
{
    private const float SHOW_DURATION = 3f;

    // Shows what the chest holds (name, coins range, boosters) and hides again after a while.
    public void ShowTooltip(ChestTierModel chestTierModel)
    {
        transform.Find("Title").GetComponent<TMP_Text>().text = chestTierModel.name;
        transform.Find("Coins").GetComponent<TMP_Text>().text = chestTierModel.coinsRange != null && chestTierModel.coinsRange.Length > 1
            ? $"<sprite name=coin> {chestTierModel.coinsRange[0]}-{chestTierModel.coinsRange[1]}"
            : string.Empty;
        transform.Find("Boosters").GetComponent<TMP_Text>().text = $"x{chestTierModel.BoostersAmount()} boosters";

        DOTween.Kill(this);
        gameObject.SetActive(true);
        transform.localScale = Vector3.zero;
        var sequence = DOTween.Sequence().SetTarget(this);
        sequence.Append(transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack));
        sequence.AppendInterval(SHOW_DURATION);
        sequence.Append(transform.DOScale(0f, 0.2f));
        sequence.AppendCallback(() => gameObject.SetActive(false));
    }
}
