using System.Threading.Tasks;
using TelraLia.ViewModels;
using TelraLia.Views;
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
    }
}
