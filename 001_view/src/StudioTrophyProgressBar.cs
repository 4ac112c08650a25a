using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Trophy Progress Bar For Studio Items
/// Has progress bar, trophy count text, and shows current and total in that range
/// </summary>
public class StudioTrophyProgressBar : MonoBehaviour
{
    protected Image barFill;
    protected TMP_Text barText;

    //trophy icon, punched when the amount changes and used as a target position
    public Transform trophyIcon;

    protected int minTrophies;
    protected int maxTrophies;
    protected int currentAmount;

    //Can be either Current / Total or X / X
    public string barTextTemplate = "%TROPHY_AMOUNT%";

    private void Awake()
    {
        barFill = transform.Find("Fill").GetComponent<Image>();
        barText = transform.Find("TextCount").GetComponent<TMP_Text>();
        trophyIcon = transform.Find("Icon");
    }

    public void Init(int minTrophies, int maxTrophies)
    {
        this.maxTrophies = maxTrophies;
        this.minTrophies = minTrophies;
    }

    public void UpdateProgressBar(int newAmount, bool animate = true)
    {
        if (barFill == null) return;

        //Show maxed out
        newAmount = Mathf.Min(newAmount, maxTrophies);

        //Only update if there's been a change
        if (currentAmount != newAmount || currentAmount == 0)
        {
            var fillAmount = ((float)newAmount - minTrophies) / (maxTrophies - minTrophies);

            if (animate)
            {
                DOTween.To(value => UpdateBarText((int)value), currentAmount, newAmount, 0.5f);

                trophyIcon.DOPunchScale(Vector3.one * 0.25f, 0.8f, 10);
                barFill.DOFillAmount(fillAmount, 0.5f);
            }
            else
            {
                UpdateBarText(newAmount);
                barFill.fillAmount = fillAmount;
            }

            currentAmount = newAmount;
        }
    }

    protected void UpdateBarText(int trophyAmount)
    {
        this.barText.text = barTextTemplate.Replace("%TROPHY_AMOUNT%", trophyAmount.ToString())
            .Replace("%TOTAL_AMOUNT", maxTrophies.ToString());
    }
    
    public void SetProgressBarFill(float percent, string text = "")
    {
        if (this.barFill != null) this.barFill.fillAmount = percent;
        if (this.barText != null) this.barText.text = text;
    }
}
