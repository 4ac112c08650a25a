/*
 * A single row in the friend invite list. It shows one invitable friend's first name, surname and
 * avatar, and a checkbox whose state callers read and write through IsChecked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using utils.facebook;
using Match3Engine;

namespace ui.friends
{
    public class FriendInviteItem : MonoBehaviour
    {
        private Image avatar;
        private TextMeshProUGUI textName;
        private Image check;
        private TextMeshProUGUI textSurname;

        private bool isChecked = false;

        public FacebookInvitableFriend Friend { get; private set; }

        /// <summary>
        /// The setter keeps the check image's visibility in step with the stored flag, so the UI
        /// never needs a separate refresh.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                check.gameObject.SetActive(isChecked);
            }
        }

        /// <summary>
        /// SetPlayer relies on these references, so it must run after Awake has found the children.
        /// </summary>
        private void Awake()
        {
            avatar = transform.Find("Avatar").GetComponent<Image>();
            textName = transform.Find("TextName").GetComponent<TextMeshProUGUI>();
            textSurname = transform.Find("TextSurname").GetComponent<TextMeshProUGUI>();
            check = transform.Find("Check").GetComponent<Image>();
        }

        public void SetPlayer(FacebookInvitableFriend friend)
        {
            Friend = friend;
            // New rows start selected, so friends are included in the invite unless the user
            // unticks them.
            IsChecked = true;

            // The full name is split into first name and surname, and each part is localized and
            // shown in its own text field.
            textName.text = StringUtilities.LocalizeName(StringUtilities.GetFirstName(friend.Name));
            textSurname.text = StringUtilities.LocalizeName(StringUtilities.GetSurname(friend.Name));

            // The avatar is loaded from the friend's picture URL by the ImageLoader on the same
            // object as the avatar image.
            avatar.GetComponent<ImageLoader>().LoadImage(friend.PicUrl);
        }

        

    }
}
