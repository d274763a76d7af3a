/*
 * Covers what happens after requests exist: the day-grouped list, its pull to refresh and read
 * marking, and the reply detail with its search extension. It also covers each reply's distance
 * and map, and the uploaded image in a zoomable viewer. Live replies raise a notification and a
 * sound. Requests are mostly posted straight to the server store, so the tests depend on the app
 * picking them up. The home page's unread badge is watched through its texts. Some tests change
 * DEVICE_GPS or DEVICE_GALLERY for the rest of the run.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.LocalNotification;
using Server;
using TelraLia.Host;
using TelraLia.ViewModels;
using TelraLia.Views;
using Xamarin.Forms;
using Xunit;

namespace TelraLia.Tests
{
    public class RequestTests : AppTest
    {
        /// <summary>
        /// Needs the current page to show the list button, and returns the only list on the opened
        /// page.
        /// </summary>
        async Task<ListView> OpenRequests()
        {
            Tap("Afficher les dernières recherches");
            await UntilShown<LastRequestPage>();
            return Views<ListView>().Single();
        }

        /// <summary>
        /// Waits for the badge to read 1, so exactly one unread request must already be posted for
        /// this user. It then opens row 0 and returns the reply list of the detail page.
        /// </summary>
        async Task<ListView> OpenRequest(string username)
        {
            await SignIn(username);
            await Until(() => Texts().Contains("1"), "badge");
            var requests = await OpenRequests();
            TapRow(requests, 0);
            await UntilShown<LastRequestDetailPage>();
            return Views<ListView>().Single();
        }

        [Fact]
        public async Task PastRequestsAreGroupedByDayRefreshedAndMarkedReadWhenOpened()
        {
            var username = NewUser();
            await Subscribe(username);
            // Both requests are posted before sign-in and are both unread, which is why the badge
            // is awaited at 2.
            PostRequest(username, "Doliprane 500mg");
            var spasfon = PostRequest(username, "Spasfon");
            await SignIn(username);
            var home = Shown;
            await Until(() => Texts().Contains("2"), "badge");
            var list = await OpenRequests();
            // Item 0 is the day header cell carrying today's long date, while Rows counts only the
            // two request rows under it.
            Assert.Equal(DateTime.Now.ToLongDateString(), ((TextCell)list.TemplatedItems[0]).Text);
            Assert.Equal(2, Rows(list).Count);
            // A request the server has without telling the app: only a pull shows it.
            var id = Store.NextId();
            Store.Ordonnances[id] = new Ordonnance { Id = id, Username = username, DateOrdonnance = DateTime.Now, Products = new() { "Spasfon" } };
            // Fires the pull gesture. The wait needs both the third row and the refresh indicator
            // cleared, or the tap below could hit a list still reloading.
            OnMain(() => ((IListViewController)list).SendRefreshing());
            await Until(() => Rows(list).Count == 3 && !list.IsRefreshing, "the pulled list");
            TapRow(list, 1);
            await UntilShown<LastRequestDetailPage>();
            // Opening the request marks it read on the server (Statut 1), and the badge on the
            // kept home page drops from 2 to 1.
            await Until(() => Store.Ordonnances[spasfon].Statut == 1 && Texts(home).Contains("1"), "read request and badge");
            // Back on the list, the read request is no longer bold and has no new-reply dot.
            await OnMain(() => Shown.Navigation.PopAsync());
            var row = Rows(list)[1];
            Assert.All(row.OfType<Label>(), label => Assert.Equal(FontAttributes.None, OnMain(() => label.FontAttributes)));
            Assert.False(OnMain(() => row.OfType<Frame>().Last().IsVisible));
        }

        [Fact]
        public async Task RequestDetailExtendsTheSearchWhenNoReplyIsTotal()
        {
            var username = NewUser();
            await Subscribe(username);
            var id = PostRequest(username, "Doliprane 500mg", "Spasfon");
            var replies = await OpenRequest(username);
            Assert.Contains("Doliprane 500mg, Spasfon", Texts());
            Assert.Contains("Non", Texts());
            // Three replies and a "Non" answer: no reply covers both products, so the extend
            // button's container is visible.
            Assert.Equal(3, Rows(replies).Count);
            var extend = Views<Button>().Single(b => b.Text == "Etendre la recherche");
            Assert.True(extend.Parent is View { IsVisible: true });
            Tap("Etendre la recherche");
            await UntilDialog("Nous avons étendu la recherche !");
            Assert.False(((View)extend.Parent).IsVisible);
            // Extending raises the stored replies from 3 to 5. NavigationStack[1] is the request
            // list under the detail page, and it must update to "5 réponses" too.
            Assert.Equal(5, Store.Ordonnances[id].Reponses.Count);
            var requests = Views<ListView>(Shown.Navigation.NavigationStack[1]).Single();
            await Until(() => Rows(requests).Any(r => Texts(r[0]).Contains("5 réponses")), "the list with the farther replies");
        }

        [Fact]
        public async Task RepliesOpenTheirDetailWithTotalDistanceAndMap()
        {
            var username = NewUser();
            await Subscribe(username);
            PostRequest(username, "Efferalgan 500mg", "Vitamine C 500mg");
            var replies = await OpenRequest(username);
            // Here the extend container stays hidden.
            Assert.False(Views<Button>().Single(b => b.Text == "Etendre la recherche").Parent is View { IsVisible: true });
            // Tapping row 2 opens nothing, while row 1 opens the reply's detail.
            TapRow(replies, 2);
            Assert.IsType<LastRequestDetailPage>(Shown);
            TapRow(replies, 1);
            await UntilShown<ResponseDetailPage>();
            await Until(() => Texts().Contains("Vous êtes à 0.73km environ de cette pharmacie"), "distance");
            Assert.Contains("Pharmacie de la Poste", Texts());
            Assert.Contains("800 FCFA", Texts());
            // The reply's product row shows the first product by name and "NC" for the second.
            Assert.Equal(new[] { "Efferalgan 500mg", "NC" }, Rows(Views<ListView>().Single())[0].OfType<Label>().Select(l => l.Text));
            Tap("Localiser sur une carte");
            // The map tap is only seen through Output, which records the coordinates and the
            // driving mode.
            Assert.Contains("Map: 3.861,11.52 (Driving)", Output);

            // Without a GPS fix the reply shows no distance.
            await OnMain(() => Shown.Navigation.PopAsync());
            // Clearing DEVICE_GPS leaves no position. The wait on the total proves the page has
            // loaded before checking that no distance line exists.
            Environment.SetEnvironmentVariable("DEVICE_GPS", null);
            TapRow(replies, 1);
            await UntilShown<ResponseDetailPage>();
            await Until(() => Texts().Contains("800 FCFA"), "total");
            Assert.DoesNotContain(Texts(), t => t?.StartsWith("Vous êtes") == true);
        }

        [Fact]
        public async Task TheRequestImageOpensInTheViewerFromTheServer()
        {
            var username = NewUser();
            await Subscribe(username);
            Environment.SetEnvironmentVariable("DEVICE_GALLERY", System.IO.Path.GetDirectoryName(Photo(400, 300)));
            await SignIn(username);
            Tap("Rechercher dans ma galerie d'images");
            await UntilShown<OrdonnancePicturePage>();
            Tap("Envoyer");
            await UntilShown<LastRequestPage>();
            var requests = Views<ListView>().Single();
            await Until(() => Rows(requests).Count > 0, "the request");
            TapRow(requests, 0);
            await UntilShown<LastRequestDetailPage>();
            var image = Views<Image>().Single();
            Assert.StartsWith(Url + "/uploads/", OnMain(() => ((UriImageSource)image.Source).Uri.ToString()));
            OnMain(() => ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image));
            await UntilShown<ImageViewerPage>();
            var uri = ((UriImageSource)Views<Image>().Single().Source).Uri;
            Assert.StartsWith(Url + "/uploads/", uri.ToString());
            // A real HTTP fetch of the viewer's URI checks that the server returns the upload as
            // JPEG.
            Assert.Equal("image/jpeg", (await new HttpClient().GetAsync(uri)).Content.Headers.ContentType.MediaType);

            // Zoomed to twice its size, the image pans no further than its own edges.
            var viewer = Views<PinchToZoomContainer>().Single();
            var zoomed = OnMain(() =>
            {
                // As the platform's layout would, without renderers: the viewer and its image fill the page.
                viewer.Layout(new Rectangle(0, 0, 360, 640));
                viewer.Content.Layout(viewer.Bounds);
                var pinch = (IPinchGestureController)viewer.GestureRecognizers.OfType<PinchGestureRecognizer>().Single();
                pinch.SendPinchStarted(viewer, Point.Zero);
                pinch.SendPinch(viewer, 2, Point.Zero);
                pinch.SendPinchEnded(viewer);
                var pan = (IPanGestureController)viewer.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
                pan.SendPanStarted(viewer, 1);
                pan.SendPan(viewer, -1000, -1000, 1);
                pan.SendPanCompleted(viewer, 1);
                return viewer.Content;
            });
            // At scale 2, a pan of -1000 stops at -360 and -640, that is the 360 by 640 bounds
            // times (2 − 1) on each axis.
            Assert.Equal((-360.0, -640.0), (zoomed.TranslationX, zoomed.TranslationY));
        }

        [Fact]
        public async Task ALiveReplyReloadsNotifiesAndItsTapBringsTheHomeBack()
        {
            var username = NewUser();
            await Subscribe(username);
            await SignIn(username);
            var home = Shown;
            var list = await OpenRequests();
            // Play count taken before the reply, so the assertion below needs at least one new
            // sound.
            var played = Speaker.Played;
            PostRequest(username, "Doliprane 500mg");
            await Until(() => LocalNotificationService.Shown.Any(n => n.Description == "Vous avez 1 réponse(s) non lue(s)"), "notification");
            await Until(() => Rows(list).Count == 1 && Texts(home).Contains("1"), "list and badge");
            Assert.True(Speaker.Played > played);
            // A fresh notification that the app never showed leaves the list page in place. Only
            // the one it showed brings back MainPage.
            LocalNotificationService.Tap(new LocalNotification());
            Assert.IsType<LastRequestPage>(Shown);
            LocalNotificationService.Tap(LocalNotificationService.Shown.Last());
            await UntilShown<MainPage>();
        }
    }
}
