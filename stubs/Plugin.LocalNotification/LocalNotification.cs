// Stand-in for Plugin.LocalNotification (not served here): shows a notification by printing and
// keeping it; Tap is the user's tap on it. The platform head registers the service.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Plugin.LocalNotification
{
    public interface ILocalNotificationService
    {
        void Show(LocalNotification notification);
    }

    public class LocalNotification
    {
        public int NotificationId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ReturningData { get; set; }
    }

    public class LocalNotificationTappedEvent
    {
        public string Data { get; set; }
    }

    public class LocalNotificationService : ILocalNotificationService
    {
        static readonly List<LocalNotification> shown = new List<LocalNotification>();

        public static LocalNotification[] Shown
        {
            get { lock (shown) return shown.ToArray(); }
        }

        public void Show(LocalNotification notification)
        {
            Console.WriteLine($"Notification {notification.NotificationId} [{notification.Title}]: {notification.Description}");
            lock (shown) shown.Add(notification);
        }

        /// <summary>The user taps the notification: the app gets its returning data, on the main thread.</summary>
        public static void Tap(LocalNotification notification) => Device.BeginInvokeOnMainThread(() =>
            MessagingCenter.Send(new LocalNotificationTappedEvent { Data = notification.ReturningData }, typeof(LocalNotificationTappedEvent).FullName));
    }
}
