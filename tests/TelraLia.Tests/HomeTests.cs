/*
 * Checks the home page badge and its site link. The badge test signs in with nothing pending, then
 * subscribes, posts two requests straight to the server and restarts the app. It expects the badge
 * and a label to read 2 and Speaker.Played to have grown. The link test reads the line the app
 * prints for the browser.
 */
using System.Threading.Tasks;
using Plugin.Badge;
using TelraLia.Host;
using TelraLia.Views;
using Xunit;

namespace TelraLia.Tests
{
    public class HomeTests : AppTest
    {
        [Fact]
        public async Task TheBadgeCountsPendingRequestsWithReplies()
        {
            var username = NewUser();
            await SignIn(username);
            await Until(() => Output.Contains("Badge cleared"), "badge cleared");
            Assert.Equal(0, CrossBadge.Current.Count);
            Assert.DoesNotContain("0", Texts());

            await Subscribe(username);
            PostRequest(username, "Doliprane 500mg");
            PostRequest(username, "Spasfon");
            var played = Speaker.Played;
            Start();
            await Until(() => Texts().Contains("2"), "badge");
            Assert.Equal(2, CrossBadge.Current.Count);
            Assert.True(Speaker.Played > played);
        }

        [Fact]
        public async Task TheSiteLinkOpensInTheBrowser()
        {
            await SignIn(NewUser());
            Tap("le site web d'Evmetia");
            Assert.Contains("Browser: http://evmetia.example/", Output);
        }
    }
}
