/*
 * Base for the page view models. It stores the REST and navigation services for subclasses and
 * exposes bindable IsBusy, IsConnected and Title through BindableBase.SetProperty. It also
 * supplies empty virtual hooks that Prism calls: OnNavigatingTo before the page is shown and
 * Destroy when the page is removed.
 */
using TelraLia.Helpers;
using TelraLia.Services;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Mvvm;
using Newtonsoft.Json.Serialization;
using System.Net.Http;
using Microsoft.AspNetCore.SignalR.Client;

namespace TelraLia.ViewModels
{
    class ViewModelBase2 : BindableBase, INavigatingAware, IDestructible
    {
        protected IEvmetiaRestService _restService;
        protected INavigationService _nav { get; set; }

        public ViewModelBase2(IEvmetiaRestService RestService, INavigationService nav)
        {
            _restService = RestService;
            _nav = nav;

        }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }


        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set { SetProperty(ref _isConnected, value); }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public virtual void Destroy()
        {

        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {

        }

    }
}
