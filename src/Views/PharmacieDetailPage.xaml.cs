/*
 * Code-behind that only loads the page's XAML, where its layout lives.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class PharmacieDetailPage : ContentPage
    {
        public PharmacieDetailPage()
        {
            InitializeComponent();
        }
    }
}
