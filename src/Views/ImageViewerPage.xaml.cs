/*
 * Code-behind that only loads the XAML describing this page.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class ImageViewerPage : ContentPage
    {
        public ImageViewerPage()
        {
            InitializeComponent();
        }
    }
}
