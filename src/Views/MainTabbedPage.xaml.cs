/*
 * Xamarin.Forms tabbed page whose layout is loaded from its XAML markup when constructed.
 */
using Xamarin.Forms;

namespace TelraLia.Views
{
	public partial class MainTabbedPage : TabbedPage
	{
		public MainTabbedPage()
		{
			InitializeComponent();
		}
	}
}
