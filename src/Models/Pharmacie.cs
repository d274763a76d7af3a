/*
 * An on-duty pharmacy's name, address, phone number and coordinates, held as plain settable
 * properties.
 */
namespace TelraLia.Models
{
    /// <summary>
    /// An on-duty pharmacy.
    /// </summary>
    public class Pharmacie
    {
        public string Designation { get; set; }
        public string Adresse { get; set; }
        public string Telephone { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
