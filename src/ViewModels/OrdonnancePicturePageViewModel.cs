/*
 * Sends a prescription image that was photographed or picked on the main page, together with
 * optional comments. OnNavigatingTo takes the path from the "ImagePath" parameter and sets
 * NeedAllProducts to true. Sending builds an OrdonnanceDto with the device location and posts it.
 * On success it goes back and publishes OrdonnanceSentEvent "ok", which the main page handles by
 * reloading its list and opening the last requests.
 */
using TelraLia.Events;
using TelraLia.Helpers;
using TelraLia.Models;
using TelraLia.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using System;
using System.Threading.Tasks;

namespace TelraLia.ViewModels {
    class OrdonnancePicturePageViewModel : ViewModelBase2
    {
        private string _imagePath;
        public string ImagePath { get => _imagePath; set => SetProperty(ref _imagePath, value); }

        private string _comments;
        public string Comments { get => _comments; set => SetProperty(ref _comments, value); }

        private bool _needAllProducts;
        public bool NeedAllProducts { get => _needAllProducts; set => SetProperty(ref _needAllProducts, value); }

        private DelegateCommand _sendOrdonnanceCommand;

        private IEventAggregator _eA;
        public OrdonnancePicturePageViewModel(IEvmetiaRestService RestService, INavigationService nav, IEventAggregator eA) : base(RestService, nav)
        {
            Title = "Ordonnance";
            _eA = eA;
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // The as cast gives null, rather than throwing, when the value is not a string.
            ImagePath = parameters["ImagePath"] as string;
            NeedAllProducts = true;
        }


        #region commands

        public DelegateCommand SendOrdonnanceCommand => _sendOrdonnanceCommand ?? (_sendOrdonnanceCommand = new DelegateCommand(async () => await ExecuteSendOrdonnanceCommandAsync()));

        private async Task ExecuteSendOrdonnanceCommandAsync()
        {
            var location = await Utils.getLocation();

            // Id 0 marks a new record; the image travels as the local file path in FileName, and
            // Products stays null because the image stands in for the list.
            OrdonnanceDto ordonnanceDto = new OrdonnanceDto
            {
                Id = 0,
                DateOrdonnance = DateTime.Now,
                Comments = Comments,
                NeedAllProducts = NeedAllProducts,
                FileName = ImagePath,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Products = null
            };

            // When not all products are needed, the comments must name them; for example,
            // NeedAllProducts false with Comments "  " shows the alert and posts nothing.
            if (!NeedAllProducts && string.IsNullOrWhiteSpace(Comments))
            {
                await _restService.dlg.AlertAsync("Veuillez préciser les produits dont vous avez besoin", "Error", "Okay");
            }
            else
            {
                try
                {
                    // A false result leaves the user on this page without a message.
                    if (await _restService.PostOrdonnance(ordonnanceDto))
                    {
                        await _nav.GoBackAsync();
                        _eA.GetEvent<OrdonnanceSentEvent>().Publish("ok");
                    }
                }
                catch (NoSubscriptionException)
                {
                    await _restService.dlg.AlertAsync("Veuillez acheter un abonnement s'il vous plait!", "Error", "Okay");
                    await _nav.SelectTabAsync("AbonnementListPage");
                }
            }
        }


        #endregion
    }
}
