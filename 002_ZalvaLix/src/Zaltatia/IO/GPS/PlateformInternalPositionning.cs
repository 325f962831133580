/*
 * Feeds an Android test location provider named "gps" from the position and satellite data of
 * MotorInterface.Singleton, and separately reads the device location through Xamarin.Essentials.
 * StartMock replaces any existing test provider, enables a new one and starts a one-second timer.
 * Each tick builds a Location with an extras bundle and pushes it to that provider, until StopMock
 * stops the timer and removes the provider. The static Context cnt must be set before starting,
 * stopping or ticking, because every LocationManager lookup goes through it. GetPosition queues a
 * fetch and returns whatever the last completed fetch stored.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Locations;

using Zaltatia.IO.GPS;
using IxsatraSDK;
using System.Timers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Zaltatia.IO.GPS
{
    public class PlateformInternalPositionning : InternalPositionning
    {
        public static PlateformInternalPositionning Singleton = new PlateformInternalPositionning();

        public PlateformInternalPositionning()
        {
            
            // Field initializers run before the constructor body, so the timer already exists
            // here; the Elapsed handler runs on a thread-pool thread every 1000 ms while the timer
            // is enabled.
            t.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
            {
                var PosObj = MotorInterface.Singleton.PositionObject;
                var SatObj = MotorInterface.Singleton.SatellitesObject;

                Bundle locationBundle = new Bundle();
                locationBundle.PutString("mockProvider", "SXblueToolBox");
                locationBundle.PutInt("satellites", SatObj.SatsTracked(MotorInterface.Satellites.SV.SVType.Unknown, 0));
                locationBundle.PutInt("totalSatInView", SatObj.SatsVisible(MotorInterface.Satellites.SV.SVType.Unknown, 0));
                locationBundle.PutFloat("pdop", (float)PosObj.PDOP);
                locationBundle.PutFloat("hdop", (float)PosObj.HDOP);
                locationBundle.PutFloat("vdop", (float)PosObj.VDOP);
                locationBundle.PutFloat("diffAge", (float) PosObj.DiffAge);
                locationBundle.PutInt("diffStatus", 1);
                locationBundle.PutFloat("vrms", (float)PosObj.VRMS);
                locationBundle.PutFloat("mslHeight", (float)PosObj.Altitude);
                locationBundle.PutFloat("undulation", (float)0);
                locationBundle.PutString("receiverModel", "SxBluePlatinum");
                // The UTC time of day is formatted as hhmmss with two decimals and parsed back as
                // a number, e.g. 13:45:07.25 becomes 134507.25; the invariant culture keeps '.' as
                // the separator both ways.
                locationBundle.PutFloat("utcTime", float.Parse(DateTime.UtcNow.ToString("HHmmss.ff", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));

                // Time and ElapsedRealtimeNanos both come from the clock at tick time; altitude is
                // PosObj.Altitude when OrthometricHeight is set, otherwise PosObj.GEOID.
                Location mockLocation = new Location("gps")
                {
                    Latitude = PosObj.Latitude,
                    Longitude = PosObj.Longitude,
                    Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    Accuracy = (float)PosObj.HRMS,
                    VerticalAccuracyMeters = (float)PosObj.VRMS,
                    Speed = (float)PosObj.Speed,
                    Altitude = OrthometricHeight ? PosObj.Altitude : PosObj.GEOID,
                    ElapsedRealtimeNanos = SystemClock.ElapsedRealtimeNanos(),
                    Extras = locationBundle
                };

                // cnt is read on every tick, so it must stay set for as long as the timer runs.
                LocationManager locationManager = (LocationManager)cnt.GetSystemService(Context.LocationService);
                locationManager.SetTestProviderLocation("gps", mockLocation);

            });
        }

        private System.Timers.Timer t = new System.Timers.Timer(1000);

        public static Context cnt = null;

        public override bool MockLocationAllowed => true;

        public override void StartMock()
        {
            LocationManager locationManager = (LocationManager)cnt.GetSystemService(Context.LocationService);
            // Removal failures are swallowed, so starting still proceeds when no earlier test
            // provider exists.
            try
            {
                locationManager.RemoveTestProvider(LocationManager.GpsProvider);
            }
            catch (Exception ex)
            {
            }

            locationManager.AddTestProvider(
                LocationManager.GpsProvider,
                false,              // req. Network
                false,              // req. Satellite
                false,              // req. Cell
                false,              // has monetary cost
                true,               // supports altitude
                true,               // supports speed
                true,               // supports bearing
                Power.High,
                SensorStatus.AccuracyLow
            );
            locationManager.SetTestProviderEnabled(LocationManager.GpsProvider, true);
            // The timer starts only after the provider is added and enabled, so the first tick
            // finds it ready.
            t.Start();

            
        }

        public override void StopMock()
        {
            // The timer stops first, so no new tick is raised after the provider is removed.
            t.Stop();
            LocationManager locationManager = (LocationManager)cnt.GetSystemService(Context.LocationService);
            try
            {
                locationManager.RemoveTestProvider(LocationManager.GpsProvider);
            }
            catch (Exception ex)
            {
            }
            
        }

        public override bool isMocked => t.Enabled;

        /// <summary>
        /// Both fields are static, so every instance shares them, not only the Singleton.
        /// </summary>
        private static Position LastPos=null;
        private static bool alreadyin=false;

        public override InternalPositionning.Position GetPosition
        {
            get
            {
                // The fetch is only queued here and the getter returns before it runs, so each
                // call yields an earlier fetch's result, or null until one has succeeded.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    // Checked and set on the main thread before any await, so a request is dropped
                    // while an earlier one is still pending and at most one fetch runs at a time.
                    if (alreadyin) return;
                    alreadyin = true;
                    try
                    {
                        var request = new Xamarin.Essentials.GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.Best,new TimeSpan(0, 0, 5));
                        var location = await Xamarin.Essentials.Geolocation.GetLocationAsync(request);

                        if (location == null)
                        {
                            location = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                        }

                        if (location != null)
                        {
                            Position p = new Position();
                            p.Altitude = location.Altitude.HasValue ? location.Altitude.Value : 0.0;
                            p.Latitude = location.Latitude;
                            p.Longitude = location.Longitude;
                            // A missing accuracy becomes 3000 m and a missing altitude 0.0, so a
                            // sparse fix still produces a stored Position.
                            p.PrecisionInMeter = location.Accuracy.HasValue ? location.Accuracy.Value : 3000;
                            p.TimeOfFix = location.Timestamp.LocalDateTime;
                            LastPos = p;
                        }
                    }
                    catch (Exception ex) when (ex is Xamarin.Essentials.FeatureNotSupportedException)
                    {
                        // Handle not supported on the device
                    }
                    catch (Xamarin.Essentials.FeatureNotEnabledException fneEx)
                    {
                        // Handle not enabled on device
                    }
                    catch (Xamarin.Essentials.PermissionException pEx)
                    {
                        // Handle permission exception
                    }
                    catch (Exception ex)
                    {
                        // Unable to get location
                    }
                    // Every exception is caught above, so this reset always runs and a later call
                    // can fetch again.
                    alreadyin = false;

                }
                );

                return LastPos;


            }
        }
    }
}
