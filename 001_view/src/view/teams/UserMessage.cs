/*
 * Renders one chat message from a Firebase snapshot, using the "My" layout when the sender's
 * userId matches the main user's and "Friend" otherwise. SetData reads the optional fields, picks
 * the layout, then hands the snapshot to the base InfoMessage. SetView and SetHeight use the text
 * references that SetMessageTemplate assigns, so SetData must run first.
 */
using Firebase.Database;
using UnityEngine;
using TMPro;
using controls;


namespace view.teams
{
    public class UserMessage : InfoMessage
    {
        private string teamEntryId, userId, userName;
        private Transform container;
        private MMText userNameText;
        /// <summary>
        /// Empty override with no base call; the text references are found per message in
        /// SetMessageTemplate instead.
        /// </summary>
        protected override void Awake(){}

        private void SetMessageTemplate(bool isMe)
        {
            transform.Find("My").gameObject.SetActive(isMe);
            transform.Find("Friend").gameObject.SetActive(!isMe);
            
            // Later lookups, such as BG in SetHeight, go through this container so they reach the
            // visible layout.
            container = transform.Find(isMe ? "My" : "Friend");
            userNameText = container.Find("UserName").GetComponent<MMText>();
            contentText = container.Find("Content").GetComponent<MMText>();
            timeText = container.Find("Time").GetComponent<TextMeshProUGUI>();
        }
        
        public override void SetData(DataSnapshot snapshot)
        {
            // Any field missing from the snapshot keeps its earlier value, which is null on a
            // fresh object.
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
            
            SetMessageTemplate(userId == MainUser.Instance.GetUserState().userId);
            
            base.SetData(snapshot);
        }

        public override void SetView()
        {
            userNameText.text = userId == MainUser.Instance.GetUserState().userId ? "You" : userName;

            base.SetView();
        }

        public override void SetHeight()
        {
            // For example, a preferred height of 120 against a current height of 80 gives diff 40.
            // The root, BG and content each grow by 40, and the time label moves down 40. Boxes
            // only grow, never shrink.
            float diff = contentText.preferredHeight - contentText.GetComponent<RectTransform>().sizeDelta.y;
            if (diff > 0)
            {
                foreach (var item in new Transform[]{transform, container.Find("BG"), contentText.transform})
                {
                    var size = item.GetComponent<RectTransform>().sizeDelta;
                    item.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y + diff);
                }
                
                timeText.transform.localPosition = new Vector3(timeText.transform.localPosition.x, timeText.transform.localPosition.y - diff, timeText.transform.localPosition.z);
            }
        }
    }
}
