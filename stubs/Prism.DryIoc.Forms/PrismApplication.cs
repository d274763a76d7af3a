// Stand-in for Prism.DryIoc.Forms (not served here): the application that registers its types
// in the container and then starts.
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer)
        {
            var container = new PrismContainer(this);
            NavigationService = new PageNavigationService(container, null);
            initializer?.RegisterTypes(container);
            RegisterTypes(container);
            OnInitialized();
        }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
