/*
 * Code-behind for a Xamarin.Forms page whose content InitializeComponent loads from XAML.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
        }
    }
}
