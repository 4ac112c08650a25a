using controls;
using Match3Engine.Models;
using network;
using services;
using ui.notifications;
using ui.screens;

namespace ui
{
    public static class PopupRestoreUser
    {
        private static RestoreUserData pending;

        public static bool HavePending()
        {
            return pending != null;
        }

        public static void ShowPending()
        {
            var data = pending;
            pending = null;
            Show(data);
        }

        public static void Show(RestoreUserData data)
        {
            if (data == null)
            {
                return;
            }
            if (AppManager.Flow.CurrentPlace != AppPlace.Home)
            {
                pending = data;
                return;
            }

            var confirmation = AppManager.Flow.GoToPopup(AppPlace.PopupConfirmation).GetComponent<PopupConfirmation>();
            confirmation.SetText($"Restore your account {data.userName}?", "Restore", "Not now");
            confirmation.onYes = () =>
            {
                confirmation.Close();
                MetaGameServerManager.Instance.RestoreUser(data.newUserId, data.code, data.expiry, r =>
                {
                    if (r.isSuccessful)
                    {
                        MetaGameServerManager.Instance.RefreshUserState();
                    }
                    else
                    {
                        NotificationsManager.Instance.EnqueueInfoMessage("Can't restore account", r.failureReason);
                    }
                });
            };
        }
    }
}
