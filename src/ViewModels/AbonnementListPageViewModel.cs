/*
 * Shows the list of subscription types a user can pay for. Each time the page is navigated to,
 * GetData awaits the REST service's subscription types and rebuilds Abonnements from them. Tapping
 * an entry passes that Abonnement under the "Item" key to AbonnementPage.
 */
using TelraLia.Services;
using Prism.Commands;
using Prism.Navigation;
using System.Collections.ObjectModel;
using TelraLia.Models;
using System.Threading.Tasks;

namespace TelraLia.ViewModels
{
    internal class AbonnementListPageViewModel : ViewModelBase2
    {
        private ObservableCollection<Abonnement> _abonnements;

        public AbonnementListPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Payer un abonnement";
        }

        public ObservableCollection<Abonnement> Abonnements
        {
            get => _abonnements;
            set => SetProperty(ref _abonnements, value);
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            await GetData();
        }

        /// <summary>
        /// The expression-bodied property builds a new DelegateCommand on every read, so each
        /// binding gets its own instance.
        /// </summary>
        public DelegateCommand<Abonnement> AbonnementTappedCommand => new DelegateCommand<Abonnement>(async (Abonnement) => {
            var parameters = new NavigationParameters();
            parameters.Add("Item", Abonnement);
            await _nav.NavigateAsync("AbonnementPage",parameters);
        });

        /// <summary>
        /// Maps each DTO to a display model, formatting the price into text while keeping the raw
        /// amount in Montant for the payment step.
        /// </summary>
        private async Task GetData()
        {
            var data = await _restService.GetTypeAbonnements();

            // On a null response the current collection is left unchanged, which is still null on
            // the first load.
            if(data != null)
            {
                // A fresh collection is assigned through the setter so the view rebinds to it
                // rather than merging with the old items.
                Abonnements = new ObservableCollection<Abonnement>();
                foreach(var item in data)
                {
                    // For example, designation "Mensuel" with prix 5000 gives Designation "Mensuel
                    // (5000 FCFA)" and Price "5000 FCFA".
                    var abonnement = new Abonnement
                    {
                        Id = item.id,
                        Designation = string.Format("{0} ({1} FCFA)", item.designation,item.prix),
                        Description = item.comments,
                        PeriodeType = item.dureeValidite,
                        Price = string.Format("{0}", item.prix) + " FCFA",
                        Montant = item.prix
                    };

                    Abonnements.Add(abonnement);
                }
            }
        }
    }
}
