/*
 * Drives the app through the fixture as a user would, covering the time bar and the Settings tab:
 * alerts, NTRIP casters, language and units, receiver settings, licence and About. Each test
 * checks the screen text, the lines sent to the receiver, and the values a freshly constructed
 * settings object reads back. All tests in the "App" collection share one AppFixture, and xUnit
 * does not run them in parallel, so app state carries over between tests. For that reason each
 * test puts back what it changed. The constructor records how much receiver data existed before
 * the test, so Received only matches lines sent by that test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using IxsatraSDK;
using Plugin.LocalNotifications;
using Xunit;
using SVType = IxsatraSDK.MotorInterface.Satellites.SV.SVType;

namespace ZalvaLix.Tests
{
    /// <summary>
    /// The jobs of the time bar and the Settings tab, done as a user does them.
    /// </summary>
    [Collection("App")]
    public class SettingsJobTests
    {
        /// <summary>
        /// The fixture is shared by the whole collection, so changes made through it last beyond
        /// this test.
        /// </summary>
        readonly AppFixture app;
        /// <summary>
        /// Length of the received data when this test began. Received skips everything before this
        /// point.
        /// </summary>
        readonly int mark;

        /// <summary>
        /// Every test starts from the same state: connected to the named receiver and on the home
        /// page.
        /// </summary>
        public SettingsJobTests(AppFixture app)
        {
            this.app = app;
            app.Connect(AppFixture.ReceiverName);
            app.Home();
            mark = app.DatasLength;
        }

        /// <summary>
        /// Searches only the data received since mark, so a line sent by an earlier test cannot
        /// satisfy an assertion here.
        /// </summary>
        bool Received(string text)
        {
            return app.DatasSince(mark).Contains(text);
        }

        /// <summary>
        /// Polls condition, running "wait 0.25" between checks. Polling continues while i is 0
        /// through 40, so a failing condition gets 42 checks and 41 waits (about 10.25 s) before
        /// the test fails with what.
        /// </summary>
        void WaitUntil(Func<bool> condition, string what)
        {
            for (int i = 0; !condition(); i++)
            {
                if (i > 40)
                    throw new Xunit.Sdk.XunitException(what);
                app.Run("wait 0.25");
            }
        }

        [Fact]
        public void J04_TimeBarShowsUtcOrLocalInTheChosenFormat()
        {
            // The picker must list the UTC choice as its third row before it is tapped.
            Assert.Contains("[row 3] UTC (24:00:00)", app.Run("tap LocalTime", "screen"));
            app.Run("tap UTC (24:00:00)", "wait 1.2");
            string screen = app.Run("screen");
            Assert.Contains("Time - Receiver", screen);
            // The clock is read as the first line on screen made only of HH:mm:ss. Comparing
            // TimeOfDay values ignores the date, and the 3-second window allows for the 1.2 s
            // wait.
            var shown = DateTime.ParseExact(Regex.Match(screen, @"\n(\d\d:\d\d:\d\d)\n").Groups[1].Value, "HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.UtcNow.TimeOfDay - shown.TimeOfDay).TotalSeconds, -3, 3);
            // A new Settings instance has to show the choice, which proves it was kept and not
            // only held in memory.
            var restarted = new MotorInterface.Settings();
            Assert.True(restarted.TimeIsUTC);
            Assert.Equal("HH:mm:ss", restarted.TimeFormat);

            app.Run("tap LocalTime", "tap Local (12:00:00 am)", "wait 1.2");
            Assert.Matches(@"\n\d\d:\d\d:\d\d (AM|PM)\n", app.Run("screen"));
            Assert.False(new MotorInterface.Settings().TimeIsUTC);
            // Puts back the local 24-hour clock for the tests that follow.
            app.Run("tap LocalTime", "tap Local (24:00:00)");
        }

        [Fact]
        public void J11_CrossedThresholdRaisesAlertAndNotification()
        {
            app.Run("tab Settings", "tap Alerts", "tap Horizontal RMS", "answer 5cm");
            app.WaitFor("screen", "[alert] Alert: Horizontal RMS");
            app.Run("answer Ok");
            // A new AlertManager reading "5cm" shows the threshold was kept once the alert was
            // acknowledged.
            Assert.Equal("5cm", new MotorInterface.AlertManager().HRMS);
            Assert.Contains("Horizontal RMS | 5cm", app.Run("screen"));

            app.Run("tap PDOP", "answer Cancel");
            // Cancelling the PDOP prompt must leave its value at Off.
            Assert.Equal("Off", MotorInterface.Singleton.AlertManagerObject.PDOP);

            app.Run("wait 15");
            // The wait gives the crossed threshold time to post a notification. The tray list is
            // read under its own lock.
            lock (CrossLocalNotifications.Tray.Shown)
                Assert.Contains(CrossLocalNotifications.Tray.Shown, n => n.StartsWith("Alert: Horizontal RMS"));
            app.Run("tap Horizontal RMS", "answer Off", "wait 1.5");
            Assert.Null(AppFixture.Pending());
            Assert.Equal("Off", new MotorInterface.AlertManager().HRMS);
        }

        [Fact]
        public void J12_NtripCasterMountPointsAndCorrections()
        {
            // Adds a caster entry that points at the fixture's caster port, then saves it.
            app.Run("tab Settings", "tap NTRIP", "type textname Stand-in caster", "type textip 127.0.0.1", "type textport " + app.Caster.Port,
                "type textusername user", "type textpassword pass", "tap SaveIcon");
            Assert.Contains("Stand-in caster", app.Run("screen"));
            Assert.Contains(new MotorInterface.NTRipManager().serverList, s => s.Name == "Stand-in caster" && s.Port == app.Caster.Port.ToString());
            // Typing textip with no text clears the field. Tapping the saved entry must fill it in
            // again from the stored server.
            app.Run("type textip", "tap Stand-in caster");
            Assert.Contains("[entry textip] 127.0.0.1", app.Run("screen"));

            app.Run("tap PlayIcon");
            string list = app.WaitFor("screen", "[page NTRipMPS]");
            // Mount points must appear in this order on consecutive lines, each with a distance in
            // km.
            Assert.Matches(@"QUEBEC1[^\n]*\n[^\n]*MONTREAL[^\n]*\n[^\n]*TORONTO", list);
            Assert.Contains(" km", list);
            app.Run("tap QUEBEC1");
            app.WaitFor("screen", "Connected...");
            // A "KB " counter appears only after correction data starts arriving.
            app.WaitFor("screen", "KB ");
            app.Run("back", "tab Location");
            app.WaitFor("screen", "RTK Fixed");
            Assert.InRange(MotorInterface.Singleton.PositionObject.DiffAge, 0, 3);
            Assert.Equal("2003", MotorInterface.Singleton.PositionObject.LastGGA[13]);
            app.Run("tab Settings", "tap NTRIP", "tap StopIcon");
            app.WaitFor("screen", "Not Connected...");

            // A wrong password must be refused with HTTP 401 and must leave the link disconnected.
            app.Run("type textpassword wrong", "tap PlayIcon");
            app.WaitFor("screen", "[page NTRipMPS]");
            app.Run("tap QUEBEC1");
            Assert.Contains("401", app.WaitFor("screen", "[alert] NTRIP"));
            app.Run("answer Ok");
            Assert.Contains("Not Connected...", app.Run("screen"));

            // Binding to port 0 gets a free port from the system. Stopping the listener leaves
            // nothing on that port, so the connection is refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // A refused connection, or a name that does not resolve, is told at once.
            app.Run("type textport " + port, "tap PlayIcon");
            app.WaitFor("screen", "[alert] NTRIP", 3);
            app.Run("answer Ok");
            Assert.Contains("Not Connected...", app.WaitFor("screen", "Not Connected..."));
            // The host name uses the reserved .invalid domain, so it cannot resolve. The alert has
            // to name the host.
            app.Run("type textip nohost.invalid", "tap PlayIcon");
            Assert.Contains("nohost.invalid", app.WaitFor("screen", "[alert] NTRIP", 3));
            app.Run("answer Ok");

            app.Run("action Stand-in caster Delete");
            Assert.DoesNotContain("Stand-in caster", app.Run("screen"));
            // The list must be empty after the delete, which assumes no other caster was saved
            // before this test.
            Assert.Empty(new MotorInterface.NTRipManager().serverList);
            // The receiver keeps an RTK fix while corrections are fresh; a new link starts over.
            app.Connect("Internal GNSS");
            app.Connect(AppFixture.ReceiverName);
            // The players of the closed NTRIP pages no longer listen.
            var listeners = ((Action<string>)typeof(MotorInterface.Singleton).GetField("RefreshEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).GetInvocationList();
            Assert.DoesNotContain(listeners, listener => listener.Target is ZalvaLix.Widgets.NTripPlayer);
        }

        [Fact]
        public void J13_LanguageAndUnitsRelabelAndAreKept()
        {
            app.Run("tab Settings", "tap Languages and units", "tap Language", "answer Français");
            app.WaitFor("screen", "Paramètres");
            Assert.Equal("Français", new MotorInterface.Settings().Language);
            // Translates through the app's own translator, so taps keep working after the labels
            // change to French.
            string T(string phrase) => ZalvaLix.Translator.Translate(phrase);
            try
            {
                app.Run("tab Paramètres", "tap " + T("Languages and units"), "tap " + T("Position Display"), "answer XX.XXXXXX N");
                app.Run("tap " + T("Distance/Speed"), "answer " + T("Imperial"), "tap " + T("Language"), "answer " + T("Cancel"));
                // Cancelling the language prompt must keep French.
                Assert.Equal("Français", MotorInterface.Singleton.SettingsObject.Language);
                string screen = app.Run("back", "tab Position", "wait 1.2", "screen");
                Assert.Contains(T("Latitude"), screen);
                // Decimal degrees with six places and a hemisphere letter, as the XX.XXXXXX N
                // format asks.
                Assert.Matches(@"\n46\.81\d{4} N\n", screen);
                Assert.Matches(@"\n71\.20\d{4} W\n", screen);
                Assert.Contains(" ft\n", screen);
                Assert.Contains(" mph\n", screen);
                var restarted = new MotorInterface.Settings();
                Assert.Equal("XX.XXXXXX N", restarted.PositionFormat);
                Assert.Equal("Imperial", restarted.MesureFormat);

                app.Run("tab Paramètres", "tap " + T("Languages and units"), "tap " + T("Position Display"), "answer DMS", "back", "tab Position", "wait 1.2");
                // DMS shows 0.81° as 0.81 × 60 = 48.6 minutes, truncated to 48'.
                Assert.Contains("46°48'", app.Run("screen"));
            }
            finally
            {
                // Runs even when an assertion fails. It returns home first, then restores signed
                // decimal degrees, metric units and English, using translated labels because the
                // app is still in French.
                app.Home();
                app.Run("tab " + T("Settings"), "tap " + T("Languages and units"), "tap " + T("Position Display"), "answer -XX.XXXXXX",
                    "tap " + T("Distance/Speed"), "answer " + T("Metric"), "tap " + T("Language"), "answer English");
                app.WaitFor("screen", "Settings");
                app.Home();
            }
        }

        [Fact]
        public void J14_ReceiverSettingsAreSavedSentAndObeyed()
        {
            app.Run("tab Settings", "tap Receiver Settings", "tap Mask Angle", "answer 15 degrees");
            // Choosing the angle must send the matching command at once.
            Assert.True(Received("$JMASK,15\r\n"));
            Assert.Contains("Mask Angle | 15 degrees", app.Run("screen"));
            int printed = app.Printed.Length;
            app.Run("tap Mask Angle", "back", "wait 0.5");
            // Opening the picker and backing out must print no line containing "! main thread".
            Assert.DoesNotContain("! main thread", app.PrintedSince(printed));
            // The receiver must obey the mask, so every visible satellite, whatever its
            // constellation, has to reach 15° or more.
            WaitUntil(() => MotorInterface.Singleton.SatellitesObject.SatsVisibleInfos(SVType.Unknown, 0).All(s => s.Elevation >= 15), "low satellites stayed");
            app.Run("tap Glonass", "answer Disabled");
            Assert.True(Received("$JSYS,GLONASS,OFF\r\n"));
            WaitUntil(() => MotorInterface.Singleton.SatellitesObject.SatsVisible(SVType.Glonass, 0) == 0, "GLONASS stayed");
            Assert.Equal("15 degrees", new MotorInterface.Settings().MaskAngle);
            Assert.Equal("Disabled", new MotorInterface.Settings().GlonassEnabled);

            // Restores the defaults. Together these taps must send every constellation command,
            // the diff source, forest mode, max age and mask lines.
            app.Run("tap Glonass", "answer Enabled", "tap Mask Angle", "answer 5 degrees", "tap Forest Mode", "answer Disabled",
                "tap Diff Source", "answer RTK", "tap Max Diff Age", "answer 60s");
            foreach (string command in new[] { "$JSYS,GPS,ON", "$JSYS,GLONASS,ON", "$JSYS,BEIDOU,ON", "$JSYS,GALILEO,ON", "$JSYS,QZSS,ON", "$JDIFF,RTK", "$JFOREST,OFF", "$JAGE,60", "$JMASK,5" })
                Assert.True(Received(command + "\r\n"), command);
            // The receiver's reply to the last setting confirms it accepted them.
            WaitUntil(() => Received("$>JAGE,60,OK"), "the receiver did not take the settings");
        }

        [Fact]
        public void J15_LicenceCodeIsSentAndRefused()
        {
            app.Run("tab Settings", "tap License", "tap Activate");
            // An empty code is rejected in the app and is never sent.
            app.WaitFor("screen", "[alert] License code empty");
            app.Run("answer Ok", "type inputbox ABC-123", "tap Activate");
            app.WaitFor("screen", "[alert] License Sent");
            app.Run("answer Ok");
            Assert.True(Received("$JK,ABC-123\r\n"));
            WaitUntil(() => Received("$>JKERR,Invalid licence code ABC-123"), "the receiver took the code");
            // A refused code leaves the licence number as it was.
            Assert.EndsWith("SUB-2031-0001", MotorInterface.Singleton.AboutManagerObject.LicenceNumber);
        }

        [Fact]
        public void J16_AboutShowsVersionsAndOpensLinks()
        {
            string screen = app.Run("tab Settings", "tap About", "screen");
            Assert.Contains("1.0.49", screen);
            Assert.Contains("\nHW 2.1\n", screen);
            Assert.Contains("\nFW 5.4.12\n", screen);
            Assert.Contains("\nRX-0001234\n", screen);
            // Only what follows the licence's last '/'.
            Assert.Contains("\nSUB-2031-0001\n", screen);
            // This local mark counts printed output and hides the field of the same name, which
            // counts received data.
            int mark = app.Printed.Length;
            app.Run("tap Technical Support", "tap www.receivers.example", "tap Ixsatra 2019", "wait 0.5");
            string printed = app.PrintedSince(mark);
            Assert.Contains("[open] mailto:support@receivers.example", printed);
            Assert.Contains("[open] http://www.receivers.example", printed);
            Assert.Contains("[share] dictout.json", printed);
            // The share action writes dictout.json into the app's data folder, and it has to
            // contain the tapped label.
            Assert.Contains("\"Technical Support\"", File.ReadAllText(Path.Combine(app.Data, "dictout.json")));
        }
    }
}
