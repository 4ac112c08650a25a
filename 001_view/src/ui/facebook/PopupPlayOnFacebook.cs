/*
 * A popup that opens one of three external pages, for the social page or one of the two app
 * stores, and then closes itself through the popup base class.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ui.screens;

namespace ui.facebook
{
    public class PopupPlayOnFacebook : PopupItem
    {
        private void Awake()
        {
           // The buttons are looked up by name under the base class content transform, so renaming
           // those children breaks the wiring.
           content.Find("ButtonFacebook").GetComponent<Button>().onClick.AddListener(OnFbClicked);
           content.Find("ButtonGooglePlay").GetComponent<Button>().onClick.AddListener(OnGoogleClicked);
           content.Find("ButtonAppStore").GetComponent<Button>().onClick.AddListener(OnIosClicked);
        }

        void OnFbClicked()
        {
            Application.OpenURL("https://game.example/facebook/");
            Exit();
        }
        void OnGoogleClicked()
        {
            Application.OpenURL("https://game.example/googleplay/");
            Exit();
        }
        void OnIosClicked()
        {
            Application.OpenURL("https://game.example/appstore/");
            Exit();
        }
    }
}
