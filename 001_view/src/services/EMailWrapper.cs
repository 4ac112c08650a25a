using System;
using UnityEngine;

namespace services
{
    /// <summary>Opens a mail to support in the device's mail app, with the device's details under the given text.</summary>
    public static class EMailWrapper
    {
        private const string SUPPORT_ADDRESS = "support@matchmasters.example";
        private const string SUBJECT = "Match Masters support";

        public static void SendEmail(string body)
        {
            var text = string.Format("{0}\n\n--------\nDevice: {1}\nOS: {2}\nVersion: {3}\nUser: {4}", body ?? "",
                SystemInfo.deviceModel, SystemInfo.operatingSystem, controls.Configurations.minorGameVersion,
                controls.MainUser.Instance.GetUserState() != null ? controls.MainUser.Instance.GetUserState().userId : "-");
            Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", SUPPORT_ADDRESS,
                Uri.EscapeDataString(SUBJECT), Uri.EscapeDataString(text)));
        }
    }
}
