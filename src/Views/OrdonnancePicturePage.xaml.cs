/*
 * Xamarin.Forms content page whose layout is loaded from its XAML markup when constructed.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class OrdonnancePicturePage : ContentPage
    {
        public OrdonnancePicturePage()
        {
            InitializeComponent();
        }
    }
}
