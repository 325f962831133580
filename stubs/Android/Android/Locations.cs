// Stand-in for the phone's location service: it keeps the test providers an app registers and
// keeps and prints each mock location it is given, as other apps on the phone would see it.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Hardware;
using Android.OS;

namespace Android.Hardware
{
    public enum SensorStatus { NoContact = -1, Unreliable = 0, AccuracyLow = 1, AccuracyMedium = 2, AccuracyHigh = 3 }
}

namespace Android.Locations
{
    public enum Power { Low = 1, Medium = 2, High = 3 }

    public class Location
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public long Time { get; set; }
        public float Accuracy { get; set; }
        public float VerticalAccuracyMeters { get; set; }
        public float Speed { get; set; }
        public long ElapsedRealtimeNanos { get; set; }
        public Bundle Extras { get; set; }
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";

        readonly Dictionary<string, bool> testProviders = new Dictionary<string, bool>();

        /// <summary>
        /// The last mock fix per provider, as the phone would hand it to other apps.
        /// </summary>
        public readonly Dictionary<string, Location> LastLocations = new Dictionary<string, Location>();

        public void AddTestProvider(string name, bool requiresNetwork, bool requiresSatellite, bool requiresCell, bool hasMonetaryCost, bool supportsAltitude, bool supportsSpeed, bool supportsBearing, Power powerRequirement, SensorStatus accuracy)
        {
            lock (testProviders)
                testProviders[name] = false;
        }

        public void RemoveTestProvider(string name)
        {
            lock (testProviders)
            {
                // Android throws for a provider that is not a test provider.
                if (!testProviders.Remove(name))
                    throw new ArgumentException("Provider \"" + name + "\" unknown");
                LastLocations.Remove(name);
            }
        }

        public void SetTestProviderEnabled(string name, bool enabled)
        {
            lock (testProviders)
            {
                if (!testProviders.ContainsKey(name))
                    throw new ArgumentException("Provider \"" + name + "\" unknown");
                testProviders[name] = enabled;
            }
        }

        public void SetTestProviderLocation(string name, Location location)
        {
            lock (testProviders)
            {
                if (!testProviders.TryGetValue(name, out bool enabled) || !enabled)
                    throw new ArgumentException("Provider \"" + name + "\" unknown or disabled");
                LastLocations[name] = location;
            }
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[location service] {0}: {1:0.00000000}, {2:0.00000000}, alt {3:0.000} m, accuracy {4:0.000} m",
                name, location.Latitude, location.Longitude, location.Altitude, location.Accuracy));
        }
    }
}
