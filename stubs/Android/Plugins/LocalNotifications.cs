// Stand-in for Plugin.LocalNotifications: the phone's notification tray prints each notification
// when it is due and keeps the ones it has shown.
using System;
using System.Collections.Generic;
using System.Threading;
using Plugin.LocalNotifications.Abstractions;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id, DateTime notifyTime);
    }
}

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new Tray();

        public class Tray : ILocalNotifications
        {
            public static readonly List<string> Shown = new List<string>();
            // Held here so a scheduled notification is not collected before it is due.
            static readonly HashSet<Timer> scheduled = new HashSet<Timer>();

            public void Show(string title, string body, int id, DateTime notifyTime)
            {
                var delay = notifyTime - DateTime.Now;
                Timer timer = null;
                timer = new Timer(state =>
                {
                    string text = title + ": " + body;
                    lock (Shown)
                        Shown.Add(text);
                    Console.WriteLine("[notification " + id + "] " + text);
                    lock (scheduled)
                        scheduled.Remove(timer);
                    timer.Dispose();
                }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                lock (scheduled)
                    scheduled.Add(timer);
                timer.Change(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
