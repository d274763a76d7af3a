// Plays the phone platform head's part and no more: the platform, the device services the app
// asks DependencyService for, the servers' addresses, then the app.
// Usage: dotnet run --project host [ApiUrl [PaiementApiUrl]]
using System;
using System.Threading;
using Plugin.LocalNotification;
using TelraLia.Services;
using Xamarin.Forms;

namespace TelraLia.Host
{
    public static class Program
    {
        public static App Start(string apiUrl, string paiementApiUrl)
        {
            FormsPlatform.Forms.Init();
            DependencyService.Register<IAudio, Speaker>();
            DependencyService.Register<ILocalNotificationService, LocalNotificationService>();
            Config.ApiUrl = apiUrl;
            Config.PaiementApiUrl = paiementApiUrl;
            // Like the phone, the app lives on the main thread.
            return Device.InvokeOnMainThreadAsync(() => new App()).Result;
        }

        /// <summary>The page on screen: the current page down through navigation and tabs.</summary>
        public static Page Shown(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        public static void Main(string[] args)
        {
            var apiUrl = args.Length > 0 ? args[0] : Config.ApiUrl;
            var app = Start(apiUrl, args.Length > 1 ? args[1] : apiUrl + "/paiement");
            while (app.MainPage == null) Thread.Sleep(50);
            Console.WriteLine("Page: " + Shown(app.MainPage).GetType().Name);
            while (Console.In.ReadLine() != null)
            {
            }
        }
    }

    /// <summary>
    /// Stand-in for the phone's speaker: prints a line for each sound.
    /// </summary>
    public class Speaker : IAudio
    {
        static int played;

        public static int Played => played;

        public void PlayAudio()
        {
            Interlocked.Increment(ref played);
            Console.WriteLine("Sound: notification");
        }
    }
}
