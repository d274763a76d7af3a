// Stand-in for Prism.Forms (not served here): the container, handing on to
// Microsoft.Extensions.DependencyInjection.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(Ioc.IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterInstance<TInterface>(TInterface instance);
    }

    /// <summary>One per application: its services, its pages by name, and the application itself.</summary>
    public class PrismContainer : IContainerRegistry
    {
        readonly IServiceCollection _services = new ServiceCollection();
        readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
        IServiceProvider _provider;

        public PrismContainer(Application application)
        {
            Application = application;
            Current = this;
            _services.AddSingleton<IEventAggregator, EventAggregator>();
            _services.AddTransient<INavigationService>(services => new PageNavigationService(this, null));
        }

        /// <summary>The container of the application that navigates now.</summary>
        public static PrismContainer Current { get; set; }

        public Application Application { get; }

        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            _pages[name ?? typeof(TView).Name] = typeof(TView);
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            _services.AddSingleton(typeof(TFrom), typeof(TTo));
            return this;
        }

        public IContainerRegistry RegisterInstance<TInterface>(TInterface instance)
        {
            _services.AddSingleton(typeof(TInterface), instance);
            return this;
        }

        public Type PageType(string name) => _pages[name];

        /// <summary>
        /// A registered service, or else the type built from the services and those of the
        /// arguments its constructor takes.
        /// </summary>
        public object Resolve(Type type, params object[] arguments)
        {
            var provider = _provider ?? (_provider = _services.BuildServiceProvider());
            return provider.GetService(type) ?? ActivatorUtilities.CreateInstance(provider, type,
                arguments.Where(a => type.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType.IsInstanceOfType(a)))).ToArray());
        }
    }
}
