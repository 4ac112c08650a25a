using ui.arenaSelect;
using ui.screens;

namespace ui.facebook
{
    public class PopupFacebookLike : PopupItem
    {
        private void Awake()
        {
            content.GetComponentInChildren<FBMenuButton>().clicked = BackClicked;
        }
    }
}
