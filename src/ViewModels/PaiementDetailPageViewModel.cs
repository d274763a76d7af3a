/*
 * Shows the details of a payment: OnNavigatingTo copies the "Item" parameter as a PaiementResult,
 * and "Abonnement" and "NumeroTel" as strings, into bindable properties, and any value of another
 * type becomes null.
 */
using TelraLia.Models;
using TelraLia.Services;
using Prism.Navigation;

namespace TelraLia.ViewModels
{
    class PaiementDetailPageViewModel : ViewModelBase2
    {
        public PaiementDetailPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Détail paiement";
        }

        PaiementResult _paiement;
        public PaiementResult Paiement { get => _paiement; set => SetProperty(ref _paiement, value); }

        string _numeroTel;
        public string NumeroTel { get => _numeroTel; set => SetProperty(ref _numeroTel, value); }

        string _abonnement;
        public string Abonnement { get => _abonnement; set => SetProperty(ref _abonnement, value); }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // These keys must match those set by the page that navigates here.
            Paiement = parameters["Item"] as PaiementResult;
            Abonnement = parameters["Abonnement"] as string;
            NumeroTel = parameters["NumeroTel"] as string;
        }




    }
}
