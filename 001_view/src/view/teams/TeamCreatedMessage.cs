/*
 * Shows a team-creation chat message: creator ids and timestamp are read from a Realtime Database
 * snapshot, and its button invokes the team title item's Invite.
 */
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;

namespace view.teams
{
    public class TeamCreatedMessage : TeamMessage
    {
        string creatorUserId;
        string creatorTeamEntryId;

        void Awake()
        {
            // TeamChatPanel.Instance must already exist when this wakes, because the listener is
            // bound to its teamTitleItem at that moment.
            transform.Find("Button").GetComponent<Button>().onClick.AddListener(TeamChatPanel.Instance.teamTitleItem.Invite);
        }

        public override void SetData(DataSnapshot snapshot)
        {
            // A missing child leaves the field's earlier value unchanged.
            if (snapshot.HasChild("creatorUserId"))
            {
                creatorUserId = snapshot.Child("creatorUserId").Value.ToString();
            }

            if (snapshot.HasChild("creatorTeamEntryId"))
            {
                creatorTeamEntryId = snapshot.Child("creatorTeamEntryId").Value.ToString();
            }

            if (snapshot.HasChild("timestamp"))
            {
                // Unboxing needs the exact boxed type, so a long is unboxed first, then narrowed
                // to int.
                timestamp = (int)(long)snapshot.Child("timestamp").Value;
            }
        }
    }
}
