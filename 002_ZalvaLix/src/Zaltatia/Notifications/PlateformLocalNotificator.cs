/*
 * Shows a local notification through the LocalNotifications plugin with the given title and text,
 * always with id 1 and set for 15 seconds after the call.
 */
using System;
using Ixsatra;
using Plugin.LocalNotifications;
using Plugin.LocalNotifications.Abstractions;

namespace Zaltatia.Notifications
{
    public class PlateformLocalNotificator:LocalNotificator
    {
        public override void CallNotification(string Title, string Text)
        {
            var impl = Plugin.LocalNotifications.CrossLocalNotifications.Current;

            CrossLocalNotifications.Current.Show(Title, Text, 1, notifyTime: DateTime.Now.AddSeconds(15));
        }
    }
}
