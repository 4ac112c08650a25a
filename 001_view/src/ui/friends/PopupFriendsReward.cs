using controls;
using Match3Engine.Data;
using services;
using ui.screens;
using UnityEngine.UI;
using utils;

namespace ui.friends
{
    public class PopupFriendsReward : PopupItem
    {
        private void Awake()
        {
            appPlace = AppPlace.PopupFriendsReward;

            var list = content.Find("ScrollView").GetComponent<ScrollRect>().content;
            foreach (FriendUserState friend in MainUser.Instance.GetUserState().friendsData)
            {
                var item = PrefabManager.InstantiatePrefab<InvitedFriendRewardListItem>(PrefabTypes.UI.InvitedFriendRewardListItem);
                item.transform.SetParent(list, false);
                item.Init(friend);
            }
        }
    }
}
