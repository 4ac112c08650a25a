using System;
using controls;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils.facebook;

namespace ui.friends
{
    public class FacebookConnectPanel : MonoBehaviour
    {
        public event Action<bool> connected;

        private Button connectButton;

        private void Awake()
        {
            connectButton = transform.Find("ButtonConnect").GetComponent<Button>();
            connectButton.onClick.AddListener(OnConnectClicked);
            transform.Find("TextReward").GetComponent<TMP_Text>().text =
                $"<sprite name=coins> {Configurations.general.fbConnectCoinReward} FREE COINS";
        }

        private void OnConnectClicked()
        {
            connectButton.interactable = false;
            FBManager.ConnectToFacebook(result =>
            {
                connectButton.interactable = true;
                connected?.Invoke(result);
            });
        }
    }
}
