/*
 * Signs the user in, either from the entered Username and Password or automatically when a stored
 * "oauth_token" exists. Both paths ask the REST service for a User, and a non-null result leads to
 * MainTabbedPage with that user passed as "CurrentUser". A null result leaves the login page
 * showing without a message. Register opens RegisterPage.
 */
namespace TelraLia.ViewModels
{
    using TelraLia.Models;
    using TelraLia.Services;
    using Prism.Commands;
    using Prism.Navigation;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    internal class LoginPageViewModel : ViewModelBase2
    {
        private bool _hasNavigationBar;
        private string _userName;
        private string _password;
        private DelegateCommand _connexionCommand;
        private DelegateCommand _registerCommand;

        public LoginPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "EVMETIA";
            // The navigation bar is hidden here and again on every arrival in OnNavigatingTo.
            HasNavigationBar = false;
        }

        public bool HasNavigationBar
        {
            get => _hasNavigationBar;
            set => SetProperty(ref _hasNavigationBar, value);
        }

        public string Username
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public DelegateCommand ConnexionCommand => _connexionCommand ?? (_connexionCommand = new DelegateCommand(async () => await ExecuteConnexionCommand()));

        private async Task ExecuteConnexionCommand()
        {
            await Login();
        }

        private async Task Login()
        {
            // A null User means the sign-in did not succeed; the user stays on the form.
            User u = await _restService.Login(new LoginDto { Username = Username, Password = Password });
            if(u != null)
            {
                await successLogin(u);
            } 
        }

        private async Task RefreshToken()
        {
            User u = await _restService.RefreshToken();
            if (u != null)
            {
                await successLogin(u);
            }
        }

        private async Task successLogin(User currentUser)
        {
            NavigationParameters p = new NavigationParameters();
            p.Add("CurrentUser", currentUser);
            // The leading "/" makes Prism navigate absolutely, replacing the stack so Back does
            // not return to the login page.
            await _nav.NavigateAsync("/NavigationPage/MainTabbedPage", p);
        }

        /// <summary>
        /// Being async void, navigation does not wait for the token check, so the form can appear
        /// before the automatic sign-in moves away.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            HasNavigationBar = false;
            // Any exception from secure storage or the refresh call is caught and ignored, leaving
            // the user on the form.
            try
            {
                // Only the presence of a stored token is checked; its value is not read here.
                if (await SecureStorage.GetAsync("oauth_token") != null)
                {
                    await RefreshToken();
                }
                    
            }
            catch (Exception) 
            {
            }
        }

        public DelegateCommand RegisterCommand => _registerCommand ?? (_registerCommand = new DelegateCommand(async () => await ExecuteRegisterCommand()));

        private async Task ExecuteRegisterCommand()
        {
            await _nav.NavigateAsync("RegisterPage");
        }
    }
}
