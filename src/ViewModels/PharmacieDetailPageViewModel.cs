/*
 * Shows one pharmacy received through navigation and offers commands to dial a number and to open
 * the device map app toward it. OnNavigatingTo stores the "Item" parameter in Pharmacie and then
 * awaits calculeDistance. calculeDistance combines the device location from Utils.getLocation with
 * the pharmacy coordinates to fill DistanceToPharmacie. The map command and the distance
 * calculation both read Pharmacie, so they rely on navigation having set it first. Failures while
 * dialing, mapping or locating are caught and dropped, so the bound properties keep their previous
 * values.
 */
using System;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Navigation;

using TelraLia.Models;
using System.Timers;
using Xamarin.Essentials;
using TelraLia.Services;
using Xamarin.Forms;
using TelraLia.Helpers;

namespace TelraLia.ViewModels
{
    class PharmacieDetailPageViewModel : ViewModelBase2
    {
        private Pharmacie _pharmacie;
        private string _localisation;
        private string _distanceToPharmacie;

        DelegateCommand<string> _callOperatorCommand;
        DelegateCommand _localiseCommand;

        public PharmacieDetailPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Détail pharmacie";
        }

        public Pharmacie Pharmacie
        {
            get => _pharmacie;
            set => SetProperty(ref _pharmacie, value);
        }

        public string Localisation
        {
            get => _localisation;
            set => SetProperty(ref _localisation, value);
        }

        public string DistanceToPharmacie
        {
            get => _distanceToPharmacie;
            set => SetProperty(ref _distanceToPharmacie, value);
        }

        /// <summary>
        /// Built on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public DelegateCommand<string> CallOperatorCommand =>
            _callOperatorCommand ?? (_callOperatorCommand = new DelegateCommand<string>(async (number) => await ExecuteCallOperatorCommand(number)));

        /// <summary>
        /// The body is synchronous despite the async signature. Every exception type is caught, so
        /// the command task never faults and nothing tells the user when the dialer did not open.
        /// </summary>
        public async Task ExecuteCallOperatorCommand(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception)
            {
            }
        }

        public DelegateCommand LocaliseCommand =>
            _localiseCommand ?? (_localiseCommand = new DelegateCommand(async ()=> await ExecuteLocaliseCommandAsync()));

        async Task ExecuteLocaliseCommandAsync()
        {
            try
            {
                Location loc;

                //localisation de la pharmacie
                loc = new Location(Pharmacie.Latitude, Pharmacie.Longitude);

                // Driving mode asks the map app for driving directions to loc rather than only
                // showing a pin.
                var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };

                await Map.OpenAsync(loc, options);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
            }
            catch (Exception ex)
            {
                // Unable to open map
            }
        }

        public async Task calculeDistance()
        {
            try
            {
                Location loc = await Utils.getLocation();

                // localisation de la pharmacie
                Location LocPha = new Location(Pharmacie.Latitude, Pharmacie.Longitude);

                // Straight-line distance over the earth's surface between the device and the
                // pharmacy, in kilometres.
                double distance = Location.CalculateDistance(loc, LocPha, DistanceUnits.Kilometers);

                // "0.00" rounds to two decimals, e.g. 3.456 gives "3.46", using the current
                // culture's decimal separator.
                DistanceToPharmacie = "Vous êtes à " + distance.ToString("0.00") + "km environ de cette pharmacie";


            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
            }
            catch (Exception ex)
            {
                // Unable to get location
            }

        }

        /// <summary>
        /// Prism cannot await an async void override, so navigation finishes before the distance is
        /// known. The text appears later through the property change.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            // The as cast yields null when the parameter is not a Pharmacie. calculeDistance then
            // throws inside its try, and the distance text stays unset.
            Pharmacie = parameters["Item"] as Pharmacie;

            await calculeDistance();

        }
    }
}
