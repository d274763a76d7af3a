/*
 * Drives sign-in, registration and the profile as a user would. Each test makes users on the
 * in-memory server through AppTest's HTTP helpers, types into entries by index, taps by visible
 * text, and waits with Until for the expected page, labels or dialogs. On RegisterPage, entry 0 is
 * the login and entries 2 and 3 are the PIN and its confirmation. Texts() returns whole label
 * strings, so each Contains check matches an entire label.
 */
using System.Linq;
using System.Threading.Tasks;
using Plugin.LocalNotification;
using Server;
using TelraLia.Services;
using TelraLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TelraLia.Tests
{
    public class AccountTests : AppTest
    {
        [Fact]
        public async Task SignInOpensTheTabbedHomeGreetingTheUser()
        {
            var username = NewUser("Mballa");
            await SignIn(username);
            Assert.IsType<MainTabbedPage>(((NavigationPage)App.MainPage).RootPage);
            await Until(() => Texts().Contains("Mballa"), "greeting");
            Assert.Contains("Bonjour ", Texts());
            // NewUser creates no subscription, so the invalid-subscription warning is expected.
            Assert.True(WarningShown);
            Assert.NotNull(await SecureStorage.GetAsync("oauth_token"));
            SelectTab<ProfilePage>();
            await Until(() => Texts().Contains(username), "profile");
        }

        [Fact]
        public async Task SignInGreetsWithTheLoginWhenThereIsNoLastName()
        {
            var username = NewUser(lastname: "");
            await SignIn(username);
            await Until(() => Texts().Contains(username), "greeting");
        }

        [Fact]
        public async Task AWrongPinIsRefusedAndTheRegisterLinkOpensRegisterPage()
        {
            Start();
            await UntilShown<LoginPage>();
            Type(0, NewUser());
            // NewUser gives every user PIN 1234, so 9999 is refused.
            Type(1, "9999");
            Tap("Connexion");
            // UntilDialog accepts any dialog shown since the test began whose text starts with the
            // message.
            await UntilDialog("Utilisateur ou mot de passe incorect!");
            Assert.IsType<LoginPage>(Shown);
            Tap("S'inscrire");
            await UntilShown<RegisterPage>();
            Assert.Equal("RegisterPageViewModel", Shown.BindingContext.GetType().Name);
        }

        [Fact]
        public async Task SignInExplainsALocationOffAndAnUnreachableServer()
        {
            Start();
            await UntilShown<LoginPage>();
            Type(0, NewUser());
            Type(1, "1234");
            // Without DEVICE_GPS, the Geolocation stub throws FeatureNotEnabledException, and the
            // app reports that with this dialog.
            System.Environment.SetEnvironmentVariable("DEVICE_GPS", null);
            Tap("Connexion");
            await UntilDialog("Veuillez activer le GPS");
            System.Environment.SetEnvironmentVariable("DEVICE_GPS", "3.8667,11.5167");
            // Port 1 on the loopback address normally has no listener, so the call fails as if the
            // network were down.
            Config.ApiUrl = "http://127.0.0.1:1";
            Tap("Connexion");
            await UntilDialog("Vérifiez votre connection internet");
            Assert.IsType<LoginPage>(Shown);
        }

        async Task OpenRegisterPage()
        {
            Start();
            await UntilShown<LoginPage>();
            Tap("S'inscrire");
            await UntilShown<RegisterPage>();
        }

        [Fact]
        public async Task RegisterOpensTheHomeWithTheNewUserAndItsPosition()
        {
            await OpenRegisterPage();
            var username = "new" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            Type(0, username);
            Type(1, "677001122");
            Type(2, "4321");
            Type(3, "4321");
            Tap("S'inscrire");
            await UntilShown<MainPage>();
            await Until(() => Texts().Contains(username), "greeting");
            // The stored position equals the fix the AppTest constructor puts in DEVICE_GPS, which
            // shows the app sent the device's location with the registration.
            Assert.Equal(3.8667, Store.Users[username].Latitude);
            Assert.Equal(11.5167, Store.Users[username].Longitude);
        }

        [Fact]
        public async Task RegisterRefusesBlankTakenAndUnconfirmedForms()
        {
            await OpenRegisterPage();
            Tap("S'inscrire");
            await UntilDialog("Veuillez saisir tous les champs obligatoire");
            // The login is one NewUser already registered and the PINs match, so the only thing
            // left to refuse is the taken login.
            Type(0, NewUser());
            Type(2, "4321");
            Type(3, "4321");
            Tap("S'inscrire");
            await UntilDialog("Ce login est déjà pris");
            Type(0, "other" + System.Guid.NewGuid().ToString("N").Substring(0, 8));
            Type(3, "1111");
            Tap("S'inscrire");
            // This text ends in s, so the earlier blank-form dialog, which is only a prefix of it,
            // cannot satisfy this wait; a new dialog has to appear.
            await UntilDialog("Veuillez saisir tous les champs obligatoires");
            Assert.IsType<RegisterPage>(Shown);
        }

        [Fact]
        public async Task ProfileShowsTheUserAndLogoutDropsTheSession()
        {
            var username = NewUser("Nkodo");
            // Edits the account held in the Store before sign-in, so the profile has a first name
            // to show.
            Store.Users[username].Firstname = "Paul";
            await SignIn(username);
            var profile = SelectTab<ProfilePage>();
            await Until(() => Texts().Contains("Nkodo"), "profile");
            var texts = Texts();
            Assert.Equal("Nkodo", texts[texts.IndexOf("Noms") + 1]);
            Assert.Equal("Paul", texts[texts.IndexOf("Prénoms") + 1]);
            Tap("S'abonner.");
            Assert.IsType<AbonnementListPage>(Shown);
            SelectTab<ProfilePage>();
            Tap("Déconnexion");
            await UntilShown<LoginPage>();
            Assert.Null(await SecureStorage.GetAsync("oauth_token"));
            Assert.Null(await SecureStorage.GetAsync("username"));
            // The dropped profile no longer follows sign-ins, and the next user gets live replies.
            var other = NewUser("Other");
            await Subscribe(other);
            Type(0, other);
            Type(1, "1234");
            Tap("Connexion");
            await UntilShown<MainPage>();
            // Reads the ProfilePage kept from before logout, which must not pick up the second
            // user's name.
            Assert.DoesNotContain("Other", Texts(profile));
            await Until(() => Service<IChatService>().IsConnected, "the hub connected for the next user");
            // Counts notifications before the test posts a request for this user over HTTP, so the
            // wait below needs a new one.
            var notified = LocalNotificationService.Shown.Length;
            PostRequest(other, "Doliprane 500mg");
            await Until(() => LocalNotificationService.Shown.Length > notified, "the next user's notification");
        }
    }
}
