/*
 * Shows one player's collected chili icons, one per slot color, and animates them. Start builds a
 * left- or right-side panel and maps each child named after a SlotColor to its ChiliImage. Init
 * hides every icon and subscribes to move-end events, which resync the icons with the control's
 * Collected list. CollectedAnimation flies a hidden icon from a slot into its panel place.
 * FiestaAnimation borrows an icon not already flying, sends it to a target slot and hides it, and
 * the in-use list keeps both animations off the same icon.
 */
using System.Collections.Generic;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using UnityEngine;
using utils;

namespace view
{
    public class SombreroSlamPlayerGUI : PlayerGUI
    {
        Transform SombreroSlamGUITransform;
        SombreroSlamBoard board;
        Dictionary<SlotColor, GameObject> chilisMap;
        List<SlotColor> inUseForCurrentFiestaAnimation;

        protected override void Start()
        {
            base.Start();

            // Capsicum gui elements
            SombreroSlamGUITransform = PrefabManager.InstantiatePrefab(isLeft ? PrefabTypes.Composition.SombreroSlamGUILeft : 
                PrefabTypes.Composition.SombreroSlamGUIRight).transform;
            SombreroSlamGUITransform.transform.SetParent(transform);
            SombreroSlamGUITransform.transform.localPosition = Vector3.zero;
            SombreroSlamGUITransform.transform.localScale = Vector3.one;

            chilisMap = new Dictionary<SlotColor, GameObject>();
            foreach(Transform chiliTransform in SombreroSlamGUITransform.Find("PanelBG/Panel")) {
                // Enum.Parse throws if a child's name is not a SlotColor member, and Add throws on
                // a duplicate color.
                SlotColor c = (SlotColor)System.Enum.Parse(typeof(SlotColor), chiliTransform.name);
                chilisMap.Add(c, chiliTransform.Find("ChiliImage").gameObject);
            }

            inUseForCurrentFiestaAnimation = new List<SlotColor>();
        }

        public override void Init(controls.PlayerClientControl control)
        {
            base.Init(control);
            board = (SombreroSlamBoard)Control.Logic.Board;
            InitCollectedSlots();
            Control.Logic.onPlayerMoveEnd += OnPlayerMoveEnd;
        }

        public override void UpdateAditionalView()
        {
            SetCollectedSigns();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribing stops the logic from calling back into a destroyed view.
            Control.Logic.onPlayerMoveEnd -= OnPlayerMoveEnd;
        }

        void InitCollectedSlots() {
            foreach (GameObject g in chilisMap.Values) {
                g.SetActive (false);
            }
        }

        public void CollectedAnimation(SlotView source) { 
            SlotColor color = source.Slot.color;
            // Skips colors with no icon, icons already shown, and icons taken by a fiesta flight.
            if (!chilisMap.ContainsKey(color) || 
                chilisMap[color].gameObject.activeSelf ||
                inUseForCurrentFiestaAnimation.Contains(color)) { 
                return; 
            }

            Transform chili = chilisMap[color].transform;
            // The icon starts at the slot's world position and world scale, then jumps back to
            // local zero and grows to scale one over 0.4s with an OutBack overshoot.
            chili.position = source.transform.position;
            chili.localScale = source.transform.lossyScale;
            chili.gameObject.SetActive(true);
            chili.DOLocalJump(Vector3.zero, 1, 1, 0.4f);
            chili.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack);
        }

        public void FiestaAnimation(SlotView target) {
            Transform chili = null;
            SlotColor chiliColor = SlotColor.Blue;

            // Initialize 
            foreach (KeyValuePair<SlotColor, GameObject> entry in chilisMap) {
                // Takes the first icon in dictionary order that is not flying. It is marked in use
                // at once, so a second call picks another icon, and if all are in use nothing
                // animates.
                if (!inUseForCurrentFiestaAnimation.Contains(entry.Key)) {
                    chili = entry.Value.transform;
                    chiliColor = entry.Key;
                    inUseForCurrentFiestaAnimation.Add(chiliColor);
                    break; 
                }
            }

            // Animate to target and bounce back if found an idle chili
            if (chili != null) {
                // DOKill(true) completes any running collect tween so its end values cannot
                // override the new sequence.
                chili.DOKill(true);
                Sequence jumpToTarget = DOTween.Sequence();
                // The icon rises to one unit above the target while growing to 1.5x over 1.0s,
                // then settles onto it at normal scale in 0.3s, 1.3s in all.
                jumpToTarget.Append(chili.DOMove(target.transform.position + Vector3.up, 1.0f).SetEase(Ease.OutSine));
                jumpToTarget.Join(chili.DOScale(Vector3.one * 1.5f, 1.0f).SetEase(Ease.OutSine));

                jumpToTarget.Append(chili.DOMove(target.transform.position, 0.3f));
                jumpToTarget.Join(chili.DOScale(Vector3.one, 0.3f));

                // Hide and remove from use 
                jumpToTarget.AppendCallback(delegate { 
                    // The icon is hidden even if its color is collected; the next
                    // SetCollectedSigns shows it again.
                    chili.gameObject.SetActive(false);
                    inUseForCurrentFiestaAnimation.Remove(chiliColor);
                });
            }
        }

        public void SetCollectedSigns() {
            foreach(KeyValuePair<SlotColor, GameObject> entry in chilisMap) {
                entry.Value.transform.localPosition = Vector3.zero;
                entry.Value.transform.localScale = Vector3.one;
                // Collected holds colors as ints, hence the cast. Resetting position and scale
                // first clears any offset a tween left behind.
                entry.Value.SetActive(Control.Collected.Contains((int)entry.Key));
            }
        }

        void OnPlayerMoveEnd(PlayerMoveEndResponse r) {
            SetCollectedSigns();
        }

        public override Sequence ToggleFocus(bool isOn, bool isGameEnd = false)
        {
            return base.ToggleFocus(isOn, isGameEnd);
        }
    }
}
