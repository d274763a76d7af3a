using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Ioc;
using Server;
using SkiaSharp;
using TelraLia.Host;
using TelraLia.Services;
using TelraLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraLia.Tests
{
    /// <summary>
    /// Starts the app as the host does, on a new device folder, against the server stand-in, and
    /// acts on the page shown as a user would.
    /// </summary>
    public abstract class AppTest
    {
        protected static readonly string Url = ServerApp.Start("http://127.0.0.1:0").Urls.First();
        static readonly StringWriter output = new StringWriter();
        static readonly HttpClient http = new HttpClient();
        readonly int _shownBefore = UserDialogs.Shown.Length;
        readonly int _outputBefore;

        static AppTest()
        {
            Console.SetOut(TextWriter.Synchronized(output));
        }

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("DEVICE_FOLDER", Directory.CreateTempSubdirectory("device").FullName);
            Environment.SetEnvironmentVariable("DEVICE_GPS", "3.8667,11.5167");
            Environment.SetEnvironmentVariable("DEVICE_CAMERA", null);
            Environment.SetEnvironmentVariable("DEVICE_GALLERY", null);
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            _outputBefore = Output.Length;
        }

        protected App App { get; private set; }

        /// <summary>What the app printed (browser, map, dialer...) since the test began.</summary>
        protected string Output => output.ToString().Substring(_outputBefore);

        /// <summary>Alerts and toasts shown since the test began.</summary>
        protected string[] Dialogs => UserDialogs.Shown.Skip(_shownBefore).ToArray();

        protected Page Shown => Program.Shown(App.MainPage);

        protected App Start() => App = Program.Start(Url, Url + "/paiement");

        /// <summary>Posts to the server stand-in as a test's own call, and reads the JSON answer.</summary>
        protected static JsonElement Post(string path, object body, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Url + path) { Content = body as HttpContent ?? JsonContent.Create(body) };
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return JsonDocument.Parse(http.Send(request).EnsureSuccessStatusCode().Content.ReadAsStream()).RootElement;
        }

        /// <summary>A new user on the server, with PIN 1234.</summary>
        protected static string NewUser(string lastname = "Mballa")
        {
            var username = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Post("/api/Account/register", new { Username = username, Lastname = lastname, Password = "1234", PasswordConfirmation = "1234" });
            return username;
        }

        protected static string Token(string username) =>
            Post("/api/Account/token", new { Username = username, Password = "1234" }).GetProperty("token").GetString();

        /// <summary>Gets the user past the subscription check: a payment placed, then settled as paid by this test.</summary>
        protected static async Task Subscribe(string username)
        {
            var payment = Post("/paiement/placePayment", new { amount = "1500", phonenumber = "677000000", item_ref = 2 }).GetProperty("paymentId").GetString();
            Post("/api/Abonnements", new { TypeAbonnementId = 2, CodePaiement = payment }, Token(username));
            await ServerApp.Settle(payment, true, "Paiement accepté");
        }

        /// <summary>A typed request of the user's, sent from where the GPS stand-in is.</summary>
        protected static long PostRequest(string username, params string[] products) =>
            Post("/api/Ordonnances", new MultipartFormDataContent
            {
                { new StringContent(JsonSerializer.Serialize(new { Products = products, Latitude = 3.8667, Longitude = 11.5167, DateOrdonnance = DateTime.Now })), "json" }
            }, Token(username)).GetProperty("id").GetInt64();

        /// <summary>A service of the app's, as its container holds it.</summary>
        protected static T Service<T>() => (T)PrismContainer.Current.Resolve(typeof(T));

        /// <summary>A JPEG file of that size, as a photo of a prescription.</summary>
        protected static string Photo(int width, int height)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("photos").FullName, "ordonnance.jpg");
            using (var bitmap = new SKBitmap(width, height))
            using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90))
                File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>Starts the app and signs in on LoginPage; the tabbed home is shown and connected.</summary>
        protected async Task SignIn(string username)
        {
            Start();
            await UntilShown<LoginPage>();
            Type(0, username);
            Type(1, "1234");
            Tap("Connexion");
            await UntilShown<MainPage>();
            await Until(() => Service<IChatService>().IsConnected, "the home connected to the hub");
        }

        /// <summary>Taps the tab whose root page is a TPage and returns that page.</summary>
        protected TPage SelectTab<TPage>() where TPage : Page => OnMain(() =>
        {
            var tabs = (TabbedPage)((NavigationPage)App.MainPage).RootPage;
            tabs.CurrentPage = tabs.Children.Single(t => ((NavigationPage)t).RootPage is TPage);
            return (TPage)((NavigationPage)tabs.CurrentPage).RootPage;
        });

        /// <summary>Runs on the app's main thread, as the user's touches do.</summary>
        protected static void OnMain(Action action) => OnMain(() =>
        {
            action();
            return true;
        });

        protected static T OnMain<T>(Func<T> read) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(read).Result : read();

        protected async Task Until(Func<bool> condition, string what)
        {
            bool Met()
            {
                try
                {
                    return OnMain(condition);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            for (var i = 0; i < 300 && !Met(); i++)
                await Task.Delay(50);
            Assert.True(OnMain(condition), $"Timed out waiting for {what}; printed:\n{Output}");
        }

        protected Task UntilShown<TPage>() => Until(() => Shown is TPage, typeof(TPage).Name + " (shown: " + Shown?.GetType().Name + ")");

        protected Task UntilDialog(string message) => Until(() => Dialogs.Any(d => d.StartsWith(message)), message);

        protected static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        protected List<T> Views<T>(Page page = null) where T : Element => OnMain(() => All(page ?? Shown).OfType<T>().ToList());

        protected List<string> Texts(Element element = null) => OnMain(() =>
            All(element ?? Shown).OfType<Label>().Select(label => label.Text ?? string.Concat(label.FormattedText?.Spans.Select(s => s.Text) ?? new string[0])).ToList());

        /// <summary>The views of a list's rows (of every group, in order), as the list builds them.</summary>
        protected static List<List<Element>> Rows(ListView list) => OnMain(() =>
            (list.IsGroupingEnabled ? Enumerable.Range(0, list.TemplatedItems.Count).SelectMany(g => ((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(g)) : list.TemplatedItems)
                .Select(cell => All(((ViewCell)cell).View).ToList()).ToList());

        /// <summary>Taps a row of a list (of the first group of a grouped list).</summary>
        protected static void TapRow(ListView list, int index) => OnMain(() =>
        {
            if (list.IsGroupingEnabled) list.NotifyRowTapped(0, index);
            else list.NotifyRowTapped(index, null);
        });

        /// <summary>Whether the page shows the invalid-subscription warning.</summary>
        protected bool WarningShown => Views<Frame>().Any(f => f.IsVisible && Texts(f).Contains("Votre abonnement n'est pas valide ! S'abonner."));

        protected void Type(int entry, string text) => OnMain(() => Views<Entry>()[entry].Text = text);

        /// <summary>Taps the button or the span with this text.</summary>
        protected void Tap(string text) => OnMain(() =>
        {
            var button = Views<Button>().FirstOrDefault(b => b.Text == text || (b.ImageSource as FileImageSource)?.File == text);
            if (button != null)
            {
                ((IButtonController)button).SendClicked();
                return;
            }
            var label = Views<Label>().First(l => l.FormattedText?.Spans.Any(s => s.Text == text) == true);
            var span = label.FormattedText.Spans.First(s => s.Text == text);
            ((TapGestureRecognizer)span.GestureRecognizers[0]).SendTapped(label);
        });
    }
}
