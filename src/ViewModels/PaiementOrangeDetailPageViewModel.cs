/*
 * Holds the same three payment values as PaiementDetailPageViewModel and differs only in its
 * title: OnNavigatingTo reads "Item", "Abonnement" and "NumeroTel" from the navigation parameters
 * into bindable properties.
 */
using TelraLia.Models;
using TelraLia.Services;
using Prism.Navigation;

namespace TelraLia.ViewModels
{
    class PaiementOrangeDetailPageViewModel : ViewModelBase2
    {
        public PaiementOrangeDetailPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Paiement Orange Money";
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
            // The as casts give null, rather than throwing, for a value of another type.
            Paiement = parameters["Item"] as PaiementResult;
            Abonnement = parameters["Abonnement"] as string;
            NumeroTel = parameters["NumeroTel"] as string;
        }




    }
}
