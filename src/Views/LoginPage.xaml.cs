/*
 * Code-behind that only builds the page from its XAML.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
