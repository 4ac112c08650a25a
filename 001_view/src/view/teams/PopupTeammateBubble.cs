/*
 * Shows a small popup at a teammate's position that offers promote and kick actions, enabling each
 * button by comparing the current user's role with the teammate's. Each action disables its
 * button, opens a confirmation popup and, on yes, calls the server. A successful response notifies
 * listeners through onPromoted or onRemoved and leaves the bubble through BackClicked; a "no"
 * answer or a failed response re-enables the button. Init must run with the teammate entry before
 * either button is used, because both handlers read teamEntry.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using services;
using System;
using System.Collections.Generic;
using TMPro;
using ui.notifications;
using ui.screens;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace view.teams
{
    public class PopupTeammateBubble : PopupItem
    {
        private Image bg;
        private Button promoteButton;
        private Button kickButton;

        /// <summary>
        /// Set by Init; the handlers read its role, id and user name.
        /// </summary>
        private TeamEntryModel teamEntry;
        /// <summary>
        /// Receives the entry parsed from the response's "teamEntry" field and is skipped when that
        /// field is absent or JSON null.
        /// </summary>
        public Action<TeamEntryModel> onPromoted;
        public Action onRemoved;

        private void Awake()
        {
            appPlace = AppPlace.PopupTeammateBubble;
            // Names PopupConfirmation, the popup that Promote and Kick both open over this bubble.
            allowedPopupOnTop = new List<AppPlace>() { AppPlace.PopupConfirmation };

            bg = content.Find("BG").GetComponent<Image>();

            promoteButton = content.Find("PromoteButton").GetComponent<Button>();
            kickButton = content.Find("KickButton").GetComponent<Button>();

            promoteButton.onClick.AddListener(Promote);
            kickButton.onClick.AddListener(Kick);
        }

        public override Tween Enter()
        {
            InitEnter();
            // Starting from zero lets the OutBack ease below grow the content to full size with a
            // slight overshoot.
            content.localScale = Vector3.zero;

            var tween = DOTween.Sequence().SetTarget(this);

            SoundsManager.PlaySound(SFX.SFX_ONBOARDING_BUBBLE_APPEAR, 0f, 0.9f);

            tween.Insert(0, content.DOScale(1f, 0.3f).SetEase(Ease.OutBack));

            // Placed at the sequence's full duration (0.3 s here), so entered fires only after the
            // scale-in ends.
            tween.InsertCallback(tween.Duration(true), () =>
            {
                entered?.Invoke();
            });

            return tween;
        }

        public void Init(TeamEntryModel p_teamEntry, Vector3 worldPosition)
        {
            teamEntry = p_teamEntry;

            content.position = worldPosition;

            UserState myUserState = controls.MainUser.Instance.GetUserState();

            // Requires a strictly higher role, so two members of equal role cannot kick each
            // other.
            kickButton.interactable = myUserState.teamEntry.role > teamEntry.role;

            // Only an owner may promote, and only members below Owner: those below Admin become
            // admin, while the rest (Admin up to but not including Owner) receive ownership.
            if (myUserState.teamEntry.role == EntryRoles.Owner && teamEntry.role < EntryRoles.Owner)
            {
                promoteButton.interactable = true;
                promoteButton.GetComponentInChildren<TMP_Text>().text = teamEntry.role < EntryRoles.Admin ? "Promote to admin" : "Give ownership";
            }
            else promoteButton.interactable = false;
        }

        private void Promote()
        {
            // Disabled at once so repeated taps cannot stack confirmations; onNo or a failed
            // response turns it back on.
            promoteButton.interactable = false;
            PopupConfirmation confirmation = controls.AppManager.Instance.flow.GoToPlace(AppPlace.PopupConfirmation).GetComponent<PopupConfirmation>();

            confirmation.SetText(string.Format(teamEntry.role < EntryRoles.Admin ? "Are you sure you want to promote {0} to admin?" : "Are you sure you want give your ownership to {0}?", teamEntry.userName), null, null);

            confirmation.onYes = () =>
            {
                // Repeats the role test from Init to choose between the promote and
                // ownership-transfer requests.
                if (teamEntry.role < EntryRoles.Admin)
                {
                    MetaGameServerManager.Instance.PromoteTeamMember(teamEntry.teamEntryId, (r) =>
                    {
                        confirmation.Close();
                        promoteCallback(r);
                    });
                }
                else
                {
                    MetaGameServerManager.Instance.GiveTeamOwnership(teamEntry.teamEntryId, (r) =>
                    {
                        confirmation.Close();
                        promoteCallback(r);
                    });
                }
            };

            confirmation.onNo = () =>
            {
                promoteButton.interactable = true;
            };
        }

        private void promoteCallback(MetaGameNetworkResponse r)
        {
            if (r.isSuccessful)
            {
                // Checks both a missing key and an explicit null before deserializing.
                if (onPromoted != null && r.responseData["teamEntry"] != null && r.responseData["teamEntry"].Type != JTokenType.Null)
                {
                    TeamEntryModel newData = JsonConvert.DeserializeObject<TeamEntryModel>(r.responseData["teamEntry"].ToString(), new JsonSerializerSettings { ContractResolver = new CustomJsonResolver() });
                    onPromoted(newData);
                }
                // Runs on any success, whether or not a listener was notified.
                BackClicked();
            }
            else promoteButton.interactable = true;
        }

        private void Kick()
        {
            kickButton.interactable = false;
            PopupConfirmation confirmation = controls.AppManager.Instance.flow.GoToPlace(AppPlace.PopupConfirmation).GetComponent<PopupConfirmation>();

            confirmation.SetText(string.Format("Are you sure you want to kick {0}?", teamEntry.userName), null, null);

            confirmation.onYes = () =>
            {
                MetaGameServerManager.Instance.KickTeamMember(teamEntry.teamEntryId, (r) =>
                {
                    // The confirmation closes before the result is checked, so on failure the user
                    // returns to this bubble with kick enabled again.
                    confirmation.Close();

                    if (r.isSuccessful)
                    {
                        if (onRemoved != null) onRemoved();
                        BackClicked();
                    }
                    else kickButton.interactable = true;
                });
            };

            confirmation.onNo = () =>
            {
                kickButton.interactable = true;
            };
        }
    }
}
