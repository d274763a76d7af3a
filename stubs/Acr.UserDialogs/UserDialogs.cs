// Stand-in for Acr.UserDialogs (not served here): the phone's dialogs. Alerts and toasts are
// written to standard output and kept in order; an alert completes as if OK was tapped.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title);

        void HideLoading();

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        void Toast(string message, TimeSpan dismissTimer);
    }

    public class UserDialogs : IUserDialogs
    {
        static readonly List<string> shown = new List<string>();

        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>Every alert and toast message shown so far.</summary>
        public static string[] Shown
        {
            get { lock (shown) return shown.ToArray(); }
        }

        public void ShowLoading(string title)
        {
        }

        public void HideLoading()
        {
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Show($"Alert [{title}]: {message}", message);
            return Task.CompletedTask;
        }

        public void Toast(string message, TimeSpan dismissTimer) => Show("Toast: " + message, message);

        static void Show(string line, string message)
        {
            Console.WriteLine(line);
            lock (shown) shown.Add(message);
        }
    }
}
