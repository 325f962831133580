using System.Collections.Generic;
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
        public RuleTests(AppFixture app)
        {
        }

        [Fact]
        public void PositionFollowsDisplayAndUnitSettings()
        {
            var settings = MotorInterface.Singleton.SettingsObject;
            var position = new MotorInterface.Position();
            string format = settings.PositionFormat, units = settings.MesureFormat;
            try
            {
                settings.PositionFormat = "-XX.XXXXXX";
                Assert.Equal("-71.208000", position.FormatLonToFormat(-71.208, false));
                settings.PositionFormat = "XX.XXXXXX N";
                Assert.Equal("71.208000 W", position.FormatLonToFormat(-71.208, false));
                Assert.Equal("46.813900 N", position.FormatLatToFormat(46.8139, false));
                settings.PositionFormat = "DMS";
                Assert.Equal("46°48'50.040\" N", position.FormatLatToFormat(46.8139, false));
                Assert.Equal("-71.20800000", position.FormatLonToFormat(-71.208, true));

                settings.MesureFormat = "Metric";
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
                position.Parse(NmeaTestsFields("GNGGA,120000.00,4648.834,N,07112.480,W,1,08,0.9,98.5,M,-29.3,M,,"));
                position.Parse(NmeaTestsFields("GNGSA,A,3,01,02,03,04,,,,,,,,,2.6,0.9,1.5,1"));
                position.Parse(NmeaTestsFields("GNGST,120000.00,1.0,1.0,0.5,0.0,1.200,0.900,2.500"));

                manager.HRMS = "5cm";
                manager.Check(position, 8);
                manager.Check(position, 8);
                Assert.Equal(new[] { "Alert: Horizontal RMS" }, alerts);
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
                manager.Check(position, 8);
                Assert.Equal(new[] { "Alert: Differential", "Alert: Satellites Visible", "Alert: Differential Age" }, alerts);

                alerts.Clear();
                manager.PDOP = "2";
                manager.SVVisible = "Off";
                manager.DiffAge = "Off";
                manager.Differential = "Off";
                manager._3dRMS = "2m";
                manager.Check(position, 8);
                Assert.Equal(new[] { "Alert: 3D RMS", "Alert: PDOP" }, alerts);
                manager.PDOP = "Off";
                manager._3dRMS = "Off";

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
            return MotorInterface.NmeaReader.Fields(NmeaTests.Sentence(body).TrimEnd());
        }
    }
}
