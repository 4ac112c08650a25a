/*
 * Drives the outfits menu screen by refreshing its outfits panel and daily outfit item on first
 * init, on enter and after a claim, and by rebuilding the panel when the user id changes. On a
 * daily outfit claim, the new item goes to index 0 of the panel and is animated: it scales in with
 * a sound, twelve stars fly to it from the collect button, its colour fades up while it shakes,
 * and then it is selected with confetti and a refresh.
 */
using controls;
using DG.Tweening;
using Facebook.Unity;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using TMPro;
using ui.profile;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;
using view.effects;

public class OutfitsScreen : MenuItem
{
    /// <summary>
    /// Set in Awake, and CurrentDailyOutfitId returns an empty string while it is still null.
    /// </summary>
    public static OutfitsScreen        Instance { get; private set; }
    private       OutfitsPanel         outfitsPanel;
    private       DailyOutfitItem      dailyOutfitItem;
    public        bool                 testInit;
    
    private void Awake()
    {
        Instance     = this;
        appPlace     = AppPlace.Outfits;
        outfitsPanel = GetComponentInChildren<OutfitsPanel>();
        dailyOutfitItem = GetComponentInChildren<DailyOutfitItem>();
        // Assigned, not added, so this replaces any earlier claim handler on the item.
        dailyOutfitItem.onDailyOutfitClaimed = OnDailyOutfitClaimed;
        MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
    }

    private void OnUserStateChanged(UserState oldState, UserState newState)
    {
        // Only a change of user id forces a full re-init with true; other state changes are
        // ignored here.
        if (oldState.userId != newState.userId)
        {
            outfitsPanel.Init(true);
        }
    }

    public void UpdateState()
    {
        outfitsPanel.Init(false);
        dailyOutfitItem.UpdateState();
    }

    #region overrides

    public override void FirstInit()
    {
        UpdateState();
    }

    public override Tween Enter()
    {
        UpdateState();
        return base.Enter();
    }

    public override Tween Exit()
    {
        return base.Exit();
    }
    #endregion

    private void OnDailyOutfitClaimed(SkinModel outfitModel)
    {
        var seq = DOTween.Sequence();
        var newOutfit = outfitsPanel.AddOutfitItem(outfitModel, 0);
        newOutfit.unlockedBadge.gameObject.SetActive(false);
        newOutfit.gauge.gameObject.SetActive(false);
        newOutfit.transform.localScale = Vector3.zero;
        newOutfit.JustUnlocked();
        seq.Insert(0f, newOutfit.transform.DOScale(1.1f, 0.4f).SetEase(Ease.OutBack));
        seq.InsertCallback(0f, () => { SoundsManager.PlaySound(SFX.SFX_UNLOCK_OUTFIT, 0f, 0.9f); });
        // With i running from 1 to 12, one star starts every 0.15 s, so the last one starts at 1.8
        // s.
        for (int i = 1; i < 13; i++)
        {
            seq.InsertCallback(i * 0.15f, () =>
            {
                var starItem = PrefabManager.InstantiatePrefab(PrefabTypes.Effects.StarParticle).transform;
                starItem.SetParent(transform);
                starItem.gameObject.SetActive(true);
                starItem.localScale = Vector3.one * 50f;
                starItem.position = dailyOutfitItem.buttonCollect.transform.position;
                starItem.DOMove(newOutfit.imageSkin.transform.position + Vector3.up, 0.8f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    starItem.gameObject.SetActive(false);
                });
            });
        }
        
        
        var shake = newOutfit.imageSkin.GetComponent<_2dxFX_HSV>();
        if (shake == null)
        {
            shake = newOutfit.imageSkin.gameObject.AddComponent<_2dxFX_HSV>();
        }
        // Saturation and brightness start at zero so the skin begins grey and dark, and the tweens
        // below raise both to 1 over 1.8 s.
        shake._HueShift = 0;
        shake._Saturation = 0;
        shake._ValueBrightness = 0;

        var seqSkin = DOTween.Sequence();
        seqSkin.Insert(0f, DOVirtual.Float(0f, 1f, 1.8f, value =>
        {
            shake._Saturation = value;
        }).SetEase(Ease.InQuad));
        seqSkin.Insert(0f, DOVirtual.Float(0f, 1f, 1.8f, value =>
        {
            shake._ValueBrightness = value;
        }).SetEase(Ease.InQuad));
        // 20 yoyo loops of 0.07 s shake the item for 1.4 s, and the even count ends on the scale
        // it had when the shake began.
        seqSkin.Insert(0f, newOutfit.transform.DOScale(1.25f, 0.07f).SetLoops(20, LoopType.Yoyo));
        
        // Runs just before the 1.8 s colour tweens finish, then selects the outfit, shows confetti
        // lowered by 3 units and refreshes the screen.
        seqSkin.InsertCallback(1.75f, () =>
        {
            outfitsPanel.OnSkinClick(newOutfit);
            var fx = OnScreenEffects.ShowConfettiBlast();
            fx.transform.position += Vector3.down * 3f;
            newOutfit.transform.DOPunchScale(Vector3.one * 0.2f, 0.8f);
            UpdateState();
        });
        
        // The skin sequence starts 0.8 s into the outer sequence, after the 0.4 s scale-in has
        // finished.
        seq.Insert(0.8f, seqSkin);
    }

    private void Update()
    {
        // Inspector toggle that refreshes the screen once, forces the daily item to Full and then
        // clears itself.
        if (testInit)
        {
            testInit = false;
            UpdateState();
            dailyOutfitItem.SetState(DailyOutfitItemState.Full);
        }
    }

    public static string CurrentDailyOutfitId()
    {
        if (Instance == null)
        {
            return string.Empty;
        }
        
        return Instance.dailyOutfitItem.dailyOutfitModel.id;
    }
}
