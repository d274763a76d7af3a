/*
 * Code-behind that only loads the page's XAML, where its layout lives.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
    public partial class AbonnementListPage : ContentPage
    {
        public AbonnementListPage()
        {
            InitializeComponent();
        }
    }
}
