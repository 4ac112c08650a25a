/*
 * An exit confirmation popup: the exit button quits the application, and the return button closes
 * the popup through the base class's BackClicked.
 */
using ui.screens;
using UnityEngine;
using UnityEngine.UI;

namespace ui.arenaSelect
{
    public class PopupExitGame : PopupItem
    {
        private Button buttonExit;
        private Button buttonReturn;

        private void Awake()
        {
            buttonExit = content.Find("ButtonExit").GetComponent<Button>();
            buttonReturn = content.Find("ButtonReturn").GetComponent<Button>();

            buttonExit.onClick.AddListener(OnExitClick);
            buttonReturn.onClick.AddListener(OnReturnClick);
        }

        private void OnExitClick()
        {
            // Application.Quit has no effect in the Unity editor, only in a built player.
            Application.Quit();
        }

        private void OnReturnClick()
        {
            BackClicked();
        }
    }
}
