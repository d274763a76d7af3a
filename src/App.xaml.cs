/*
 * Sets up the Prism application by registering the navigable pages and the shared services, then
 * chooses the first screen at startup. During start-up it names the cache, subscribes to
 * local-notification taps and routes the user. If both an OAuth token and a username are in secure
 * storage, the user goes to the tabbed main page; otherwise they go to the login page. A tapped
 * notification with a non-blank payload runs the same routing again.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.LocalNotification;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using TelraLia.Services;
using TelraLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraLia
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Chains to the other constructor with a null initializer, so no platform-specific
        /// registrations are supplied.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// Hides the base Current and returns null when the running application is not an App.
        /// </summary>
        public static new App Current => Application.Current as App;

        private async Task navigateToMainPage()
        {
            try
            {
                // Both values must be non-null to skip login, so a token stored without a username
                // still leads to the login page.
                var token = await SecureStorage.GetAsync("oauth_token");
                var username = await SecureStorage.GetAsync("username");

                // The leading slash makes this an absolute navigation, replacing the current stack
                // with the tabbed page.
                if (token != null && username != null)
                    await NavigationService.NavigateAsync("/NavigationPage/MainTabbedPage");
                else
                    await NavigationService.NavigateAsync("NavigationPage/LoginPage");
            }
            catch (Exception)
            {
                // Any failure reading secure storage is treated like missing credentials.
                await NavigationService.NavigateAsync("NavigationPage/LoginPage");
            }
        }

        protected async override void OnInitialized()
        {
            InitializeComponent();

            MonkeyCache.SQLite.Barrel.ApplicationId = "EvmetiaClient";

            // The subscription is made before the first navigation, so taps are handled from
            // start-up onward.
            MessagingCenter.Instance.Subscribe<LocalNotificationTappedEvent>(
               this, typeof(LocalNotificationTappedEvent).FullName, LoadPageFromNotification);

            await navigateToMainPage();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Every page name used in a navigation URI.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<RegisterPage>();
            containerRegistry.RegisterForNavigation<MainTabbedPage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<OrdonnanceTextPage>();
            containerRegistry.RegisterForNavigation<OrdonnancePicturePage>();
            containerRegistry.RegisterForNavigation<LastRequestPage>();
            containerRegistry.RegisterForNavigation<LastRequestDetailPage>();
            containerRegistry.RegisterForNavigation<ResponseDetailPage>();
            containerRegistry.RegisterForNavigation<ImageViewerPage>();
            containerRegistry.RegisterForNavigation<AbonnementListPage>();
            containerRegistry.RegisterForNavigation<AbonnementPage>();
            containerRegistry.RegisterForNavigation<PaiementDetailPage>();
            containerRegistry.RegisterForNavigation<PaiementOrangeDetailPage>();
            containerRegistry.RegisterForNavigation<PharmacieGardePage>();
            containerRegistry.RegisterForNavigation<PharmacieDetailPage>();
            containerRegistry.RegisterForNavigation<ProfilePage>();

            // Singletons give every view model that resolves these interfaces the same service
            // instance.
            containerRegistry.RegisterSingleton<IEvmetiaRestService, EvmetiaRestService>();
            containerRegistry.RegisterSingleton<IChatService, ChatService>();
            containerRegistry.RegisterInstance<IUserDialogs>(UserDialogs.Instance);
        }

        private async void LoadPageFromNotification(LocalNotificationTappedEvent e)
        {
            // The payload's content is otherwise unused: a non-blank value only triggers the
            // credential-based routing.
            if (string.IsNullOrWhiteSpace(e.Data))
                return;

            await navigateToMainPage();
        }
    }
}
