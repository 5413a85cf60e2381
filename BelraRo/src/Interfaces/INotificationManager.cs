/*
 * Updates a notification with a message string, or removes it.
 */
namespace BelraRo.Interfaces
{
    public interface INotificationManager
    {
        void UpdateNotification(string notificationMessage);
        void RemoveNotification();
    }
}
