/*
 * Platforms implement this to show a notification with a title and text.
 */
namespace Zaltatia.Notifications
{
    public abstract class LocalNotificator
    {
        public abstract void CallNotification(string Title, string Text);
    }
}
