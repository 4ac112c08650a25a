/*
 * Shows one player's board helper buttons and reports clicks through HelperClicked. Init finds a
 * child button per supported type by the type's name, shows only unlocked ones and sets their
 * first state. SetHelperState then raises, lowers or greys a button and refreshes its uses badge.
 * Init must run first, since later calls index the dictionary it fills.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerHelpers : MonoBehaviour {
    public event Action<BoardAbilityType> HelperClicked;
    
    /// <summary>
    /// Overwritten on each Init loop pass, so it ends as the last supported button's Y; every state
    /// tween moves buttons to this one value.
    /// </summary>
    private float layoutPositionY;
    private Dictionary<BoardAbilityType, Button> buttons = new Dictionary<BoardAbilityType, Button>();
    /// <summary>
    /// Only helpers that start with more than one use get a count badge: 1 use shows none, 3 uses
    /// show "3".
    /// </summary>
    private List<BoardAbilityType> activeBadges = new List<BoardAbilityType>();
    
    private static BoardAbilityType[] supportedTypes = new [] {
        BoardAbilityType.Shuffler,
        BoardAbilityType.Teleport,
        BoardAbilityType.Hammer
    };
    
    private void InitTest() {
        var unlockedHelpers = new Dictionary<BoardAbilityType, int> {
            {BoardAbilityType.Shuffler, 1},
            {BoardAbilityType.Teleport, 1},
        };
        
        Init(true, unlockedHelpers);
    }
    
    public void Init(bool isLeft, Dictionary<BoardAbilityType, int> unlockedHelpers) {
        var posX = isLeft ? 1 : -1;
        foreach (BoardAbilityType helperType in supportedTypes) {
            var button = transform.Find(helperType.ToString()).GetComponent<Button>();
            buttons[helperType] = button;

            var isAvailable = unlockedHelpers.ContainsKey(helperType);
            button.gameObject.SetActive(isAvailable);
            layoutPositionY = button.transform.localPosition.y;
            
            if (isAvailable) {
                button.onClick.AddListener(() => { OnHelperClicked(helperType); });
                var uses = unlockedHelpers[helperType];
                if (uses > 1) activeBadges.Add(helperType);
                SetHelperState(helperType, uses == 0 ? HelperButtonState.Used : HelperButtonState.Available, uses);
            }
        }
    }

    public void SetInteractable(bool interactable) {
        foreach (var button in buttons.Values) {
            button.interactable = interactable;
        }
    }

    private void OnHelperClicked(BoardAbilityType helperType) {
        if (HelperClicked != null) HelperClicked(helperType);
    }
    
    public void SetFocus(bool focus) {
        // Overwrites every child Image and TMP text colour with white or grey 0.8, replacing any
        // tint set elsewhere.
        var alphaVal = focus ? 1f : 0.8f;
        var alphaColor = new Color(alphaVal, alphaVal, alphaVal, 1);
        foreach (var image in GetComponentsInChildren<Image>()) {
            image.color = alphaColor;
        }

        foreach (var text in GetComponentsInChildren<TMP_Text>()) {
            text.color = alphaColor;
        }
    }
    
    public void SetHelperState(BoardAbilityType helperType, HelperButtonState state, int usesLeft) {
        // Throws for a type Init did not register, since the dictionary indexer is used.
        var button = buttons[helperType];
        var badge = button.transform.Find("Badge");
        var hasBadge = activeBadges.Contains(helperType);
        // Rechecked on each call against activeBadges, which only Init fills, so a helper without
        // a badge at Init never gains one.
        badge.gameObject.SetActive(hasBadge);
        if (hasBadge) {
            badge.Find("Text").GetComponent<TMP_Text>().text = usesLeft.ToString();
        }
        
        switch (state) {
            case HelperButtonState.Available:
                button.transform.DOLocalMoveY(layoutPositionY, 0.3f);
                break;
            
            case HelperButtonState.Selected:
                button.transform.DOLocalMoveY(layoutPositionY + 20, 0.3f);
                break;
            
            case HelperButtonState.Used:
                button.transform.DOLocalMoveY(layoutPositionY, 0.3f);
                // Greys the icon by dropping saturation to 0; the other states do not set it back.
                button.transform.GetComponentInChildren<_2dxFX_HSV>()._Saturation = 0;
                break;
        }
    }

    public Transform GetHelperTransform(BoardAbilityType type) {
        // GetComponentInChildren also checks the button's own object, so this is the first Image
        // found there or below.
        return buttons[type].GetComponentInChildren<Image>().transform;
    }
}
