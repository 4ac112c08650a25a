namespace ui.friends
{
    public class FacebookInvitableFriend
    {
        public string Name;
        public string PicUrl;
    }
}
