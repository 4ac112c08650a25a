/*
 * Shows one studio stage card. Awake finds the lamps, sign, main image and an optional season
 * rewards button by fixed child paths. Init then writes the studio number and trophy range onto
 * the sign and attaches a master league logo. TurnLights lights or dims the card, lamps and logo
 * together, and AnimateLamps swings the lamps. EnableRewardsInfo and ShowTrophyRange reveal parts
 * that start hidden.
 */
using DG.Tweening;
using DG.Tweening.Core;
using ui;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ui.Studios;
using Match3Engine.Data;

/// <summary>
/// Displays the info about a stage: trophy range, progress bar, lamps and master league logo
/// </summary>
public class StudioSetItem : StudioSetItemBase
{
    public Transform leftLamp;
    public Transform rightLamp;
    public Image mainImage;
    Transform sign;

    TMP_Text signText, trophyRange;

    MasterLeagueRankLogos masterLeagueLogo;

    protected override void Awake()
    {
        this.leftLamp = transform.Find("LightsHolder/LeftLamp");
        this.rightLamp = transform.Find("LightsHolder/RightLamp");
        this.sign = transform.Find("LightsHolder/Sign");

        base.Awake();

        if (transform.Find("MainImage") != null) mainImage = transform.Find("MainImage")
            .GetComponent<Image>();

        // Wired here only when the base class left the button unset. The click calls whatever
        // OnSeasonRewardsClicked holds at click time, so EnableRewardsInfo can set the callback
        // later.
        if (seasonRewardsButton == null && transform.Find("SeasonRewardsButton") != null)
        {
            this.seasonRewardsButton = transform.Find("SeasonRewardsButton").GetComponent<Button>();
            seasonRewardsButton.gameObject.SetActive(false);
            this.seasonRewardsButton.onClick.AddListener(() =>
            {
                OnSeasonRewardsClicked?.Invoke();
            });
        }
    }

    public virtual void AnimateLamps()
    {
        // Each lamp swings to ±45 degrees over 4 seconds and back, endlessly. The right lamp
        // starts 0.3 s later so the two move out of step. SetTarget(this) ties both tweens to this
        // component.
        this.leftLamp.DORotate(new Vector3(0, 0, -45), 4.0f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetTarget(this);
        this.rightLamp.DORotate(new Vector3(0, 0, 45), 4.0f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(0.3f).SetTarget(this);
    }

    public override void Init(int studioIndex, ArenaTrophiesConfig trophyConfig, bool allStudiosView = false)
    {
        base.Init(studioIndex, trophyConfig, allStudiosView);

        this.signText = sign.Find("SignText").GetComponent<TMP_Text>();
        // Studio 0 gets no sign.
        this.sign.gameObject.SetActive(studioIndex > 0);

        if (sign != null && studioIndex > 0)
        {
            this.trophyRange = this.sign.Find("TrophiesText").GetComponent<TMP_Text>();
            // Stays hidden until ShowTrophyRange is called.
            trophyRange.gameObject.SetActive(false);

            var arenaDef = controls.Configurations.GetArenaById(trophyConfig.arenaId);

            this.signText.text = "studio " + studioIndex;

            // A master league stage in the all-studios view shows an open range, e.g. minTrophies
            // 4000 gives "4000+". Other stages show both bounds, e.g. "1000-1999".
            if (trophyConfig.masterLeagueSeasonReward != null && allStudiosView)
            {
                trophyRange.text = $"<sprite name=trophy>{trophyConfig.minTrophies}+";
                seasonRewardsButton.GetComponentInChildren<TMP_Text>().text = arenaDef.name + " Rewards";
            }

            else trophyRange.text = $"<sprite name=trophy>{trophyConfig.minTrophies}-{trophyConfig.maxTrophies}";
        }

        Transform logoPositionObj = transform.Find("MainImage/LogoPosition");
        if (logoPositionObj != null)
        {
            this.masterLeagueLogo = MasterLeagueRankLogos.CreateMasterLeagueLogo(trophyConfig.arenaId, logoPositionObj);
            masterLeagueLogo.transform.localScale = Vector3.one * 0.85f;
        }
    }

    public void EnableRewardsInfo(System.Action rewardsClickCallback)
    {
        if (seasonRewardsButton != null)
        {
            seasonRewardsButton.gameObject.SetActive(true);
            OnSeasonRewardsClicked = rewardsClickCallback;
        }
    }

    public virtual void TurnLights(bool on, float? color = null)
    {
        // An explicit value overrides the default grey level of 1 when on or 0.3 when off, so
        // TurnLights(false, 0.6f) tints with 0.6.
        var grayscale = color ?? (on ? 1f : 0.3f);

        if (mainImage != null)
        {
            // Inactive children are included, so images shown later already carry the tint.
            var images = mainImage.GetComponentsInChildren<Image>(true);
            foreach (var img in images)
            {
                img.color = new Color(grayscale, grayscale, grayscale, 1);
            }
        }

        // A zero duration applies the glow alpha of 0.2 or 0 at once.
        leftLamp.Find("LeftLight").GetComponent<Image>().DOFade(on ? 0.2f : 0f, 0);
        rightLamp.Find("RightLight").GetComponent<Image>().DOFade(on ? 0.2f : 0f, 0);

        var leftLampImg = leftLamp.GetComponent<Image>();
        var rightLampImg = rightLamp.GetComponent<Image>();

        // The lamp bodies ignore the color argument and always use 0.3 grey when off.
        leftLampImg.color = on ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
        rightLampImg.color = on ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);

        if (masterLeagueLogo != null) masterLeagueLogo.TurnLights(on);
    }

    public void ShowTrophyRange()
    {
        if (trophyRange != null) trophyRange.gameObject.SetActive(true);
    }
}
