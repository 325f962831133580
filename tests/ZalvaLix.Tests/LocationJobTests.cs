/*
 * Checks the Location and Satellites tabs by driving the phone screen with text commands and
 * comparing the printed screen with what the MotorInterface singleton holds. Each test starts
 * connected to the receiver, on the Location tab with no dialog open; tests that switch to
 * Internal GNSS reconnect the receiver before they return. The sky-plot test samples pixels from a
 * snapshot of the plot, using PlotAt to turn a satellite's azimuth and elevation into an image
 * position and Apart to choose a satellite that no other marker crowds. The internal source
 * reports the fixture's phone position, 46.8123, -71.2145.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Locations;
using IxsatraSDK;
using SkiaSharp;
using Xunit;
using SVType = IxsatraSDK.MotorInterface.Satellites.SV.SVType;

namespace ZalvaLix.Tests
{
    /// <summary>
    /// The jobs of the Location and Satellites tabs, done as a user does them.
    /// </summary>
    [Collection("App")]
    public class LocationJobTests
    {
        readonly AppFixture app;

        public LocationJobTests(AppFixture app)
        {
            this.app = app;
            app.Connect(AppFixture.ReceiverName);
            app.Home();
        }

        [Fact]
        public void J01_SplashThenFourTabsAndEverySettingsPage()
        {
            // FirstScreen is the screen captured when the fixture started, before the tabs
            // appeared; in the tabs line, asterisks mark the selected tab.
            Assert.Contains("[page Splash]", app.FirstScreen);
            Assert.Contains("[tabs] *Location* | Satellites | Data | Settings", app.Run("screen"));
            app.Run("tab Settings");
            foreach (var row in new[] { "Alerts", "NTRIP", "Languages and units", "Receiver Settings", "License", "About" })
            {
                // Each row must open a page other than Settings, and back must return to Settings.
                string page = app.Run("tap " + row, "screen");
                Assert.DoesNotContain("[page Settings]", page);
                Assert.Contains("[page Settings]", app.Run("back", "screen"));
            }
        }

        [Fact]
        public void J02_DeviceBarListsSourcesAndConnects()
        {
            string list = app.Run("tap DevicesConnection", "screen");
            Assert.Contains("[row 0] Internal GNSS", list);
            Assert.Contains("[row 1] " + AppFixture.ReceiverName, list);
            app.Run("tap Internal GNSS");
            // The internal source reports the fixture's phone position, printed with six decimals,
            // so 46.8123 shows as 46.812300.
            string phone = app.WaitFor("screen", "46.812300");
            Assert.Contains("Internal GNSS", phone);
            Assert.Contains("-71.214500", phone);
            // Switching back to the receiver here lets later tests see its fix again.
            app.Connect(AppFixture.ReceiverName);
            Assert.Contains(AppFixture.ReceiverName, app.Run("screen"));
        }

        [Fact]
        public void J03_DashboardShowsTheReceiversFix()
        {
            app.WaitFor("screen", "ledon.png");
            // Both waits must pass before any value is read from the output.
            string screen = app.WaitFor("screen", "Autonomous");
            var position = MotorInterface.Singleton.PositionObject;
            Assert.InRange(position.Latitude, 46.81, 46.82);
            var lines = screen.Split('\n').ToList();
            // The screen prints each value on the line after its label, so the latitude is read
            // from the line following "Latitude" and compared to four decimals.
            Assert.Equal(position.Latitude, double.Parse(lines[lines.IndexOf("Latitude") + 1], CultureInfo.InvariantCulture), 4);
            // 98.500 and 69.200 differ by 29.3, the geoid height shown on the Extras page, and
            // 2.915 equals sqrt(1.5² + 2.5²) = sqrt(8.5).
            Assert.Contains("98.500 m", screen);
            Assert.Contains("69.200 m", screen);
            Assert.Contains("1.500 m", screen);
            Assert.Contains("2.500 m", screen);
            Assert.Contains("2.915 m", screen);
            Assert.Contains("4.3 km/h", screen);
            Assert.Contains("45°", screen);
            Assert.Contains("NA", screen);
            Assert.Contains(position.PDOP.ToString("0.0", CultureInfo.InvariantCulture), screen);
            int used = MotorInterface.Singleton.SatellitesObject.SatsTracked(SVType.Unknown, 0);
            Assert.True(used >= 4);
            // The map line carries the centre latitude rounded to two decimals.
            Assert.Contains("[map centre " + position.Latitude.ToString("0.00", CultureInfo.InvariantCulture), screen);
        }

        [Fact]
        public void J05_FullScreenMapShowsPositionAndAccuracy()
        {
            app.Run("tap FullScreenIcon");
            // WaitFor returns once the full-screen map is centred near 46.81; the page name and
            // readings are then checked in that same output.
            string screen = app.WaitFor("screen", "[map centre 46.81");
            Assert.Contains("[page FullscreenMap]", screen);
            Assert.Contains("1.500 m", screen);
            Assert.Contains("Latitude", screen);
            app.Run("back");
        }

        [Fact]
        public void J06_ExtrasListReadingsAndMockTheLocation()
        {
            string screen = app.Run("tap ExtraIcon", "screen");
            Assert.Contains("Mock Location | Disabled", screen);
            Assert.Contains("Satellites Used", screen);
            Assert.Contains("Geoid Height | -29.3", screen);
            Assert.Contains("Ellipsoidal Height | 69.2", screen);
            // The Android location service is read back through its LastLocations map, keyed by
            // provider name, to see what mocking pushed.
            var service = (LocationManager)new Context().GetSystemService(Context.LocationService);

            app.Run("tap Mock Location", "answer Enabled");
            app.WaitFor("screen", "Mock Location | Enabled");
            app.Run("wait 2.5");
            // With mocking on, the gps provider's last location carries the fix, with an altitude
            // between 69 and 70 m, around the 69.2 ellipsoidal height.
            Assert.InRange(service.LastLocations["gps"].Latitude, 46.81, 46.82);
            Assert.InRange(service.LastLocations["gps"].Altitude, 69, 70);

            app.Run("tap Mock Orthometric Height", "answer Enabled", "wait 2.5");
            // Mock Orthometric Height moves the mocked altitude to between 98 and 99 m, around the
            // 98.5 m on the dashboard; it is switched off again right after.
            Assert.InRange(service.LastLocations["gps"].Altitude, 98, 99);
            app.Run("tap Mock Orthometric Height", "answer Disabled");

            app.Run("tap Mock Location", "answer Disabled");
            // Disabling mocking removes the gps entry altogether.
            Assert.False(service.LastLocations.ContainsKey("gps"));
            app.Run("back");
        }

        /// <summary>
        /// The colour of the sky plot where a satellite of the type sits.
        /// </summary>
        SKColor PlotAt(MotorInterface.Satellites.SV sv)
        {
            // Each call snapshots the SatsCircular view into the same sky.png, replacing the
            // previous one.
            string file = Path.Combine(app.Data, "sky.png");
            app.Run("snap SatsCircular " + file);
            using (var plot = SKBitmap.Decode(file))
            {
                // d is the plot radius, half the smaller side; r is a thirtieth of the smaller
                // side and sets how far below the marker's centre to sample.
                double d = Math.Min(plot.Width, plot.Height) / 2.0, r = Math.Min(plot.Width, plot.Height) / 30.0;
                // Azimuth is turned by -90° so that 0° points up on an image whose y grows
                // downward; elevation 90 maps to the centre and 0 to the rim. On a 1000 × 1000
                // image, azimuth 90 and elevation 45 give angle 0 and distance 250, so the pixel
                // read is (750, 526), since 500 + 33.3 × 0.8 ≈ 526.
                double angle = (sv.Azimuth - 90) * Math.PI / 180, distance = (90 - sv.Elevation) / 90.0 * d;
                // Below the number drawn in the middle of the disc.
                return plot.GetPixel((int)(plot.Width / 2 + distance * Math.Cos(angle)), (int)(plot.Height / 2 + distance * Math.Sin(angle) + r * 0.8));
            }
        }

        /// <summary>
        /// Distance between two satellites on a polar plot of radius 90 - elevation. The -90° turn
        /// of PlotAt is left out because turning both points keeps their distance. At elevation 90
        /// a satellite sits at the origin, and at elevation 0 and azimuth 0 at (90, 0), so those
        /// two are 90 apart.
        /// </summary>
        static double Apart(MotorInterface.Satellites.SV a, MotorInterface.Satellites.SV b)
        {
            double ax = (90 - a.Elevation) * Math.Cos(a.Azimuth * Math.PI / 180), ay = (90 - a.Elevation) * Math.Sin(a.Azimuth * Math.PI / 180);
            double bx = (90 - b.Elevation) * Math.Cos(b.Azimuth * Math.PI / 180), by = (90 - b.Elevation) * Math.Sin(b.Azimuth * Math.PI / 180);
            return Math.Sqrt((ax - bx) * (ax - bx) + (ay - by) * (ay - by));
        }

        [Fact]
        public void J07_SkyPlotTogglesAndBandCounts()
        {
            app.Run("tab Satellites");
            var sky = MotorInterface.Singleton.SatellitesObject;
            // A used GPS satellite that no other satellite covers on the plot.
            var all = sky.SatsVisibleInfos(SVType.Unknown, 0);
            // Among tracked GPS satellites, the one whose nearest neighbour is farthest away is
            // picked; matching on both type and PRN skips the satellite itself.
            var gps = sky.SatsVisibleInfos(SVType.GPS, 0).Where(s => s.Tracked)
                .OrderByDescending(s => all.Where(o => !(o.Type == s.Type && o.PRN == s.PRN)).Min(o => Apart(o, s))).First();
            var colour = PlotAt(gps);
            // Alpha is set to 255 on both sides, so only the red, green and blue channels are
            // compared.
            Assert.Equal(SKColor.Parse("#196c8a").WithAlpha(255), colour.WithAlpha(255));

            app.Run("tap GPS");
            // After the GPS toggle the same pixel must show another colour, and the entries of a
            // newly built SatsHistogram must lack the first colour and include #770429.
            Assert.NotEqual(SKColor.Parse("#196c8a").WithAlpha(255), PlotAt(gps).WithAlpha(255));
            var bars = new ZalvaLix.Widgets.SatsHistogram().entrygenerator();
            Assert.DoesNotContain(bars, e => e.Color == SKColor.Parse("#196c8a"));
            Assert.Contains(bars, e => e.Color == SKColor.Parse("#770429"));
            // Tapping GPS a second time toggles it back for the checks and tests that follow.
            app.Run("tap GPS");

            string screen = app.Run("screen");
            // The G1 count must stand on a line of its own, hence the newlines around it.
            Assert.Contains("\n" + sky.VisibleBands["G1"] + "\n", screen);
            Assert.Equal(sky.SatsVisible(SVType.Glonass, 1), sky.VisibleBands["G1"]);
            Assert.Equal(sky.SatsVisible(SVType.GPS, 1), sky.VisibleBands["L1"]);
        }

        [Fact]
        public void J17_InternalGnssOpensOnlyLocationAndSatellites()
        {
            // With the internal source, Satellites opens, but Data raises a Not Allowed alert and,
            // once it is answered, the Location tab returns.
            app.Connect("Internal GNSS");
            app.Run("tab Satellites");
            Assert.Contains("*Satellites*", app.Run("screen"));
            app.Run("tab Data");
            Assert.Contains("Not Allowed", app.WaitFor("screen", "[alert]"));
            app.Run("answer Ok");
            app.WaitFor("screen", "*Location*");
            // The receiver is reconnected so the next test starts from its fix.
            app.Connect(AppFixture.ReceiverName);
        }

        [Fact]
        public void J18_EveryIconLoadsShrunkThroughImageScaller()
        {
            var assembly = typeof(ZalvaLix.App).Assembly;
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".png")))
            {
                // Every embedded .png is resolved through FromSourceID to a file image, and its
                // decoded longer side must be exactly 100 px.
                var source = (Xamarin.Forms.FileImageSource)ZalvaLix.Extensions.ImageResourceExtension.FromSourceID(name);
                using (var picture = SKBitmap.Decode(source.File))
                {
                    Assert.Equal(100, Math.Max(picture.Width, picture.Height));
                }
            }
        }
    }
}
