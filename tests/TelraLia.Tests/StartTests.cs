/*
 * Checks the start-up route: the login page inside a navigation page when no session exists, or
 * the home page at once from a stored session.
 */
using System.Threading.Tasks;
using TelraLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TelraLia.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public async Task WithoutSessionShowsLoginPage()
        {
            Start();
            await UntilShown<LoginPage>();
            Assert.IsType<NavigationPage>(App.MainPage);
            Assert.Equal("LoginPageViewModel", Shown.BindingContext.GetType().Name);
        }

        [Fact]
        public async Task WithStoredSessionOpensTheHomeAtOnceForTheCachedUser()
        {
            await SignIn(NewUser("Essomba"));
            Start();
            await UntilShown<MainPage>();
            await Until(() => Texts().Contains("Essomba"), "greeting");
        }

        [Fact]
        public async Task ArrivingOnLoginPageWithAStoredTokenSignsInSilently()
        {
            await SignIn(NewUser());
            // Removing only the stored username while the token remains still leads from the login
            // page to the home page.
            SecureStorage.Remove("username");
            Start();
            await UntilShown<MainPage>();
        }
    }
}
