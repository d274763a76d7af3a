/*
 * Shows a ResponseOrdonnanceDto received under "Item", with the same map and distance features as
 * the pharmacy detail page. OnNavigatingTo stores the item, sums the prices of its available
 * products into Total and then awaits calculeDistance. The map command and the distance
 * calculation read the coordinates of the stored item. Errors while mapping or locating are caught
 * and dropped.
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
    class ResponseDetailPageViewModel : ViewModelBase2
    {
        /// <summary>
        /// Holds the response item despite the field name; its coordinates are those of the
        /// responding pharmacy.
        /// </summary>
        private ResponseOrdonnanceDto _pharmacie;
        private decimal _total;
        private string _localisation;
        private string _distanceToPharmacie;
        
        DelegateCommand _localiseCommand;

        public ResponseDetailPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Détail réponse";
        }

        public ResponseOrdonnanceDto Pharmacie
        {
            get => _pharmacie;
            set => SetProperty(ref _pharmacie, value);
        }

        public decimal Total
        {
            get => _total;
            set => SetProperty(ref _total, value);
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
        /// Built on first read and cached for every binding.
        /// </summary>
        public DelegateCommand LocaliseCommand =>
            _localiseCommand ?? (_localiseCommand = new DelegateCommand(async ()=> await ExecuteLocaliseCommandAsync()));

        async Task ExecuteLocaliseCommandAsync()
        {
            try
            {
                Location loc;

                //localisation de la pharmacie
                loc = new Location(Pharmacie.Latitude, Pharmacie.Longitude);

                // Requests driving directions to the pharmacy instead of only a map pin.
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

                // Distance in kilometres from the device to the pharmacy coordinates.
                double distance = Location.CalculateDistance(loc, LocPha, DistanceUnits.Kilometers);

                // Two decimals, e.g. 12.3456 gives "12.35", with the current culture's separator.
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
        /// Prism cannot await this async void override, so Total is set synchronously but the
        /// distance text arrives after navigation.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
           
            Pharmacie = parameters["Item"] as ResponseOrdonnanceDto;
            
            
            // Summed into a local first so Total raises only one change notification.
            decimal total=0;

            foreach(var prod in Pharmacie.AvailableProducts)
            {
                // A product with no price adds 0. For example, prices 1500, null and 2500 give
                // 4000, and an empty list gives 0.
                total += prod.ProductPrice??0m;
            }

            Total = total;

            await calculeDistance();

        }
    }
}
