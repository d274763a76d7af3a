// Stand-in for Prism.Forms (not served here): URI navigation between registered pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }

        object this[string key] { get; }

        void Add(string key, object value);
    }

    public class NavigationParameters : Dictionary<string, object>, INavigationParameters
    {
        public new object this[string key] => TryGetValue(key, out var value) ? value : null;
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name);

        Task NavigateAsync(string name, INavigationParameters parameters);

        Task GoBackAsync();
    }

    /// <summary>
    /// Navigates from one page (or, without one, from the application): "/A/B" replaces the main
    /// page, "NavigationPage/X" roots X in a NavigationPage, "X" pushes X, "../X" replaces the
    /// calling page. Dropped pages and their view models are destroyed.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        readonly PrismContainer _container;

        public PageNavigationService(PrismContainer container, Page page)
        {
            _container = container;
            Page = page;
        }

        public Page Page { get; }

        public Task NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task NavigateAsync(string name, INavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (name.StartsWith("/") || Page == null)
            {
                var old = _container.Application.MainPage;
                _container.Application.MainPage = Create(segments, 0, parameters);
                if (old != null) Destroy(old);
            }
            else if (segments[0] == "..")
            {
                Page.Navigation.InsertPageBefore(Create(segments, 1, parameters), Page);
                await Page.Navigation.PopAsync(false);
                Destroy(Page);
            }
            else
            {
                await Page.Navigation.PushAsync(Create(segments, 0, parameters), false);
            }
        }

        public async Task GoBackAsync()
        {
            await Page.Navigation.PopAsync(false);
            Destroy(Page);
        }

        public void SelectTab(string name)
        {
            var type = _container.PageType(name);
            var parent = Page.Parent;
            while (!(parent is TabbedPage)) parent = parent.Parent;
            var tabs = (TabbedPage)parent;
            tabs.CurrentPage = tabs.Children.First(tab => Inner(tab).GetType() == type);
        }

        /// <summary>
        /// Builds the pages a URI names, wires their view models, and hands the parameters to each
        /// new page (and a tabbed page's tabs) and its view model before it is shown.
        /// </summary>
        Page Create(string[] segments, int index, INavigationParameters parameters)
        {
            PrismContainer.Current = _container;
            var type = _container.PageType(segments[index]);
            var page = typeof(NavigationPage).IsAssignableFrom(type) && index + 1 < segments.Length
                ? (Page)Activator.CreateInstance(type, Create(segments, index + 1, parameters))
                : (Page)Activator.CreateInstance(type);
            foreach (var each in page is TabbedPage tabbed ? new[] { page }.Concat(tabbed.Children.Select(Inner)) : new[] { page })
            {
                if (ViewModelLocator.GetAutowireViewModel(each) == null)
                    ViewModelLocator.SetAutowireViewModel(each, true);
                (each as INavigatingAware)?.OnNavigatingTo(parameters);
                (each.BindingContext as INavigatingAware)?.OnNavigatingTo(parameters);
            }
            return page;
        }

        static Page Inner(Page tab) => (tab as NavigationPage)?.RootPage ?? tab;

        static void Destroy(Page page)
        {
            var children = page is NavigationPage navigation ? navigation.Navigation.NavigationStack
                : page is TabbedPage tabbed ? tabbed.Children : (IEnumerable<Page>)new Page[0];
            foreach (var child in children.ToList())
                Destroy(child);
            (page as IDestructible)?.Destroy();
            (page.BindingContext as IDestructible)?.Destroy();
        }
    }
}

namespace Prism.Navigation.TabbedPages
{
    public static class TabbedNavigationExtensions
    {
        /// <summary>Selects the tab of the enclosing TabbedPage whose page is registered under that name.</summary>
        public static Task SelectTabAsync(this INavigationService navigationService, string name)
        {
            ((PageNavigationService)navigationService).SelectTab(name);
            return Task.CompletedTask;
        }
    }
}
