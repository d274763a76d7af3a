/*
 * Lists the pharmacies returned by GetPharmacieGarde for a fixed code, loaded each time the page
 * is navigated to. A tapped pharmacy is passed under the "Item" key, which
 * PharmacieDetailPageViewModel reads, to PharmacieDetailPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Navigation;

using TelraLia.Models;
using System.Timers;
using Xamarin.Essentials;
using TelraLia.Services;
using System.Collections.ObjectModel;

namespace TelraLia.ViewModels
{
    class PharmacieGardePageViewModel : ViewModelBase2
    {

        private ObservableCollection<Pharmacie> _pharmacies;

        public PharmacieGardePageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Pharmacies de garde";
        }

        public ObservableCollection<Pharmacie> Pharmacies
        {
            get { return _pharmacies; }
            set { SetProperty(ref _pharmacies, value); }
        }


        /// <summary>
        /// The base call is skipped; the base hook is empty.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
             await GetData();
        }


        /// <summary>
        /// A new command is created on each read of the property. The tapped item arrives as its
        /// parameter.
        /// </summary>
        public DelegateCommand<Pharmacie> PharmacieTappedCommand
        {
            get
            {
                return new DelegateCommand<Pharmacie>(async (Pharmacie) =>
                {
                    NavigationParameters paramN = new NavigationParameters();
                    paramN.Add("Item", Pharmacie);
                    await _nav.NavigateAsync("PharmacieDetailPage", paramN);
                });
            }
        }


        private async Task GetData()
        {
            List<Pharmacie> pharmacies = await _restService.GetPharmacieGarde("YDE");

            // A null result keeps the previous list. Otherwise the whole collection is replaced
            // rather than edited, so the bound list gets a single property change.
            if (pharmacies != null)
            {
                Pharmacies = new ObservableCollection<Pharmacie>(pharmacies);
            }
        }

    }
}
