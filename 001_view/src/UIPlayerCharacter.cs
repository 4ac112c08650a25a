/*
 * Drives one player's character in the match UI. Init parks the character outward and below its
 * resting spot and wires the side's button; EnterScreen tweens it home, while Rebuild snaps it
 * straight there. On the left, the stats button toggles the emotes panel and a separate emotes
 * button pops in through ShowOpenEmotesButton. On the right, the stats button opens a stats popup.
 * Awake must cache the CharacterControl before Init runs, and after Rebuild any EnterScreen does
 * nothing.
 */
using DG.Tweening;
using Match3Engine.Models;
using services;
using UnityEngine;
using UnityEngine.UI;

using view;
using view.player;
using ui.profile;

using controls;

public class UIPlayerCharacter : MonoBehaviour {
    private CharacterControl characterControl;

    private PlayerClientControl player;
    private Button openEmotesButton;

    /// <summary>
    /// Shared by every instance; Rebuild copies it into DoNotDisturb on the right-side character
    /// only.
    /// </summary>
    public static bool OpponentCharacterDoNotDesturbForRebuild = false;
    private bool isLeft;
    /// <summary>
    /// Resting local position, captured after characterControl.Init; EnterScreen and Rebuild both
    /// return the character to it.
    /// </summary>
    private Vector3 originalPos;
    private bool isRebuild;
    private bool isOpenEmotesButtonVisible;
    private EmotesPanelController emotesPanel;

    private void Awake() {
        characterControl = GetComponent<CharacterControl>();
    }

    public void Init(SkinModel skinModel, bool isLeft, PlayerClientControl player) {
        this.player = player;
        this.isLeft = isLeft;

        emotesPanel = view.GameBuilder.EmotesPopup.GetComponent<EmotesPanelController>();
        characterControl.Init(skinModel, isLeft, true);
        originalPos = characterControl.transform.localPosition;
        // Starts outward and lower: a left character resting at (100, 0) begins at (-200, -45),
        // and EnterScreen tweens it back from there.
        characterControl.transform.localPosition += new Vector3((isLeft ? -1 : 1) * 300, -45);

        isOpenEmotesButtonVisible = false;
        if (isLeft) {
            openEmotesButton = transform.Find("OpenEmotesButton").GetComponent<Button>();
            openEmotesButton.gameObject.SetActive(false);
            transform.Find("OpenStatsButton").GetComponent<Button>().onClick.AddListener(ShowEmotePanel);
        }
        else {
            transform.Find("OpenStatsButton").GetComponent<Button>().onClick.AddListener(OnShowStatsClicked);
        }
    }

    public void Rebuild() {
        isRebuild = true;

        characterControl.transform.localPosition = originalPos;
        if (!isLeft) {
            characterControl.DoNotDisturb = OpponentCharacterDoNotDesturbForRebuild;
        }
        ShowOpenEmotesButton();
    }

    private void InitTest() {
        var skinModelTest = new SkinModel {
            id = "bunny-wonder-woman",
		
            character = "bunny",
            name = "Wonder Bunny",
            spine = "wonder woman",
		
            coinPrice = 1500,
            isVip = true,
            partsAmount = 4,
            rarity = 2,
        };
		
        characterControl.Init(skinModelTest, true, true);
    }

    public void SetFocus(bool focus) {
        characterControl.SetSpotlight(focus, focus);
    }

    public void ShowEmote(string emoteId, bool isSound = true, bool useMainStack = true) {
        characterControl.ShowEmote(emoteId, isSound, useMainStack);
    }

    private void OnEmoteSelected(string selectedEmoteIde) {
        ShowEmote(selectedEmoteIde, true);
    }

    public void EnterScreen(float delay = 0) {
        // After Rebuild the character already sits at originalPos, so the entry tween is skipped.
        if (isRebuild) {
            return;
        }
        
        var moveDuration = 1f;
        var idleCount = 5;
        var inOutMoveRange = 20f;
        var inOutShake = (isLeft ? -1 : 1) * 5f;
        var inOutDuration = 0.5f;
        var inIdleDuration = 1f;

        // Each half bob lasts 1 / 5 / 2 = 0.1 s, so five up-and-down bobs fill exactly the 1 s
        // horizontal slide.
        var idleY = moveDuration / idleCount / 2;
        // Read from the lowered position (originalPos.y - 45 after Init), so the bobbing happens
        // below resting height until the final rise.
        var originalPosY = characterControl.transform.localPosition.y;
        var originalPosX = originalPos.x;

        // 0.125 s: the shake goes out for 0.125, across for 0.25 and back for 0.125, filling the
        // 0.5 s inOutDuration.
        var shakeIntervalDuration = inOutDuration / 4;
        var sequence = DOTween.Sequence();
        sequence.AppendInterval(delay);

        for (int i = 0; i < idleCount; i++) {
            sequence.Append(characterControl.transform.DOLocalMoveY(originalPosY + inOutMoveRange, idleY)
                .SetEase(Ease.OutSine));
            sequence.Append(characterControl.transform.DOLocalMoveY(originalPosY, idleY).SetEase(Ease.InSine));
        }

        sequence.Insert(delay, characterControl.transform.DOLocalMoveX(originalPos.x, moveDuration));
        // For a left character inOutShake is -5, so it first overshoots to x + 5, then swings to x
        // - 5.
        sequence.Append(characterControl.transform.DOLocalMoveX(originalPosX - inOutShake, shakeIntervalDuration)
            .SetEase(Ease.OutSine));
        sequence.Append(characterControl.transform.DOLocalMoveX(originalPosX + inOutShake, shakeIntervalDuration * 2)
            .SetEase(Ease.InOutSine));
        sequence.Append(characterControl.transform.DOLocalMoveX(originalPosX, shakeIntervalDuration)
            .SetEase(Ease.InOutSine));
        // Starts together with the shake and rises over 1 s to the resting Y, outlasting the 0.5 s
        // shake.
        sequence.Insert(moveDuration + delay,
            characterControl.transform.DOLocalMoveY(originalPos.y, inIdleDuration));
    }

    private void OnShowStatsClicked() {
        if (Onboarding.IsInAcademy) {
            return;
        }
        
        var popupStats = AppManager.Instance.flow.GoToPlace(AppPlace.PopupStats).GetComponent<PopupStats>();
        // The left side reads MainUser's state directly; the other side loads stats by the
        // opponent's userId.
        if (isLeft) {
	        popupStats.ShowStats(MainUser.Instance.GetUserState(), false);
        }
        else {
	        popupStats.LoadAndShowUserStats(player.UserState.userId, player.UserState.isInPhase);
        }
    }

    public void SetMuteState(bool isMuted) {
        characterControl.DoNotDisturb = isMuted;
    }

    private void ShowEmotePanel() {
        if (isOpenEmotesButtonVisible && emotesPanel != null) {
            emotesPanel.TogglePanel();
        }
    }

    public void ShowOpenEmotesButton() {
        // openEmotesButton is only looked up on the left side, so a right-side call does nothing;
        // the flag makes the pop-in and its wiring happen at most once.
        if (!isOpenEmotesButtonVisible && openEmotesButton != null) {
            isOpenEmotesButtonVisible = true;
            openEmotesButton.gameObject.SetActive(true);
            var imageTransform = openEmotesButton.transform.Find("Image");
            imageTransform.localScale = Vector3.zero;
            // Negative X scale mirrors the image. Emote selection and clicks are wired only when
            // the pop-in finishes, so taps during the 0.3 s animation do nothing.
            imageTransform.DOScale(new Vector3(-1, 1, 1), 0.3f).SetEase(Ease.OutBack).OnComplete(()=> {
                emotesPanel.EmoteSelected += OnEmoteSelected;
                openEmotesButton.onClick.AddListener(this.ShowEmotePanel);
            });
        }
    }
}
