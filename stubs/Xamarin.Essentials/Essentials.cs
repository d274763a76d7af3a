// Stand-in for Xamarin.Essentials' device features (the served package throws for each of them
// off a phone). The device folder (DEVICE_FOLDER), the GPS fix (DEVICE_GPS, "latitude,longitude")
// are settings; a test switches the network with Connectivity.NetworkAccess.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The app's storage on the phone: the device folder setting.</summary>
        public static string AppDataDirectory => Environment.GetEnvironmentVariable("DEVICE_FOLDER") ?? Path.Combine(Path.GetTempPath(), "device");
    }

    /// <summary>
    /// Values are stored as plain text files, one per key, in a securestorage folder under the
    /// device folder. Xamarin.Essentials instead keeps them in the platform keychain or keystore.
    /// </summary>
    public static class SecureStorage
    {
        static string PathOf(string key)
        {
            var folder = Path.Combine(FileSystem.AppDataDirectory, "securestorage");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, key);
        }

        // As on the phone, the store is read and written off the calling thread.
        public static Task<string> GetAsync(string key) =>
            Task.Run(() => File.Exists(PathOf(key)) ? File.ReadAllText(PathOf(key)) : null);

        public static Task SetAsync(string key, string value) => Task.Run(() => File.WriteAllText(PathOf(key), value));

        public static bool Remove(string key)
        {
            var exists = File.Exists(PathOf(key));
            File.Delete(PathOf(key));
            return exists;
        }
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess access = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Setting it switches the network off or on, as the phone would report it.</summary>
        public static NetworkAccess NetworkAccess
        {
            get => access;
            set
            {
                access = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>Great-circle distance on a sphere of the earth's mean radius.</summary>
        public static double CalculateDistance(Location a, Location b, DistanceUnits units)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Radians(b.Latitude - a.Latitude) / 2), 2)
                + Math.Cos(Radians(a.Latitude)) * Math.Cos(Radians(b.Latitude)) * Math.Pow(Math.Sin(Radians(b.Longitude - a.Longitude) / 2), 2);
            var kilometers = 2 * 6371 * Math.Asin(Math.Sqrt(h));
            return units == DistanceUnits.Miles ? kilometers / 1.609344 : kilometers;
        }
    }

    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public static class Geolocation
    {
        /// <summary>The fix from DEVICE_GPS; without one, location is off.</summary>
        public static Task<Location> GetLocationAsync()
        {
            var fix = Environment.GetEnvironmentVariable("DEVICE_GPS");
            if (string.IsNullOrWhiteSpace(fix))
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            var parts = fix.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            // Prints the number to the console instead of opening the phone's dialer as
            // Xamarin.Essentials does; tests look for this line in the output.
            Console.WriteLine("Dialer: " + number);
        }
    }

    public enum NavigationMode
    {
        None,
        Driving
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            // Prints the place and navigation mode instead of opening a maps app as
            // Xamarin.Essentials would.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Map: {0},{1} ({2})", location.Latitude, location.Longitude, options.NavigationMode));
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : Exception
    {
    }

    public class FeatureNotEnabledException : Exception
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public class PermissionException : Exception
    {
    }
}
