/*
 * Collects a phone number and pays for the subscription type passed in under "Item".
 * SubscriptionCommand first posts a payment request built from the chosen Abonnement. If that
 * succeeds, it reads the device location and posts a subscription record that carries the
 * payment's channel and id. When the record is accepted, it opens a detail page chosen by the
 * channel and then connects to the hub. Every step needs Abonnement, so OnNavigatingTo must have
 * set it before the command runs.
 */
using TelraLia.Models;
using TelraLia.Services;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using TelraLia.Helpers;

namespace TelraLia.ViewModels
{
    internal class AbonnementPageViewModel : ViewModelBase2
    {
        private Abonnement _abonnement;
        private string _numeroTel;
        private string _codePaiement;
        private int _moyenPaiement;
        private DelegateCommand _subscriptionCommand;

        public AbonnementPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Effectuer un paiement";
        }

        public Abonnement Abonnement
        {
            get => _abonnement;
            set => SetProperty(ref _abonnement, value);
        }

        public String NumeroTel
        {
            get => _numeroTel;
            set => SetProperty(ref _numeroTel, value);
        }

        public String CodePaiement
        {
            get => _codePaiement;
            set => SetProperty(ref _codePaiement, value);
        }

        public int MoyenPaiement
        {
            get => _moyenPaiement;
            set => SetProperty(ref _moyenPaiement, value);
        }

        /// <summary>
        /// Created on first read and cached, so every binding shares one command instance.
        /// </summary>
        public DelegateCommand SubscriptionCommand => _subscriptionCommand ?? (_subscriptionCommand = new DelegateCommand(async () => await ExecuteSubscriptionCommandAsync()));

        private async Task ExecuteSubscriptionCommandAsync()
        {
            // A null, empty or whitespace-only number stops the flow with an alert before any
            // network call is made.
            if(string.IsNullOrWhiteSpace(NumeroTel))
            {
                await _restService.dlg.AlertAsync("Veuillez entrer un numéro de téléphone", "Error", "Okay", null);
                return;
            }
            // Montant goes over the wire as text, so 5000 becomes "5000", and item_ref ties the
            // payment to the subscription type.
            var par = new PaiementParamDto
            {
                amount = string.Format("{0}", Abonnement.Montant),
                phonenumber = NumeroTel,
                item_ref = Abonnement.Id,
            };

            var paiementResult =  await _restService.PostPaiement(par);
            // A null payment result skips location and registration and shows the failure alert in
            // the else branch.
            if(paiementResult != null)
            {
                var location = await Utils.getLocation();
                // Id is 0 because this is a new record, and the payment channel and id returned by
                // the payment service are stored in place of the page's own MoyenPaiement and
                // CodePaiement.
                var dto = new AbonnementDto
                {
                    Id = 0,
                    TypeAbonnementId = Abonnement.Id,
                    MoyenPaiement = paiementResult.channel,
                    NumeroTel = NumeroTel,
                    CodePaiement = paiementResult.paymentId,
                    Latitude = location.Latitude,
                    Longitude = location.Longitude
                };

                var data = await _restService.PostAbonnement(dto);

                // If the subscription post returns false, there is no navigation and no message,
                // so the user stays on this page.
                if(data)
                {
                    var param = new NavigationParameters();
                    param.Add("Item", paiementResult);
                    param.Add("Abonnement", Abonnement.Designation);
                    param.Add("NumeroTel", NumeroTel);
                    // The channel is matched exactly, so any value other than "CM_ORANGEMONEY"
                    // goes to the generic detail page.
                    if (paiementResult.channel == "CM_ORANGEMONEY")
                    {
                        // In Prism, the "../" prefix removes this form from the navigation stack,
                        // so going back does not return to a completed payment.
                        await _nav.NavigateAsync("../PaiementOrangeDetailPage", param);
                    }
                    else
                    {
                        await _nav.NavigateAsync("../PaiementDetailPage", param);
                    }
                    // The hub connection starts only after navigation has finished and only for a
                    // recorded subscription.
                    await _restService.ConnectToHub();
                }
            }
            else
            {
                await _restService.dlg.AlertAsync("Impossible de contacter le service de paiement\nVeuillez réessayer plus tard SVP!", "Error", "Okay", null);
                return;
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Any value under "Item" that is not an Abonnement leaves Abonnement null.
            Abonnement = parameters["Item"] as Abonnement;
        }
    }
}
