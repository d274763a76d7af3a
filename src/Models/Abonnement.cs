namespace TelraLia.Models
{
    /// <summary>
    /// A subscription type as the server lists it.
    /// </summary>
    public class TypeAbonnementDto
    {
        public int id { get; set; }
        public string designation { get; set; }
        public int prix { get; set; }
        public string comments { get; set; }
        public int dureeValidite { get; set; }
    }

    /// <summary>
    /// A subscription type as the list shows it.
    /// </summary>
    public class Abonnement
    {
        public int Id { get; set; }
        public string Designation { get; set; }
        public string Description { get; set; }
        public int PeriodeType { get; set; }
        public string Price { get; set; }
        public int Montant { get; set; }
    }

    /// <summary>
    /// The subscription asked for, with the code of the payment that settles it.
    /// </summary>
    public class AbonnementDto
    {
        public int Id { get; set; }
        public int TypeAbonnementId { get; set; }
        public string MoyenPaiement { get; set; }
        public string NumeroTel { get; set; }
        public string CodePaiement { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PaiementParamDto
    {
        public string amount { get; set; }
        public string phonenumber { get; set; }
        public int item_ref { get; set; }
    }

    /// <summary>
    /// The payment service's answer: the payment placed and how to confirm it.
    /// </summary>
    public class PaiementResult
    {
        public string paymentId { get; set; }
        public string channel { get; set; }
        public string channel_name { get; set; }
        public string channel_ussd { get; set; }
        public string message { get; set; }
        public string payment_url { get; set; }
    }
}
