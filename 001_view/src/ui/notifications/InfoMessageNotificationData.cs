namespace ui.notifications
{
    public class InfoMessageNotificationData
    {
        public string messageTitle;
        public string messageText;
    }
}
