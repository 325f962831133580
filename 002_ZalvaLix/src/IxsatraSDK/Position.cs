/*
 * Turns NMEA position sentences from the GP or GN talker into one running fix. Each sentence type
 * updates only its own properties, so the values mix the latest GGA, GSA, GST, RMC and VTG seen,
 * and FromInternal can overwrite the same properties with the phone's fix. Receiver UTC time comes
 * from the GGA time, or from the RMC time with its date. The Format methods turn values into text,
 * reading the user's settings from Singleton.SettingsObject on every call.
 */
using System;
using System.Globalization;
using Zaltatia.IO.GPS;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// The last fix, from the GGA, GSA, GST, RMC and VTG sentences of the GP or GN talker.
        /// </summary>
        public class Position
        {
            /// <summary>
            /// What DiffAge holds while no differential correction is used.
            /// </summary>
            public const double NoDiffAge = 99999;

            /// <summary>
            /// Indexed by the GGA quality number: 1 gives Autonomous, 4 RTK Fixed and 5 RTK Float.
            /// </summary>
            static readonly string[] FixTypes = { "No Fix", "Autonomous", "DGNSS", "PPS", "RTK Fixed", "RTK Float", "Dead Reckoning", "Manual", "Simulation" };

            /// <summary>
            /// These start as NaN, so a position never received shows as "NaN" in Format rather
            /// than as 0,0.
            /// </summary>
            public double Latitude { get; private set; } = double.NaN;
            public double Longitude { get; private set; } = double.NaN;
            /// <summary>
            /// Height above mean sea level.
            /// </summary>
            public double Altitude { get; private set; }
            /// <summary>
            /// Ellipsoidal height: the height above sea level plus the geoid separation.
            /// </summary>
            public double GEOID { get; private set; }
            public double HDOP { get; private set; }
            public double VDOP { get; private set; }
            public double PDOP { get; private set; }
            /// <summary>
            /// An empty GGA age field resets this to NoDiffAge, so the age of an old correction
            /// does not linger.
            /// </summary>
            public double DiffAge { get; private set; } = NoDiffAge;
            internal int Quality { get; private set; }
            /// <summary>
            /// A quality of 9 or more reads as "No Fix".
            /// </summary>
            public string PositionType => Quality < FixTypes.Length ? FixTypes[Quality] : FixTypes[0];
            public double HRMS { get; private set; }
            public double VRMS { get; private set; }
            /// <summary>
            /// This is the root-sum-square of HRMS and VRMS from GST; the phone's fix sets it to
            /// its precision instead.
            /// </summary>
            public double _3DAccuracy { get; private set; }
            /// <summary>
            /// Metres per second.
            /// </summary>
            public double Speed { get; private set; }
            public double CourseOverGround { get; private set; }
            /// <summary>
            /// The fields of the last GGA after its name: [0] time, [5] quality, [13] station.
            /// </summary>
            public string[] LastGGA { get; private set; } = new string[14];
            /// <summary>
            /// The receiver's UTC time of the last fix, and when it was read.
            /// </summary>
            internal DateTime? ReceiverUtc { get; private set; }
            internal DateTime ReceiverUtcReadAt { get; private set; }

            public Position()
            {
                // Each entry starts as "", so callers reading an index before any GGA get an empty
                // text rather than null.
                for (int i = 0; i < LastGGA.Length; i++)
                    LastGGA[i] = "";
            }

            static double Number(string field, double empty)
            {
                // The invariant culture makes "1.5" parse the same on any phone locale. An empty
                // or malformed field gives the fallback passed in.
                return double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : empty;
            }

            /// <summary>
            /// ddmm.mmmm (or dddmm.mmmm) and its hemisphere to signed degrees; NaN when empty.
            /// </summary>
            static double Degrees(string value, string hemisphere)
            {
                // An empty field gives NaN, which flows through Floor and the division, so the
                // result is NaN.
                double raw = Number(value, double.NaN);
                // For example, "4807.038" gives raw 4807.038 and 48 whole degrees.
                double degrees = Math.Floor(raw / 100);
                // The remaining 7.038 minutes divided by 60 add 0.1173, giving 48.1173.
                degrees += (raw - degrees * 100) / 60;
                // Any hemisphere other than S or W, including an empty one, keeps the value
                // positive.
                return hemisphere == "S" || hemisphere == "W" ? -degrees : degrees;
            }

            void SetTime(string hhmmss, DateTime date)
            {
                // An empty or short time field leaves the last receiver time as it was.
                if (hhmmss.Length < 6)
                    return;
                // For example, "123519.50" gives 12 h, 35 min and 19.5 s after the given date's
                // midnight. A bad seconds part counts as 0.
                var time = date.Date.AddHours(int.Parse(hhmmss.Substring(0, 2))).AddMinutes(int.Parse(hhmmss.Substring(2, 2))).AddSeconds(Number(hhmmss.Substring(4), 0));
                ReceiverUtc = DateTime.SpecifyKind(time, DateTimeKind.Utc);
                ReceiverUtcReadAt = DateTime.UtcNow;
            }

            /// <summary>
            /// Takes a checked sentence's fields; true when it was a position sentence.
            /// </summary>
            internal bool Parse(string[] f)
            {
                // The name must be five characters, such as "GPGGA"; other talkers return false.
                if (f[0].Length != 5 || !(f[0].StartsWith("GP") || f[0].StartsWith("GN")))
                    return false;
                switch (f[0].Substring(2))
                {
                    case "GGA":
                        // GGA needs its name plus 14 fields.
                        if (f.Length < 15)
                            return false;
                        // The sentence name is dropped, so the GGA time lands at [0]. A new array
                        // is built each time, so a caller holding the previous one keeps its old
                        // values.
                        var gga = new string[Math.Max(14, f.Length - 1)];
                        Array.Copy(f, 1, gga, 0, f.Length - 1);
                        LastGGA = gga;
                        Latitude = Degrees(f[2], f[3]);
                        Longitude = Degrees(f[4], f[5]);
                        Quality = (int)Number(f[6], 0);
                        HDOP = Number(f[8], 0);
                        Altitude = Number(f[9], 0);
                        // For example, an altitude of 545.4 and a separation of 46.9 give 592.3.
                        GEOID = Altitude + Number(f[11], 0);
                        DiffAge = Number(f[13], NoDiffAge);
                        // GGA carries no date, so the time is placed on the date of the last
                        // receiver time, or on today's UTC date before there is one.
                        SetTime(f[1], ReceiverUtc?.Date ?? DateTime.UtcNow.Date);
                        return true;
                    case "GSA":
                        // HDOP here overwrites the GGA value, so whichever of the two sentences
                        // came last wins.
                        if (f.Length < 18)
                            return false;
                        PDOP = Number(f[15], 0);
                        HDOP = Number(f[16], 0);
                        VDOP = Number(f[17], 0);
                        return true;
                    case "GST":
                        if (f.Length < 9)
                            return false;
                        // Fields 6 and 7 are the latitude and longitude error deviations. For
                        // example, 0.3 and 0.4 give an HRMS of 0.5; with a VRMS of 1.2 the 3D
                        // accuracy is 1.3.
                        double lat = Number(f[6], 0), lon = Number(f[7], 0);
                        HRMS = Math.Sqrt(lat * lat + lon * lon);
                        VRMS = Number(f[8], 0);
                        _3DAccuracy = Math.Sqrt(HRMS * HRMS + VRMS * VRMS);
                        return true;
                    case "RMC":
                        // For example, 10 knots give 5.144 m/s.
                        if (f.Length < 10)
                            return false;
                        // Knots to metres per second.
                        Speed = Number(f[7], 0) * 1852.0 / 3600.0;
                        CourseOverGround = Number(f[8], 0);
                        // A date such as "230394" is read as ddMMyy. When it does not parse, the
                        // speed and course still update but the time does not.
                        if (DateTime.TryParseExact(f[9], "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                            SetTime(f[1], date);
                        return true;
                    case "VTG":
                        if (f.Length < 8)
                            return false;
                        CourseOverGround = Number(f[1], 0);
                        // Field 7 is in km/h, so 36 gives 10 m/s; field 1 is the course.
                        Speed = Number(f[7], 0) / 3.6;
                        return true;
                }
                return false;
            }

            /// <summary>
            /// The phone's own fix, when it is the source.
            /// </summary>
            internal void FromInternal(InternalPositionning.Position phone)
            {
                // The phone gives a single height, so Altitude and GEOID get the same value. The
                // DOPs, VRMS and DiffAge keep their receiver values.
                Latitude = phone.Latitude;
                Longitude = phone.Longitude;
                Altitude = phone.Altitude;
                GEOID = phone.Altitude;
                HRMS = phone.PrecisionInMeter;
                _3DAccuracy = phone.PrecisionInMeter;
                Quality = 1;
                // LastGGA is changed in place here, so the time and the quality "1" match Quality
                // as a GGA would give them.
                LastGGA[0] = phone.TimeOfFix.ToUniversalTime().ToString("HHmmss.ff", CultureInfo.InvariantCulture);
                LastGGA[5] = "1";
            }

            /// <summary>
            /// This is read on every call, so a changed setting applies at once.
            /// </summary>
            static bool Imperial => Singleton.SettingsObject.MesureFormat == "Imperial";

            public string FormatDistance(double meters)
            {
                // There are 0.3048 m to a foot; 1 m gives "3.281 ft".
                return Imperial ? (meters / 0.3048).ToString("0.000", CultureInfo.InvariantCulture) + " ft" : meters.ToString("0.000", CultureInfo.InvariantCulture) + " m";
            }

            public string FormatSpeed(double metersPerSecond)
            {
                // For example, 10 m/s gives "22.4 mph" or "36.0 km/h".
                return Imperial ? (metersPerSecond * 3600 / 1609.344).ToString("0.0", CultureInfo.InvariantCulture) + " mph" : (metersPerSecond * 3.6).ToString("0.0", CultureInfo.InvariantCulture) + " km/h";
            }

            public string FormatLatToFormat(double value, bool raw)
            {
                return Format(value, raw, "N", "S");
            }

            public string FormatLonToFormat(double value, bool raw)
            {
                return Format(value, raw, "E", "W");
            }

            /// <summary>
            /// raw gives plain signed degrees, as listed for other apps; otherwise the Position
            /// Display setting decides.
            /// </summary>
            static string Format(double value, bool raw, string positive, string negative)
            {
                // Raw gives eight decimals with a sign and no hemisphere letter.
                if (raw)
                    return value.ToString("0.00000000", CultureInfo.InvariantCulture);
                if (double.IsNaN(value))
                    return "NaN";
                // Zero takes the positive letter.
                string hemisphere = value < 0 ? negative : positive;
                double abs = Math.Abs(value);
                switch (Singleton.SettingsObject.PositionFormat)
                {
                    case "XX.XXXXXX N":
                        return abs.ToString("0.000000", CultureInfo.InvariantCulture) + " " + hemisphere;
                    case "DMS":
                        // For example, 48.1173 gives 48 degrees and 7 minutes (0.1173 × 60 =
                        // 7.038), then 2.280 seconds, shown as 48°07'02.280" N.
                        int degrees = (int)abs;
                        int minutes = (int)((abs - degrees) * 60);
                        double seconds = (abs - degrees - minutes / 60.0) * 3600;
                        return degrees + "°" + minutes.ToString("00") + "'" + seconds.ToString("00.000", CultureInfo.InvariantCulture) + "\" " + hemisphere;
                    default:
                        // This covers the default "-XX.XXXXXX" and any unknown setting: signed
                        // degrees, with no letter.
                        return value.ToString("0.000000", CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
