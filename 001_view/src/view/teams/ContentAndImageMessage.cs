/*
 * Team chat message that adds a sender name and picture to InfoMessage. SetData copies optional
 * sender fields from a Firebase snapshot and then hands the snapshot to the base class. SetView
 * shows "You" for the current user or the stored name otherwise, and loads the Facebook picture or
 * a default image, before the base view runs.
 */
using Firebase.Database;
using Match3Engine;
using Match3Engine.Data;
using UnityEngine;
using UnityEngine.UI;

namespace view.teams
{
    public class ContentAndImageMessage : InfoMessage
        {
            private string teamEntryId;
            private string userId;
            private string userName;
            private string fbUserId;
            private MMText userNameText;
            private utils.ImageLoader userImageLoader;

        protected override void Awake()
        {
            userNameText = transform.Find("UserName").GetComponent<MMText>();
            userImageLoader = transform.Find("UserImage/PlayerImage").GetComponent<utils.ImageLoader>();
            base.Awake();
        }

        /// <summary>
        /// Fields missing from a snapshot keep whatever an earlier SetData stored, since they are
        /// written only when present.
        /// </summary>
        public override void SetData(DataSnapshot snapshot)
        {
            if (snapshot.HasChild("teamEntryId"))
            {
                teamEntryId = snapshot.Child("teamEntryId").Value.ToString();
            }
            if (snapshot.HasChild("userId"))
            {
                userId = snapshot.Child("userId").Value.ToString();
            }
            if (snapshot.HasChild("userName"))
            {
                userName = snapshot.Child("userName").Value.ToString();
            }
            if (snapshot.HasChild("fbUserId"))
            {
                fbUserId = snapshot.Child("fbUserId").Value.ToString();
            }

            base.SetData(snapshot);
        }

        public override void SetView()
            {
                UserState userState = controls.MainUser.Instance.GetUserState();


                // The name is written only while its object is active.
                if (userNameText.gameObject.activeSelf)
                {
                    userNameText.text = (userId == userState.userId) ? "You" : userName;
                }
                // A null or empty Facebook id resets the picture to the loader's default.
                if (string.IsNullOrEmpty(fbUserId))
                {
                    userImageLoader.SetToDefault();
                }
                else
                {
                    userImageLoader.LoadImage(StringUtilities.GetPicURLFromID(fbUserId));
                }

                base.SetView();
            }
    }
}
