/*
 * Code-behind for a Xamarin.Forms page whose controls are declared in XAML.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class ResponseDetailPage : ContentPage
    {
        public ResponseDetailPage()
        {
            // Loads the XAML-defined layout into this page.
            InitializeComponent();
        }
    }
}
