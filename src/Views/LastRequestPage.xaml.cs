/*
 * Xamarin.Forms page whose code only loads its layout from XAML.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class LastRequestPage : ContentPage
    {
        public LastRequestPage()
        {
            InitializeComponent();
        }
    }
}
