/*
 * Xamarin.Forms page whose user interface is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			// Builds the controls declared in XAML.
			InitializeComponent();
		}
	}
}
