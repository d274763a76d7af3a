/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class RegisterPage : ContentPage
    {
        public RegisterPage()
        {
            // Builds the page from its XAML markup; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
