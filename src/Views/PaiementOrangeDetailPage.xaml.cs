/*
 * Code-behind for another XAML-compiled page that adds no behaviour beyond loading its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaiementOrangeDetailPage : ContentPage
    {
        public PaiementOrangeDetailPage()
        {
            // Builds the XAML-declared controls when the page is constructed.
            InitializeComponent();
        }
    }
}
