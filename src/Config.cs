namespace TelraLia
{
    /// <summary>
    /// Where the app's servers are. The platform head (or a test) sets them before the app starts;
    /// the defaults are this machine.
    /// </summary>
    public static class Config
    {
        public static string ApiUrl { get; set; } = "http://127.0.0.1:5000";

        public static string PaiementApiUrl { get; set; } = "http://127.0.0.1:5000/paiement";
    }
}
