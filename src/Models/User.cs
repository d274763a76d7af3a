/*
 * Data shapes for accounts: the signed-in user the server returns, the login credentials, and the
 * registration form that is sent.
 */
using System;

namespace TelraLia.Models
{
    /// <summary>
    /// The signed-in user as the server returns it, with the token and the subscription state.
    /// </summary>
    public class User
    {
        public string token { get; set; }
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public string NumeroTel { get; set; }
        /// <summary>
        /// IsValid and the three subscription fields below are the same four that
        /// AbonnementEventArgs carries after a payment.
        /// </summary>
        public bool IsValid { get; set; }
        public string TypeAbonnement { get; set; }
        /// <summary>
        /// Nullable, so a user without a subscription date can have null here.
        /// </summary>
        public DateTime? DateAbonnement { get; set; }
        public DateTime? DateFinAbonnement { get; set; }
    }

    public class LoginDto
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class RegisterModelDto
    {
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string RecommendedByName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Both password fields are sent as given; these classes do not compare them.
        /// </summary>
        public string PasswordConfirmation { get; set; }
        public string VilleId { get; set; }
        /// <summary>
        /// Coordinates are plain doubles and stay 0 when not set.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
