/*
 * Collects the registration form fields bound from the page. ExecuteRegisterCommand requires only
 * UserName and Password. It then reads the device location and sends a RegisterModelDto to the
 * REST service. When a User comes back, the navigation stack is reset to the main tabbed page with
 * that user under "CurrentUser". Every other field, ConfirmPassword included, is sent as entered,
 * and the server's answer decides whether registration succeeds.
 */
using System;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Navigation;

using TelraLia.Models;
using System.Timers;
using Xamarin.Essentials;
using TelraLia.Services;

namespace TelraLia.ViewModels
{
    class RegisterPageViewModel : ViewModelBase2
    {

        private bool _hasNavigationBar;
        private string _userName;
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _tel;
        private string _password;
        private string _confirmPassword;
        private string _ville;
        private string _recommendedByName;
        private string _villeId;

        public RegisterPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Register Page";
            // Ville only sets a displayed default; the request carries VilleId, not Ville.
            Ville = "Yaoundé";
            HasNavigationBar = true;
        }

        public bool HasNavigationBar
        {
            get { return _hasNavigationBar; }
            set { SetProperty(ref _hasNavigationBar, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { SetProperty(ref _lastName, value); }
        }

        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        public string Tel
        {
            get { return _tel; }
            set { SetProperty(ref _tel, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set { SetProperty(ref _confirmPassword, value); }
        }

        public string Ville
        {
            get { return _ville; }
            set { SetProperty(ref _ville, value); }
        }

        

        /// <summary>
        /// Bindings must use this exact spelling; the DTO field it feeds is RecommendedByName.
        /// </summary>
        public string RecomendedByName
        {
            get { return _recommendedByName; }
            set { SetProperty(ref _recommendedByName, value); }
        }

        public string VilleId
        {
            get { return _villeId; }
            set { SetProperty(ref _villeId, value); }
        }

        private DelegateCommand _registerCommand;
        public DelegateCommand RegisterCommand => _registerCommand ?? (_registerCommand = new DelegateCommand(async () => await ExecuteRegisterCommand()));
       
        async Task ExecuteRegisterCommand()
        {
            // Empty or whitespace-only values count as missing. The alert is shown and the method
            // returns before any location request or network call.
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
            {
                await _restService.dlg.AlertAsync("Veuillez saisir tous les champs obligatoire", "Error", "Okay");
                return;
            }

            // The location is read only after validation passes. Its coordinates go into the
            // request alongside the form fields.
            var loc = await Helpers.Utils.getLocation();

            RegisterModelDto CurUser = new RegisterModelDto()
            {
                Username = UserName,
                Firstname = FirstName,
                Lastname = LastName,
                RecommendedByName=RecomendedByName,
                Email = Email,
                PhoneNumber = Tel,
                Password = Password,
                PasswordConfirmation = ConfirmPassword,
                VilleId= VilleId,
                Latitude=loc.Latitude,
                Longitude=loc.Longitude
            };

            // A null result leaves the user on this page with the form intact, so they can correct
            // it and try again.
            User CurrentUser = await _restService.Register(CurUser);

            if (CurrentUser != null)
            {
                NavigationParameters CurrentUserParam = new NavigationParameters();
                CurrentUserParam.Add("CurrentUser", CurrentUser);
                // The leading slash makes the navigation absolute, replacing the stack so back
                // cannot return to the registration form.
                await _nav.NavigateAsync("/NavigationPage/MainTabbedPage", CurrentUserParam);
            }

        }


        /// <summary>
        /// Restores the navigation bar on every visit. The base hook is empty and is not called.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            HasNavigationBar = true;
        }

    }
}
