/*
 * Lets the user type a prescription as numbered product rows instead of sending a photo. The list
 * starts with five blank rows numbered 1 to 5, and the add and remove commands change it. Sending
 * keeps only rows with a non-blank name and posts them in an OrdonnanceDto with the device
 * location and NeedAllProducts true. On success it goes back and publishes OrdonnanceSentEvent
 * "ok", as the picture page does.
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
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace TelraLia.ViewModels
{
    class OrdonnanceTextPageViewModel : ViewModelBase2
    {
        private ObservableCollection<Product> _products;
        public ObservableCollection<Product> Products { get => _products; set => SetProperty(ref _products, value); }

        private DelegateCommand _sendOrdonnanceCommand;
        private DelegateCommand _addProductCommand;
        private DelegateCommand<Product> _removeProductCommand;

        private IEventAggregator _eA;

        public OrdonnanceTextPageViewModel(IEvmetiaRestService RestService, INavigationService nav, IEventAggregator eA) : base(RestService, nav)
        {
            Title = "Saisie de l'ordonnance";
            _eA = eA;
            Products = new ObservableCollection<Product>(new List<Product>
            {
                new Product()
                {
                    NumProduct = "1",
                    ProductName = "",
                    AcceptEquivalent = false
                },
                new Product()
                {
                    NumProduct = "2",
                    ProductName = "",
                    AcceptEquivalent = false
                },
                new Product()
                {
                    NumProduct = "3",
                    ProductName = "",
                    AcceptEquivalent = false
                },
                new Product()
                {
                    NumProduct = "4",
                    ProductName = "",
                    AcceptEquivalent = false
                },
                new Product()
                {
                    NumProduct = "5",
                    ProductName = "",
                    AcceptEquivalent = false
                },
            });
        }

        /// <summary>
        /// Navigation parameters are ignored here, and the base implementation is not called.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {

        }


        #region commands

        public DelegateCommand SendOrdonnanceCommand => _sendOrdonnanceCommand ?? (_sendOrdonnanceCommand = new DelegateCommand(async () => await ExecuteSendOrdonnanceCommandAsync()));

        private async Task ExecuteSendOrdonnanceCommandAsync()
        {
            var location = await Utils.getLocation();
            // Only product names are sent; NumProduct and AcceptEquivalent are not part of the
            // DTO. For example, rows "A", "" and " B " send ["A", " B "], with names left
            // untrimmed.
            OrdonnanceDto ordonnanceDto = new OrdonnanceDto
            {
                Id = 0,
                DateOrdonnance = DateTime.Now,
                Comments = null,
                NeedAllProducts = true,
                FileName = null,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Products = new List<string>()
            };

            foreach (var product in Products)
            {
                if (!string.IsNullOrWhiteSpace(product.ProductName))
                {
                    ordonnanceDto.Products.Add(product.ProductName);
                }
            }

            // A list with no named product is refused with an alert, and nothing is posted.
            if (ordonnanceDto.Products.Count == 0)
            {
                await _restService.dlg.AlertAsync("Veuillez saisir au moins un produit", "Error", "Okay");
            }
            else
            {
                try
                {
                    // A false result leaves the user on this page without a message; a missing
                    // subscription moves the user to the subscription tab.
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

        public DelegateCommand AddProductCommand => _addProductCommand ?? (_addProductCommand = new DelegateCommand(ExecuteAddProductCommand));
        /// <summary>
        /// After every row has been removed, DefaultIfEmpty makes the maximum 0, so the new row is
        /// numbered "1"; int.Parse needs every NumProduct to be numeric text, as it is for all rows
        /// created in this class.
        /// </summary>
        private void ExecuteAddProductCommand()
        {
            // Numbering follows the highest number, so after a removal no number repeats, e.g.
            // removing row 2 of 5 then adding gives "6".
            Products.Add(new Product
            {
                NumProduct = (Products.Select(p => int.Parse(p.NumProduct)).DefaultIfEmpty().Max() + 1).ToString(),
                ProductName = "",
                AcceptEquivalent = false
            });
        }

        public DelegateCommand<Product> RemoveProductCommand => _removeProductCommand ?? (_removeProductCommand = new DelegateCommand<Product>(ExecuteRemoveProductCommand));

        /// <summary>
        /// A null parameter is ignored.
        /// </summary>
        private void ExecuteRemoveProductCommand(Product product)
        {
            if (product != null)
            {
                // Removes the tapped row itself, so with several rows of the same name, such as
                // blank rows, the others stay.
                Products.Remove(product);
            }
        }



        #endregion


    }
}
