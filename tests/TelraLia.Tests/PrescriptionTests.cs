/*
 * Drives the prescription screens end to end, both typed product lists and photos from the camera
 * or the gallery. Each test signs in a fresh user and acts through visible controls, with views
 * changed on the main thread. It then checks the app's dialogs and page changes, and what the
 * server store received. Users without a subscription are always turned away at send time and sent
 * to the subscription list. Subscribed users land on the request list instead.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Server;
using SkiaSharp;
using TelraLia.Views;
using Xamarin.Forms;
using Xunit;

namespace TelraLia.Tests
{
    public class PrescriptionTests : AppTest
    {
        [Fact]
        public async Task TypedRequestRowsCanBeAddedAndRemovedAndBlankOnesAreRefused()
        {
            await SignIn(NewUser());
            Tap("Saisir l'ordonnance");
            await UntilShown<OrdonnanceTextPage>();
            var list = Views<ListView>().Single();
            // The typed page starts with five rows, and the add icon makes six. The delete button
            // of row 0 brings the list back to five, so each tap removes one row.
            Assert.Equal(5, Rows(list).Count);
            Tap("ic_add_white_24dp.png");
            Assert.Equal(6, Rows(list).Count);
            OnMain(() => ((IButtonController)Rows(list)[0].OfType<Button>().Single()).SendClicked());
            Assert.Equal(5, Rows(list).Count);
            // With every row blank, sending is refused before the subscription is even checked.
            Tap("Envoyer");
            await UntilDialog("Veuillez saisir au moins un produit");
            OnMain(() => ((Entry)Rows(list)[0].Single(v => v is Entry)).Text = "Doliprane 500mg");
            Tap("Envoyer");
            // Once one product is named, the next gate for an unsubscribed user is the
            // subscription.
            await UntilDialog("Veuillez acheter un abonnement s'il vous plait!");
            await UntilShown<AbonnementListPage>();
        }

        [Fact]
        public async Task TypedRequestSendsTheNamedProductsAndOpensTheRequestList()
        {
            var username = NewUser();
            await Subscribe(username);
            await SignIn(username);
            Tap("Saisir l'ordonnance");
            await UntilShown<OrdonnanceTextPage>();
            var rows = Rows(Views<ListView>().Single());
            OnMain(() => ((Entry)rows[0].Single(v => v is Entry)).Text = "Doliprane 500mg");
            // Rows 0 and 2 are filled while row 1 stays blank. The assertion below expects exactly
            // the two names, in row order, so blank rows are not sent.
            OnMain(() => ((Entry)rows[2].Single(v => v is Entry)).Text = "Spasfon");
            Tap("Envoyer");
            await UntilShown<LastRequestPage>();
            // After sending, the typed page is gone from the navigation stack rather than left
            // under the list.
            Assert.DoesNotContain(Shown.Navigation.NavigationStack, p => p is OrdonnanceTextPage);
            var sent = Store.Ordonnances.Values.Single(o => o.Username == username);
            Assert.Equal(new[] { "Doliprane 500mg", "Spasfon" }, sent.Products);
            Assert.Equal((3.8667, 11.5167), (sent.Latitude, sent.Longitude));
            await Until(() => Rows(Views<ListView>().Single()).Any(r => Texts(r[0]).Contains("3 réponses")), "the request with its replies");
        }

        [Fact]
        public async Task PhotoRequestNeedsACameraAProductCommentAndASubscription()
        {
            await SignIn(NewUser());
            Tap("Prendre une photo de l'ordonnance");
            await UntilDialog(":( No camera available.");
            // Before DEVICE_CAMERA is set, tapping reports no camera. Setting it to a 100 by 100
            // photo's path supplies one.
            System.Environment.SetEnvironmentVariable("DEVICE_CAMERA", Photo(100, 100));
            Tap("Prendre une photo de l'ordonnance");
            await UntilShown<OrdonnancePicturePage>();
            Assert.Contains("Evmetia", ((FileImageSource)Views<Image>().Single().Source).File);
            // With the switch off, sending with an empty editor is refused, and any editor text
            // passes that check.
            OnMain(() => Views<Switch>().Single().IsToggled = false);
            Tap("Envoyer");
            await UntilDialog("Veuillez préciser les produits dont vous avez besoin");
            OnMain(() => Views<Editor>().Single().Text = "1 3");
            Tap("Envoyer");
            await UntilDialog("Veuillez acheter un abonnement s'il vous plait!");
            await UntilShown<AbonnementListPage>();
        }

        [Fact]
        public async Task PhotoRequestFromTheGalleryUploadsADownSampledJpeg()
        {
            var username = NewUser();
            await Subscribe(username);
            System.Environment.SetEnvironmentVariable("DEVICE_GALLERY", Path.GetDirectoryName(Photo(1600, 1200)));
            await SignIn(username);
            Tap("Rechercher dans ma galerie d'images");
            await UntilShown<OrdonnancePicturePage>();
            Tap("Envoyer");
            await UntilShown<LastRequestPage>();
            var sent = Store.Ordonnances.Values.Single(o => o.Username == username);
            Assert.EndsWith("-ordonnance.jpg", sent.FileName);
            using var image = SKBitmap.Decode(Path.Combine(Store.Uploads, Path.GetFileName(sent.FileName)));
            // A 1600 by 1200 photo is stored as 800 by 600: both sides halved, so the 4:3 ratio is
            // kept.
            Assert.Equal((800, 600), (image.Width, image.Height));
        }
    }
}
