/*
 * Code-behind that only loads this page's XAML layout.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class PharmacieGardePage : ContentPage
    {
        public PharmacieGardePage()
        {
            InitializeComponent();
        }
    }
}
