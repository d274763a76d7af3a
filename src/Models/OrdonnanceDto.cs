using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace TelraLia.Models
{
    public enum RequestState
    {
        Pending = 0,
        Read = 1
    }

    /// <summary>
    /// A prescription request, typed (Products) or photographed (FileName), with the pharmacies'
    /// replies. FileName and Statut are changed in place on a shown request, so they tell their
    /// bindings.
    /// </summary>
    public class OrdonnanceDto : BindableBase
    {
        private string _fileName;
        private int _statut;

        public long Id { get; set; }
        public DateTime DateOrdonnance { get; set; }
        public string Comments { get; set; }
        public bool NeedAllProducts { get; set; }
        public string FileName { get => _fileName; set => SetProperty(ref _fileName, value); }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public List<string> Products { get; set; }
        public int Statut
        {
            get => _statut;
            set
            {
                if (SetProperty(ref _statut, value))
                    RaisePropertyChanged(nameof(ShowNewResponse));
            }
        }
        public List<ResponseOrdonnanceDto> Reponses { get; set; } = new List<ResponseOrdonnanceDto>();

        public string ProductsJoin => Products == null ? null : string.Join(", ", Products);

        // The new-reply mark shows on requests not read yet that have replies.
        public bool ShowNewResponse => Statut == (int)RequestState.Pending && Reponses.Count > 0;
    }

    /// <summary>
    /// The requests of one day, under that day's long date.
    /// </summary>
    public class GroupedOrdonnanceDto : ObservableCollection<OrdonnanceDto>
    {
        public string LongName { get; set; }
    }

    /// <summary>
    /// One pharmacy's reply: which of the requested products it has, with their prices.
    /// </summary>
    public class ResponseOrdonnanceDto
    {
        public string Designation { get; set; }
        public string Adresse { get; set; }
        public string Comments { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool EstDisponible { get; set; }
        public bool EstTotal { get; set; }
        public List<Product> AvailableProducts { get; set; }

        // 2 when every product is there, 1 when some are, 0 when none is.
        public int Disponibilite => EstTotal ? 2 : EstDisponible ? 1 : 0;
    }

    public class Product
    {
        public string NumProduct { get; set; }
        public string ProductName { get; set; }
        public bool AcceptEquivalent { get; set; }
        public decimal? ProductPrice { get; set; }
    }

    /// <summary>
    /// The server refuses a request while the user has no valid subscription.
    /// </summary>
    public class NoSubscriptionException : Exception
    {
    }
}
