/*
 * Covers the on-duty pharmacy list and detail, and how the app reacts as
 * Connectivity.NetworkAccess is switched: pharmacies and the signed-in user kept offline, the chat
 * hub closing and reconnecting, and a chat message coming back as a BadgeEvent. Setting
 * NetworkAccess in the stub raises ConnectivityChanged. AppTest's constructor sets it back to
 * Internet for the next test.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MonkeyCache.SQLite;
using Plugin.LocalNotification;
using Prism.Events;
using Server;
using TelraLia.Events;
using TelraLia.Models;
using TelraLia.Services;
using TelraLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TelraLia.Tests
{
    public class PharmacieAndConnectivityTests : AppTest
    {
        [Fact]
        public async Task OnDutyPharmaciesOpenTheirDetailToCallAndLocate()
        {
            await SignIn(NewUser());
            var list = Views<ListView>(SelectTab<PharmacieGardePage>()).Single();
            await Until(() => Rows(list).Count == 5, "the on-duty pharmacies");
            TapRow(list, 0);
            await UntilShown<PharmacieDetailPage>();
            // Worked example: from the DEVICE_GPS fix 3.8667,11.5167 to this pharmacy at
            // 3.868,11.516 is about 0.145 km north and 0.078 km west. CalculateDistance therefore
            // gives about 0.164 km, which is shown rounded as 0.16.
            await Until(() => Texts().Contains("Vous êtes à 0.16km environ de cette pharmacie"), "distance");
            foreach (var text in new[] { "Pharmacie du Centre", "Avenue Kennedy, Yaoundé", "222221010" })
                Assert.Contains(text, Texts());
            Tap("Appeler");
            Tap("Localiser sur une carte");
            Assert.Contains("Dialer: 222221010", Output);
            Assert.Contains("Map: 3.868,11.516 (Driving)", Output);

            Connectivity.NetworkAccess = NetworkAccess.None;
            // The app restarts with no network, so the list must come from what the first run
            // cached.
            Start();
            await UntilShown<MainPage>();
            list = Views<ListView>(SelectTab<PharmacieGardePage>()).Single();
            await Until(() => Rows(list).Count == 5, "the cached pharmacies offline");
        }

        [Fact]
        public async Task TheHubFollowsTheNetworkAndReconnectsOnceTheServerClosesIt()
        {
            var username = NewUser();
            await Subscribe(username);
            await SignIn(username);
            var chat = Service<IChatService>();
            var closed = 0;
            chat.OnConnectionClosed += (sender, e) => closed++;
            Connectivity.NetworkAccess = NetworkAccess.None;
            await Until(() => closed == 1, "the hub closed");
            // Closed on purpose, the hub stays closed past the delay of a reconnect after a loss.
            await Task.Delay(5000);
            Assert.False(chat.IsConnected);
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            await Until(() => chat.IsConnected, "the hub connected");

            ChatHub.Close(username);
            // The server-side close counts as a second close, and the hub must come back without
            // any network change.
            await Until(() => closed >= 2 && chat.IsConnected, "the hub reconnected");
            var shown = LocalNotificationService.Shown.Length;
            PostRequest(username, "Spasfon");
            await Until(() => LocalNotificationService.Shown.Length > shown, "a reply over the reconnected hub");
        }

        [Fact]
        public async Task OfflineTheCachedUserIsKeptWithoutAskingTheServer()
        {
            var username = NewUser("Abena");
            await SignIn(username);
            var token = await SecureStorage.GetAsync("oauth_token");
            // Re-adds the cached user with a negative lifetime, so the cache entry is already
            // expired at the next start.
            Barrel.Current.Add("CurrentUser", Barrel.Current.Get<User>("CurrentUser"), TimeSpan.FromDays(-1));
            Connectivity.NetworkAccess = NetworkAccess.None;
            Start();
            await Until(() => Texts().Contains("Abena"), "greeting");
            // An unchanged token shows that, offline, the app kept the expired user instead of
            // signing in again.
            Assert.Equal(token, await SecureStorage.GetAsync("oauth_token"));

            // Online, the expired user is refreshed by the server.
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Start();
            await Until(() => Texts().Contains("Abena"), "greeting");
            Assert.NotEqual(token, await SecureStorage.GetAsync("oauth_token"));
        }

        [Fact]
        public async Task AChatMessageNeedsTheHubAndComesBackAsABadgeEvent()
        {
            Start();
            await UntilShown<LoginPage>();
            // Before sign-in the hub is not connected, so sending throws.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => Service<IChatService>().SendMessageAsync("bob", "bonjour"));
            Assert.Equal("Not connected", error.Message);

            await SignIn(NewUser());
            string received = null;
            Service<IEventAggregator>().GetEvent<BadgeEvent>().Subscribe(message => received = message);
            await Service<IChatService>().SendMessageAsync("bob", "bonjour");
            await Until(() => received == "bonjour", "the message back");
        }
    }
}
