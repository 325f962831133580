// Stand-in for the Android API the app calls: activities, contexts and bundles.
using System.Collections.Generic;
using Android.Locations;

namespace Android.OS
{
    public class Bundle
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void PutString(string key, string value) { Values[key] = value; }
        public void PutInt(string key, int value) { Values[key] = value; }
        public void PutFloat(string key, float value) { Values[key] = value; }
    }

    public static class SystemClock
    {
        static readonly System.Diagnostics.Stopwatch sinceBoot = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// This counts from the first use of this class, unlike Android, where the count runs from
        /// boot, deep sleep included.
        /// </summary>
        public static long ElapsedRealtimeNanos() { return sinceBoot.ElapsedTicks * (1000000000L / System.Diagnostics.Stopwatch.Frequency); }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string LocationService = "location";

        // One location service for the whole phone, as the system holds it.
        static readonly LocationManager locationManager = new LocationManager();

        public object GetSystemService(string name)
        {
            // Only the location service exists here; Android also returns its other services by
            // name.
            return name == LocationService ? locationManager : null;
        }
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// What the system does when it launches the activity.
        /// </summary>
        public void Launch()
        {
            OnCreate(null);
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.App
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class ActivityAttribute : System.Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}
