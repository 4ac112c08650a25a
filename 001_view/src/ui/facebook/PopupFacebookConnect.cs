using ui.arenaSelect;
using ui.screens;

namespace ui.facebook
{
    public class PopupFacebookConnect : PopupItem
    {
        private void Awake()
        {
            content.GetComponentInChildren<FBMenuButton>().clicked = BackClicked;
        }
    }
}
