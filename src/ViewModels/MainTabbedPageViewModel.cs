/*
 * Subclasses TabbedPage and forwards each OnNavigatingTo to every child page and to that page's
 * binding context, so the view models of the tabs receive the navigation parameters.
 */
using Prism.Navigation;
using Xamarin.Forms;

namespace TelraLia.ViewModels
{
    public class MainTabbedPageViewModel : TabbedPage, INavigatingAware
    {
        public MainTabbedPageViewModel( )
        {
            Title = "EVMETIA";
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
            foreach (var page in Children)
            {
                (page as INavigatingAware)?.OnNavigatingTo(parameters);
                (page?.BindingContext as INavigatingAware)?.OnNavigatingTo(parameters);
            }
        }
    }
}
