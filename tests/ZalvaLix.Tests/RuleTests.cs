/*
 * Checks, on hand-made input, the rules that the pages display: About replies, NTRIP source tables
 * and login, the order of bytes from the TCP socket, position and unit formatting, and when alerts
 * fire. Tests that touch the shared MotorInterface singleton swap its ShowAlert delegate or its
 * settings and restore them in a finally block, and tests that may leave a dialog end with Home.
 * TcpListener sockets on port 0 on the loopback address act as the caster.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxsatraSDK;
using Xunit;

namespace ZalvaLix.Tests
{
    /// <summary>
    /// The settings, formatting, alert and macro rules the pages rest on. They share the app's
    /// data folder, so they run in the app's collection.
    /// </summary>
    [Collection("App")]
    public class RuleTests
    {
        readonly AppFixture app;

        public RuleTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void ReceiverRepliesFillTheAboutPageAndARefusalDoesNot()
        {
            var about = new MotorInterface.AboutManager();
            // The fields after $>JI fill the serial number, hardware version and firmware version,
            // in that order.
            Assert.True(about.Parse("$>JI,RX-9,HW 3,FW 1.2"));
            Assert.Equal("RX-9", about.SerialNumber);
            Assert.Equal("HW 3", about.HardwareVersion);
            Assert.Equal("FW 1.2", about.FirmwareVersion);
            Assert.True(about.Parse("$>JK,L1/RTK/0042"));
            // A JKERR refusal returns false and leaves the licence from the accepted JK reply; a
            // JSHOW reply is not an About reply and is refused.
            Assert.False(about.Parse("$>JKERR,Invalid licence code 123"));
            Assert.Equal("L1/RTK/0042", about.LicenceNumber);
            Assert.False(about.Parse("$>JSHOW,MASK,5"));
        }

        /// <summary>
        /// Runs the action with the app's alerts caught, and returns them.
        /// </summary>
        static List<string> Alerts(System.Action action)
        {
            var alerts = new List<string>();
            var show = MotorInterface.Singleton.ShowAlert;
            // Alerts are added under a lock so that raises from another thread cannot corrupt the
            // list; the previous delegate comes back in finally even if the action throws.
            MotorInterface.Singleton.ShowAlert = (title, text) => { lock (alerts) alerts.Add(title + ": " + text); return true; };
            try
            {
                action();
            }
            finally
            {
                MotorInterface.Singleton.ShowAlert = show;
            }
            return alerts;
        }

        [Fact]
        public void SourceTableIsListedNearestFirstAndAnErrorAlerts()
        {
            var manager = new MotorInterface.NTRipManager();
            // The CAS line is not a mount point; the two STR entries come back sorted by distance
            // from 46.81, -71.21.
            manager.ReadSourceTable("SOURCETABLE 200 OK\r\nContent-Type: text/plain\r\n\r\n" +
                "CAS;caster.example;2101;Caster;Op;0;CAN;46.80;-71.20;;0;\r\n" +
                "STR;FAR;Far away;RTCM 3.0;1004(1);2;GPS;Net;USA;40.00;-100.00;0;0;Gen;none;B;N;9600;\r\n" +
                "STR;NEAR;Near by;RTCM 3.2;1005(10);2;GPS+GLO;Net;CAN;46.80;-71.20;0;0;Gen;none;B;N;9600;\r\n" +
                "ENDSOURCETABLE\r\n", 46.81, -71.21);
            Assert.Equal(new[] { "NEAR", "FAR" }, manager.CurrentMountPoints.ConvertAll(m => m.Mountpoint));
            // Concat joins the identifier, country and navigation-system fields of the STR line.
            Assert.Equal("Near by, CAN, GPS+GLO", manager.CurrentMountPoints[0].Concat);
            Assert.Equal("RTCM 3.2", manager.CurrentMountPoints[0].Format);
            // NEAR lies 0.01° north and 0.01° east of the user: about 1.112 km north and 0.761 km
            // east (cos 46.8° ≈ 0.685), so sqrt(1.236 + 0.579) ≈ 1.35 km, shown as 1.3 km.
            Assert.Equal("1.3 km", manager.CurrentMountPoints[0].DistString);
            Assert.False(manager.GettingSourceTables);

            // A status line that is not a source table is reported as one NTRIP alert carrying
            // that line.
            var alerts = Alerts(() => manager.ReadSourceTable("HTTP/1.0 401 Unauthorized\r\n\r\n", 46.81, -71.21));
            Assert.Equal(new[] { "NTRIP: HTTP/1.0 401 Unauthorized" }, alerts);
            // Home dismisses any dialog left open, so the next test starts on the Location tab.
            app.Home();
        }

        [Fact]
        public void MountPointLoginAsksWithBasicCredentials()
        {
            // Port 0 lets the system choose a free port; the same listener answers the
            // source-table request and then the stream request.
            var caster = new TcpListener(IPAddress.Loopback, 0);
            caster.Start();
            var manager = new MotorInterface.NTRipManager();
            string request = null;
            Alerts(() =>
            {
                manager.Select(new MotorInterface.NTRipManager.NTripServer { IP = "127.0.0.1", Port = ((IPEndPoint)caster.LocalEndpoint).Port.ToString(), Username = "user", Password = "pass" });
                manager.Connect(46.81, -71.21);
                using (var table = caster.AcceptTcpClient())
                {
                    // Only the request line is read before the empty table goes back and the
                    // connection closes.
                    new StreamReader(table.GetStream()).ReadLine();
                    table.GetStream().Write(Encoding.ASCII.GetBytes("SOURCETABLE 200 OK\r\n\r\nENDSOURCETABLE\r\n"));
                }
                // The 600 ms pauses leave time for each reply to be handled before the next step;
                // StartNTRIP then opens the second connection.
                Thread.Sleep(600);
                manager.CurrentClient.StartNTRIP("QUEBEC1");
                using (var stream = caster.AcceptTcpClient())
                {
                    var reader = new StreamReader(stream.GetStream());
                    // Header lines are gathered until the blank line that ends an HTTP request
                    // head.
                    for (string line; !string.IsNullOrEmpty(line = reader.ReadLine()); )
                        request += line + "\n";
                }
                Thread.Sleep(600);
            });
            caster.Stop();
            Assert.StartsWith("GET /QUEBEC1 HTTP/1.0\n", request);
            // Basic credentials are the Base64 of "user:pass", so the header must read "Basic
            // dXNlcjpwYXNz".
            Assert.Contains("Authorization: Basic " + System.Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass")) + "\n", request);
            // Once the caster has closed both connections, the manager must not report itself
            // connected.
            Assert.False(manager.Connected);
            app.Home();
        }

        [Fact]
        public void CasterStreamIsHandedOnInOrder()
        {
            var caster = new TcpListener(IPAddress.Loopback, 0);
            caster.Start();
            // One MiB of bytes from a fixed seed, so every run sends the same data.
            var sent = new byte[1 << 20];
            new System.Random(1).NextBytes(sent);
            var received = new MemoryStream();
            var socket = new Zaltatia.Sockets.TCPSocket("127.0.0.1", ((IPEndPoint)caster.LocalEndpoint).Port, System.TimeSpan.FromSeconds(5));
            // Chunks are appended under the same lock that the final comparison takes.
            socket.DatasReceivedEvent += (from, message) => { lock (received) received.Write(message); };
            using (var client = caster.AcceptTcpClient())
                client.GetStream().Write(sent);
            // The loop polls for at most 40 × 250 ms = 10 s, until every byte has arrived.
            for (int i = 0; i < 40 && received.Length < sent.Length; i++)
                Thread.Sleep(250);
            socket.Dispose();
            caster.Stop();
            // Equal arrays show the chunks were handed on whole and in the order they were sent.
            lock (received)
                Assert.Equal(sent, received.ToArray());
        }

        [Fact]
        public void PositionFollowsDisplayAndUnitSettings()
        {
            var settings = MotorInterface.Singleton.SettingsObject;
            var position = new MotorInterface.Position();
            // These settings belong to the shared singleton, so the old values are kept here and
            // put back in finally.
            string format = settings.PositionFormat, units = settings.MesureFormat;
            try
            {
                settings.PositionFormat = "-XX.XXXXXX";
                Assert.Equal("-71.208000", position.FormatLonToFormat(-71.208, false));
                settings.PositionFormat = "XX.XXXXXX N";
                Assert.Equal("71.208000 W", position.FormatLonToFormat(-71.208, false));
                Assert.Equal("46.813900 N", position.FormatLatToFormat(46.8139, false));
                settings.PositionFormat = "DMS";
                // In DMS, 0.8139° × 60 = 48.834′ and 0.834′ × 60 = 50.040″, giving 46°48'50.040"
                // N. Passing true gives eight decimals and a sign, whatever format is chosen.
                Assert.Equal("46°48'50.040\" N", position.FormatLatToFormat(46.8139, false));
                Assert.Equal("-71.20800000", position.FormatLonToFormat(-71.208, true));

                settings.MesureFormat = "Metric";
                // 10 m/s × 3.6 = 36.0 km/h; in imperial, 1.5 m / 0.3048 = 4.921 ft, and 10 m/s ≈
                // 22.37 mph, shown as 22.4.
                Assert.Equal("1.500 m", position.FormatDistance(1.5));
                Assert.Equal("36.0 km/h", position.FormatSpeed(10));
                settings.MesureFormat = "Imperial";
                Assert.Equal("4.921 ft", position.FormatDistance(1.5));
                Assert.Equal("22.4 mph", position.FormatSpeed(10));
            }
            finally
            {
                settings.PositionFormat = format;
                settings.MesureFormat = units;
            }
        }

        [Fact]
        public void AlertsRaiseOncePerCrossingByEachRule()
        {
            var alerts = new List<string>();
            var show = MotorInterface.Singleton.ShowAlert;
            MotorInterface.Singleton.ShowAlert = (title, text) => { lock (alerts) alerts.Add(title); return true; };
            try
            {
                var manager = new MotorInterface.AlertManager();
                var position = new MotorInterface.Position();
                // The fix has quality 1, the GSA gives PDOP 2.6, and the GST errors 1.2, 0.9 and
                // 2.5 give HRMS sqrt(1.44 + 0.81) = 1.5 m and a 3D value of sqrt(2.25 + 6.25) ≈
                // 2.915 m.
                position.Parse(NmeaTestsFields("GNGGA,120000.00,4648.834,N,07112.480,W,1,08,0.9,98.5,M,-29.3,M,,"));
                position.Parse(NmeaTestsFields("GNGSA,A,3,01,02,03,04,,,,,,,,,2.6,0.9,1.5,1"));
                position.Parse(NmeaTestsFields("GNGST,120000.00,1.0,1.0,0.5,0.0,1.200,0.900,2.500"));

                manager.HRMS = "5cm";
                // 1.5 m breaks the 5 cm limit, yet two checks give one alert: a rule alerts when a
                // value crosses its limit, not again while it stays beyond it.
                manager.Check(position, 8);
                manager.Check(position, 8);
                Assert.Equal(new[] { "Alert: Horizontal RMS" }, alerts);
                // Raising the limit to 15 m ends the crossing, so going back to 5 cm alerts again.
                manager.HRMS = "15m";
                manager.Check(position, 8);
                manager.HRMS = "5cm";
                manager.Check(position, 8);
                Assert.Equal(2, alerts.Count);
                manager.HRMS = "Off";

                alerts.Clear();
                manager.PDOP = "3";
                manager.SVVisible = "10";
                manager.DiffAge = "5sec";
                manager.Differential = "Any DGNSS";
                manager._3dRMS = "3m";
                // With 8 passed against a limit of 10, no age against 5 s, and quality 1 against
                // Any DGNSS, three rules alert in this order; PDOP 2.6 under 3 and 2.915 under 3 m
                // raise nothing.
                manager.Check(position, 8);
                Assert.Equal(new[] { "Alert: Differential", "Alert: Satellites Visible", "Alert: Differential Age" }, alerts);

                alerts.Clear();
                manager.PDOP = "2";
                manager.SVVisible = "Off";
                manager.DiffAge = "Off";
                manager.Differential = "Off";
                manager._3dRMS = "2m";
                manager.Check(position, 8);
                // Now 2.915 exceeds 2 m and 2.6 exceeds 2, giving the 3D RMS alert before the PDOP
                // one.
                Assert.Equal(new[] { "Alert: 3D RMS", "Alert: PDOP" }, alerts);
                manager.PDOP = "Off";
                manager._3dRMS = "Off";

                // The quality becomes 5 with an age of 1.0; under RTK Fixed/Float nothing is
                // raised, while RTK Float raises the Differential alert.
                position.Parse(NmeaTestsFields("GNGGA,120001.00,4648.834,N,07112.480,W,5,08,0.9,98.5,M,-29.3,M,1.0,2003"));
                alerts.Clear();
                manager.Differential = "RTK Fixed/Float";
                manager.Check(position, 8);
                Assert.Empty(alerts);
                manager.Differential = "RTK Float";
                manager.Check(position, 8);
                Assert.Equal(new[] { "Alert: Differential" }, alerts);
                manager.Differential = "Off";
            }
            finally
            {
                MotorInterface.Singleton.ShowAlert = show;
            }
        }

        static string[] NmeaTestsFields(string body)
        {
            // Builds fields the same way as the Fields helper in NmeaTests, which is private to
            // that class.
            return MotorInterface.NmeaReader.Fields(NmeaTests.Sentence(body).TrimEnd());
        }
    }
}
