/*
 * Covers subscriptions: the cached list of types, payment input checks, routing to the Orange
 * Money or generic payment page, and how a settled payment changes the app. Payments are settled
 * through ServerApp.Settle. The result is read back from the dialogs, the profile tab, the warning
 * and the cached "CurrentUser" in Barrel. Tests that restart the app with Start rely on that cache
 * surviving.
 */
using System.Linq;
using System.Threading.Tasks;
using MonkeyCache.SQLite;
using Server;
using TelraLia.Models;
using TelraLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TelraLia.Tests
{
    public class SubscriptionTests : AppTest
    {
        /// <summary>
        /// Types load asynchronously, so it waits for all three rows. Row 1 is the monthly type.
        /// </summary>
        async Task<AbonnementPage> OpenMonthly()
        {
            var list = Views<ListView>(SelectTab<AbonnementListPage>()).Single();
            await Until(() => Rows(list).Count == 3, "the subscription types");
            TapRow(list, 1);
            await UntilShown<AbonnementPage>();
            return (AbonnementPage)Shown;
        }

        /// <summary>Signs in and pays the monthly subscription from that number; the payment's code.</summary>
        async Task<string> PayMonthly<TDetailPage>(string username, string number)
        {
            await SignIn(username);
            await OpenMonthly();
            Type(0, number);
            Tap("Payer");
            await UntilShown<TDetailPage>();
            // Single requires this user to have exactly one subscription record, so each caller
            // uses a fresh user.
            return Store.Subscriptions.Single(s => s.Username == username).CodePaiement;
        }

        [Fact]
        public async Task TheListShowsTheTypesKeepsThemCachedAndOpensOne()
        {
            await SignIn(NewUser());
            var list = Views<ListView>(SelectTab<AbonnementListPage>()).Single();
            await Until(() => Rows(list).Count == 3, "the subscription types");
            Assert.Equal(new[] { "Hebdomadaire (500 FCFA)", "Recherches illimitées pendant 7 jours", "500 FCFA" }, Rows(list)[0].OfType<Label>().Select(l => l.Text));

            // A type the server adds later is not asked for while the cache lasts, online or not.
            Store.Types.Add(new TypeAbonnement { Id = 9, Designation = "Essai", DureeValidite = 1 });
            try
            {
                // Offline, the start still shows the three cached types and not the added fourth.
                Connectivity.NetworkAccess = NetworkAccess.None;
                Start();
                await UntilShown<MainPage>();
                list = Views<ListView>(SelectTab<AbonnementListPage>()).Single();
                await Until(() => Rows(list).Count == 3, "the cached types offline");
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                Start();
                await UntilShown<MainPage>();
                // Back online, OpenMonthly still waits for three rows, so the cache is used while
                // it lasts even with network access.
                await OpenMonthly();
                Assert.Contains("Mensuel (1500 FCFA)", Texts());
            }
            finally
            {
                // Runs even when an assertion fails, so the shared store's type list returns to
                // three.
                Store.Types.RemoveAll(t => t.Id == 9);
            }
        }

        [Fact]
        public async Task PayingNeedsANumberAndAReachablePaymentService()
        {
            await SignIn(NewUser());
            await OpenMonthly();
            Tap("Payer");
            await UntilDialog("Veuillez entrer un numéro de téléphone");
            Type(0, "677000000");
            // Port 1 on the loopback address is unreachable, so paying shows the contact error and
            // the user stays on the subscription page.
            Config.PaiementApiUrl = "http://127.0.0.1:1";
            Tap("Payer");
            await UntilDialog("Impossible de contacter le service de paiement");
            Assert.IsType<AbonnementPage>(Shown);
        }

        [Fact]
        public async Task PayingByOrangeMoneyOpensItsPaymentPage()
        {
            var code = await PayMonthly<PaiementOrangeDetailPage>(NewUser(), "699000000");
            // An Orange Money payment stays PENDING, and the web view opens the server's payment
            // page for its code.
            Assert.Equal("PENDING", Store.Payments[code]);
            Assert.Equal($"{Url}/paiement/payments/{code}", ((UrlWebViewSource)Views<WebView>().Single().Source).Url);
            // The payment page replaces the subscription page on the stack, leaving only the list
            // under it.
            Assert.Equal(new[] { "AbonnementListPage", "PaiementOrangeDetailPage" }, Shown.Navigation.NavigationStack.Select(p => p.GetType().Name));
        }

        [Fact]
        public async Task APaidPaymentActivatesTheSubscription()
        {
            var code = await PayMonthly<PaiementDetailPage>(NewUser(), "677000000");
            Assert.Equal(new[] { "AbonnementListPage", "PaiementDetailPage" }, Shown.Navigation.NavigationStack.Select(p => p.GetType().Name));
            foreach (var text in new[] { "MTN Mobile Money", "En attente de confirmation", "Mensuel (1500 FCFA)", "677000000", "Composez le *126# sur votre téléphone" })
                Assert.Contains(text, Texts());

            // An accepted settlement shows the success dialog. The profile then reads "Mensuel"
            // without the warning, and the cached user gains an end date.
            await ServerApp.Settle(code, true, "Paiement accepté");
            await UntilDialog("Paiement effectué avec succès!");
            SelectTab<ProfilePage>();
            await Until(() => Texts().Contains("Mensuel") && !WarningShown, "the profile's subscription");
            Assert.NotNull(Barrel.Current.Get<User>("CurrentUser").DateFinAbonnement);
            SelectTab<MainPage>();
            Assert.False(WarningShown);

            // Now subscribed, a typed request goes straight to the request list.
            Tap("Saisir l'ordonnance");
            await UntilShown<OrdonnanceTextPage>();
            OnMain(() => ((Entry)Rows(Views<ListView>().Single())[0].Single(v => v is Entry)).Text = "Spasfon");
            Tap("Envoyer");
            await UntilShown<LastRequestPage>();

            // Started again, the app serves the cached user: still subscribed.
            Start();
            await UntilShown<MainPage>();
            await Until(() => Texts().Contains("Bonjour "), "greeting");
            Assert.False(WarningShown);
            SelectTab<ProfilePage>();
            await Until(() => Texts().Contains("Mensuel"), "the profile's subscription after a start");
        }

        [Fact]
        public async Task AFailedPaymentChangesNothing()
        {
            var code = await PayMonthly<PaiementDetailPage>(NewUser(), "677000000");
            // A refused settlement reports the server's reason, keeps the warning and leaves the
            // cached end date null.
            await ServerApp.Settle(code, false, "Solde insuffisant");
            await UntilDialog("Paiement échoué : Solde insuffisant");
            SelectTab<ProfilePage>();
            Assert.True(WarningShown);
            Assert.Null(Barrel.Current.Get<User>("CurrentUser").DateFinAbonnement);
        }
    }
}
