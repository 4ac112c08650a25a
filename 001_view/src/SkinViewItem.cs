using System;
using controls;
using DG.Tweening;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinViewItem : MonoBehaviour
{
    private const string SELECT_TWEEN_ID = "SKIN_VIEW_ITEM_SELECT";
    private const string SEEN_PREF_FORMAT = "outfit_seen_{0}";

    public event Action clicked;

    public SkinModel Model { get; private set; }
    public Transform unlockedBadge;
    public Transform gauge;
    public Image imageSkin;

    private Transform selectedFrame;
    private Transform wearingMark;
    private Transform newBadge;

    public void Init(SkinModel skin, int index)
    {
        Model = skin;
        imageSkin = transform.Find("ImageSkin").GetComponent<Image>();
        unlockedBadge = transform.Find("UnlockedBadge");
        gauge = transform.Find("Gauge");
        selectedFrame = transform.Find("Selected");
        wearingMark = transform.Find("Wearing");
        newBadge = transform.Find("New");
        transform.Find("NameText").GetComponent<TMP_Text>().text = skin.name;
        imageSkin.sprite = services.SkinSprites.GetSkin(skin.id);
        GetComponent<Button>().onClick.AddListener(() => clicked?.Invoke());
        SetState();
    }

    public bool IsOwned()
    {
        return MainUser.Instance.GetUserState().purchasedSkins.Contains(Model.id);
    }

    public bool IsWearing()
    {
        return MainUser.Instance.GetUserState().skinId == Model.id;
    }

    public bool IsNew()
    {
        return IsOwned() && PlayerPrefs.GetInt(string.Format(SEEN_PREF_FORMAT, Model.id), 1) == 0;
    }

    public void JustUnlocked()
    {
        PlayerPrefs.SetInt(string.Format(SEEN_PREF_FORMAT, Model.id), 0);
        SetState();
    }

    public void SetState()
    {
        bool owned = IsOwned();
        wearingMark.gameObject.SetActive(IsWearing());
        newBadge.gameObject.SetActive(IsNew());
        unlockedBadge.gameObject.SetActive(owned);
        gauge.gameObject.SetActive(!owned);
        imageSkin.color = owned ? Color.white : Color.gray;
    }

    public void Select()
    {
        PlayerPrefs.SetInt(string.Format(SEEN_PREF_FORMAT, Model.id), 1);
        selectedFrame.gameObject.SetActive(true);
        transform.DOScale(1.2f, 0.2f).SetEase(Ease.OutBack).SetId(SELECT_TWEEN_ID);
        SetState();
    }

    public void Deselect()
    {
        selectedFrame.gameObject.SetActive(false);
        transform.DOScale(1.1f, 0.2f).SetId(SELECT_TWEEN_ID);
        SetState();
    }
}
