/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class LastRequestDetailPage : ContentPage
    {
        public LastRequestDetailPage()
        {
            // Builds the XAML-declared controls, so it must run before any code touches them.
            InitializeComponent();
        }
    }
}
