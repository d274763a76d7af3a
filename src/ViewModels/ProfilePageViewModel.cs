/*
 * Holds the signed-in user's account and subscription state for the profile page. The state comes
 * from Prism event aggregator events, not from navigation. LoginEvent supplies the whole user,
 * while AbonnementEvent updates only the subscription fields and warning flag. Handlers are
 * subscribed in the constructor and removed in Destroy, so events published before this view model
 * exists are not seen. Commands log the user out or switch to the subscription tab.
 */
using Acr.UserDialogs;
using TelraLia.Events;
using TelraLia.Helpers;
using TelraLia.Models;
using TelraLia.Services;
using TelraLia.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraLia.ViewModels
{
    class ProfilePageViewModel : ViewModelBase2
    {

        /// <summary>
        /// Kept so Destroy can unsubscribe the same handlers it registered.
        /// </summary>
        private IEventAggregator _eA;
        private User _currentUser;
        private bool _isWarningVisible;
        private string _typeAbonnement;
        private DateTime? _dateAbonnement;
        private DateTime? _dateFinAbonnement;

        public ProfilePageViewModel(IEvmetiaRestService RestService, INavigationService nav, IEventAggregator eA) : base(RestService, nav)
        {
            Title = "Mon compte";
            _eA = eA;

            // With Prism's default options, handlers run on the publishing thread and the
            // subscription does not keep this view model alive.
            _eA.GetEvent<AbonnementEvent>().Subscribe(NotifyAbonnement);
            _eA.GetEvent<LoginEvent>().Subscribe(NotifyLogin);
        }

        private void NotifyLogin(User obj)
        {
            CurrentUser = obj;
            // The warning is shown exactly when the user is not valid.
            IsWarningVisible = !obj.IsValid;
            TypeAbonnement = obj.TypeAbonnement;
            DateAbonnement = obj.DateAbonnement;
            DateFinAbonnement = obj.DateFinAbonnement;
        }

        /// <summary>
        /// CurrentUser is left untouched, so its own subscription fields can differ from the page
        /// fields after this runs.
        /// </summary>
        private void NotifyAbonnement(AbonnementEventArgs obj)
        {
            IsWarningVisible = !obj.IsValid;
            TypeAbonnement = obj.TypeAbonnement;
            DateAbonnement = obj.DateAbonnement;
            DateFinAbonnement = obj.DateFinAbonnement;
        }

        public User CurrentUser
        {
            get { return _currentUser; }
            set { SetProperty(ref _currentUser, value); }
        }

        public bool IsWarningVisible
        {
            get { return _isWarningVisible; }
            set { SetProperty(ref _isWarningVisible, value); }
        }

        public string TypeAbonnement
        {
            get { return _typeAbonnement; }
            set { SetProperty(ref _typeAbonnement, value); }
        }

        public DateTime? DateAbonnement
        {
            get { return _dateAbonnement; }
            set { SetProperty(ref _dateAbonnement, value); }
        }

        public DateTime? DateFinAbonnement
        {
            get { return _dateFinAbonnement; }
            set { SetProperty(ref _dateFinAbonnement, value); }
        }

        DelegateCommand _logoutCommand;
        /// <summary>
        /// Built once on first read and reused.
        /// </summary>
        public DelegateCommand LogoutCommand => _logoutCommand ?? (_logoutCommand = new DelegateCommand(async () => await ExecuteLogoutCommand()));

        /// <summary>
        /// Removing the stored token and username before the absolute navigation resets the stack
        /// to the login page, so back cannot return to the account screens. The hub connection,
        /// opened with this user's token, is closed, so the next sign-in connects with its own.
        /// </summary>
        async Task ExecuteLogoutCommand()
        {
            SecureStorage.Remove("oauth_token");
            SecureStorage.Remove("username");
            await _restService.DisconnectFromHub();

            await _nav.NavigateAsync("/NavigationPage/LoginPage"); 
        }

        /// <summary>
        /// Only forwards to the empty base hook; navigation parameters are not read here.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
        }

        DelegateCommand _showAbonnementTabCommand;

        /// <summary>
        /// The method group is async void, so the command returns before the tab switch completes.
        /// </summary>
        public DelegateCommand ShowAbonnementTabCommand =>
    _showAbonnementTabCommand ?? (_showAbonnementTabCommand = new DelegateCommand(ExecuteShowAbonnementTab));

        async void ExecuteShowAbonnementTab()
        {
            // Prism selects the tab whose page is registered under this name within the current
            // tabbed page.
            await _nav.SelectTabAsync("AbonnementListPage");
        }

        /// <summary>
        /// Unsubscribes both handlers so events published after the page is destroyed no longer
        /// update this view model. The base Destroy is empty and is not called.
        /// </summary>
        public override void Destroy()
        {
            _eA.GetEvent<AbonnementEvent>().Unsubscribe(NotifyAbonnement);
            _eA.GetEvent<LoginEvent>().Unsubscribe(NotifyLogin);
        }

    }
}
