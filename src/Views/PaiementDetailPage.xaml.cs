/*
 * Code-behind for a page whose layout is declared entirely in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraLia.ViewModels;


namespace TelraLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaiementDetailPage : ContentPage
    {
        public PaiementDetailPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
