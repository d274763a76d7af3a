/*
 * Defines a Xamarin.Forms page whose content is built from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdonnanceTextPage : ContentPage
    {
        public OrdonnanceTextPage()
        {
            // Loads the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
