using services;

namespace ui.notifications
{
    public class NotificationData
    {
        public eNotificationMessageType notificationMessageType;
        private object details;

        public NotificationData(eNotificationMessageType notificationMessageType, object details)
        {
            this.notificationMessageType = notificationMessageType;
            this.details = details;
        }

        public T Details<T>()
        {
            return (T)details;
        }
    }
}
