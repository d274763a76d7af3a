using System;
using System.Threading.Tasks;
using Plugin.LocalNotification;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraLia
{
    public partial class App : PrismApplication
    {
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        public static new App Current => Application.Current as App;

        private async Task navigateToMainPage()
        {
            try
            {
                var token = await SecureStorage.GetAsync("oauth_token");
                var username = await SecureStorage.GetAsync("username");

                if (token != null && username != null)
                    await NavigationService.NavigateAsync("/NavigationPage/MainTabbedPage");
                else
                    await NavigationService.NavigateAsync("NavigationPage/LoginPage");
            }
            catch (Exception)
            {
                await NavigationService.NavigateAsync("NavigationPage/LoginPage");
            }
        }

        protected async override void OnInitialized()
        {
            InitializeComponent();

            // Set before any cache access, since the cache's storage location follows this
            // identity.
            MonkeyCache.SQLite.Barrel.ApplicationId = "EvmetiaClient";

            // Subscription key is the event type's full name, so it must match the key the
            // notification plugin publishes under.
            MessagingCenter.Instance.Subscribe<LocalNotificationTappedEvent>(
               this, typeof(LocalNotificationTappedEvent).FullName, LoadPageFromNotification);

            await navigateToMainPage();
        }

        private async void LoadPageFromNotification(LocalNotificationTappedEvent e)
        {
            // Taps on notifications without data leave the current page as it is.
            if (string.IsNullOrWhiteSpace(e.Data))
                return;

            await navigateToMainPage();
        }
    }
}
