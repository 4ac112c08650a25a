using System;
using ui.screens;
using UnityEngine.UI;

namespace controls
{
    public class UserSuspendedPopup : MenuItem
    {
        public void Init(Action onContactSupport)
        {
            var contactButton = GetComponentInChildren<Button>();
            contactButton.GetComponentInChildren<TMPro.TMP_Text>().text = "CONTACT SUPPORT";
            contactButton.onClick.AddListener(() => onContactSupport());
        }
    }
}
