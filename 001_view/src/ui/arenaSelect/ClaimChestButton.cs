/*
 * Shows a button for the first unclaimed chest in the user state that is free or came from one of
 * four ad-watch sources, and hides its GameObject when there is none. Init must run first: it
 * wires the click, finds or creates the chest icon under ChestIconPlace and does a first refresh.
 * OnUserStateChanged refreshes on demand. Update bounces the icon every 3 s while a chest is
 * waiting, and a click locks the button for 10 s while the chest is claimed.
 */
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using services;
using UnityEngine;
using UnityEngine.UI;
using utils;
using view.chests;

namespace ui.arenaSelect
{
    public class ClaimChestButton : MonoBehaviour
    {
        private Button button;
        private Transform chestIconsContainer;
        private UnclaimedChestData unclaimedChest;
        private ChestImageIcons chestIcons;
        private float lastBounceTime;
        private float yStartingPos;

        public void Init()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
            chestIconsContainer = transform.Find("ChestIconPlace");
            // The container's starting local Y is kept so the bounce can rise 25 units above it
            // and land back exactly there.
            yStartingPos = chestIconsContainer.localPosition.y;

            // An icon already under the container (its first child) is reused; only an empty
            // container gets a new one, spawned 50 units above the container's origin.
            if (chestIconsContainer.childCount == 0)
            {
                chestIcons = utils.PrefabManager.InstantiatePrefab<ChestImageIcons>(PrefabTypes.Chest.ChestImageIcons);
                chestIcons.transform.SetParent(chestIconsContainer);
                chestIcons.transform.localScale = Vector3.one;
                chestIcons.transform.localPosition = new Vector3(0, 50, 0);
            }
            else
            {
                chestIcons = chestIconsContainer.GetChild(0).GetComponent<ChestImageIcons>();
            }

            // OnUserStateChanged ignores both arguments, so nulls are fine; this fills
            // unclaimedChest and sets visibility at once.
            OnUserStateChanged(null, null);
        }

        private void OnDestroy()
        {
            // Kills tweens targeted at this transform, which includes the 10 s re-enable call from
            // OnClick.
            transform.DOKill(false);
        }

        private void Update()
        {
            // lastBounceTime starts at 0, so the first bounce comes as soon as a chest exists and
            // game time is past 3 s.
            if (unclaimedChest != null && Time.time - lastBounceTime > 3f)
            {
                BouncePiggy();
                lastBounceTime = Time.time;
            }
        }

        public void OnUserStateChanged(UserState oldState, UserState newState)
        {
            UpdateButton();
        }

        private void UpdateButton()
        {
            var userState = controls.MainUser.Instance.GetUserState();

            // When chests is null, the previous unclaimedChest and active state are left as they
            // were.
            if (userState.chests != null)
            {
                // The first match in list order wins; e.g. with [paid chest, free chest], the free
                // chest is shown.
                unclaimedChest = userState.chests.FirstOrDefault(chest => chest.free ||
                                                                          chest.source ==
                                                                          ChestSource.RealAdWatch ||
                                                                          chest.source == ChestSource.PaidAdWatch ||
                                                                          chest.source ==
                                                                          ChestSource.V3VideoAdReward ||
                                                                          chest.source ==
                                                                          ChestSource.V3DailyBonusVideoReward);
                if (unclaimedChest == null)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    gameObject.SetActive(true);
                    chestIcons.DisplayChest(unclaimedChest.tier);
                }
            }
        }

        public void BouncePiggy()
        {
            // A running bounce is not restarted, so calls from Update and OnClick don't stack.
            if (DOTween.IsTweening(chestIconsContainer))
            {
                return;
            }

            // Scale yoyos out and back over 0.4 s. From 0.1 s the icon tilts and rises 25 units
            // over 0.3 s. From 0.3 s it drops back to yStartingPos with a bounce, overlapping the
            // rise by 0.1 s. The sequence ends at 0.6 s.
            var piggySequence = DOTween.Sequence();

            piggySequence.Insert(0, chestIconsContainer.DOScaleX(1.3f, 0.2f).SetLoops(2, LoopType.Yoyo));
            piggySequence.Insert(0, chestIconsContainer.DOScaleY(1.15f, 0.2f).SetLoops(2, LoopType.Yoyo));
            piggySequence.Insert(0.1f, chestIconsContainer.DOPunchRotation(new Vector3(0, 0, 10), 0.5f));
            piggySequence.Insert(0.1f,
                chestIconsContainer.DOLocalMoveY(yStartingPos + 25, 0.3f).SetEase(Ease.OutSine));
            piggySequence.Insert(0.3f,
                chestIconsContainer.DOLocalMoveY(yStartingPos, 0.3f).SetEase(Ease.OutBounce, 0.5f, 2f));

            // Targeting the container is what lets DOTween.IsTweening see this sequence on the
            // next call.
            piggySequence.SetTarget(chestIconsContainer);
        }

        private void OnClick()
        {
            BouncePiggy();

            if (unclaimedChest != null)
            {
                // Disabling the Button component blocks repeat claims; the delayed call turns it
                // back on after 10 s and is tied to transform, so OnDestroy kills it.
                button.enabled = false;
                DOVirtual.DelayedCall(10f, () =>
                {
                    button.enabled = true;
                }).SetTarget(transform);
                // A chest with an id is claimed by id; otherwise it is claimed by tier alone.
                if (unclaimedChest.id != null)
                {
                    ChestOpenView.ClaimChest(unclaimedChest.id, null, false);
                }
                else
                {
                    ChestOpenView.ClaimChest(null, unclaimedChest.tier, false);
                }
            }
        }
    }
}
