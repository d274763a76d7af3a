using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelraLia.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// The phone's position. Exceptions (location off, no permission) reach the caller, whose
        /// error handling recognises them by their Geolocation origin.
        /// </summary>
        public static async Task<Location> getLocation()
        {
            return await Geolocation.GetLocationAsync();
        }
    }
}
