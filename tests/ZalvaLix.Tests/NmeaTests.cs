/*
 * Feeds hand-built NMEA sentences to the reader, position and satellite parsers without the app,
 * checking framing, checksums, talker filtering and satellite counting. Sentence gives each body a
 * valid checksum and line end, and Fields turns the result into the split fields that
 * Position.Parse and Satellites.Parse take. RuleTests reuses Sentence for its own sentences.
 */
using System.Linq;
using System.Text;
using IxsatraSDK;
using Xunit;
using SVType = IxsatraSDK.MotorInterface.Satellites.SV.SVType;

namespace ZalvaLix.Tests
{
    /// <summary>
    /// The rules by which the SDK reads the receiver's sentences.
    /// </summary>
    public class NmeaTests
    {
        /// <summary>
        /// A sentence with its checksum, as a receiver sends it.
        /// </summary>
        public static string Sentence(string body)
        {
            // The checksum is the XOR of every character between $ and *, written as two uppercase
            // hex digits; for the body "A" the sum is 0x41, giving "$A*41\r\n".
            int sum = 0;
            foreach (char c in body)
                sum ^= c;
            return "$" + body + "*" + sum.ToString("X2") + "\r\n";
        }

        static string[] Fields(string body)
        {
            // The CRLF is trimmed because Fields is given a single line without its end.
            return MotorInterface.NmeaReader.Fields(Sentence(body).TrimEnd());
        }

        [Fact]
        public void LinesAreCutAcrossReadsAndBadChecksumsAreDropped()
        {
            var reader = new MotorInterface.NmeaReader();
            string good = Sentence("GPGGA,120000.00,4648.834,N,07112.480,W,1,08,0.9,98.5,M,-29.3,M,,");
            // The first 20 bytes hold no complete line, so nothing comes out; the reader must keep
            // them and join them with the next read.
            Assert.Empty(reader.Lines(Encoding.ASCII.GetBytes(good.Substring(0, 20))));
            // The rest of the sentence, two stray control bytes and a second whole sentence must
            // yield exactly two lines, both passing the checksum.
            var lines = reader.Lines(Encoding.ASCII.GetBytes(good.Substring(20) + "\x01\x02" + good));
            Assert.Equal(2, lines.Count);
            Assert.NotNull(MotorInterface.NmeaReader.Fields(lines[0]));
            Assert.NotNull(MotorInterface.NmeaReader.Fields(lines[1]));

            // Inserting a 0 before the * changes the body but keeps the old checksum, so the
            // sentence is rejected; a sentence with no checksum at all is rejected as well.
            string bad = good.Replace("*", "0*");
            Assert.Null(MotorInterface.NmeaReader.Fields(bad.TrimEnd()));
            Assert.Null(MotorInterface.NmeaReader.Fields("$GPGGA,120000.00,,,,,0,00,,,M,,M,,"));
        }

        [Fact]
        public void PositionComesFromGpAndGnTalkersOnly()
        {
            var position = new MotorInterface.Position();
            Assert.True(position.Parse(Fields("GNGGA,120000.00,4648.83400,N,07112.48000,W,4,12,0.8,98.500,M,-29.300,M,1.0,2003")));
            // 4648.83400 N is 46 + 48.834/60 = 46.8139, and 07112.48000 W is -(71 + 12.48/60) =
            // -71.208; quality 4 reads as RTK Fixed.
            Assert.Equal(46.8139, position.Latitude, 4);
            Assert.Equal(-71.208, position.Longitude, 4);
            Assert.Equal("RTK Fixed", position.PositionType);
            // GEOID is expected to be 98.5 + (-29.3) = 69.2, and LastGGA[13] holds the sentence's
            // last field, 2003.
            Assert.Equal(69.2, position.GEOID, 3);
            Assert.Equal("2003", position.LastGGA[13]);

            Assert.True(position.Parse(Fields("GPRMC,120001.00,A,4648.83400,N,07112.48000,W,10.000,45.0,131226,,,A")));
            // The 10 knots in RMC become 10 × 0.5144 ≈ 5.144.
            Assert.Equal(5.144, position.Speed, 3);
            Assert.Equal(45.0, position.CourseOverGround);

            Assert.True(position.Parse(Fields("GNGST,120001.00,1.0,1.0,0.5,0.0,0.300,0.400,0.800")));
            // HRMS 0.5 = sqrt(0.3² + 0.4²), from the latitude and longitude errors, and VRMS is
            // the altitude error 0.8.
            Assert.Equal(0.5, position.HRMS, 6);
            Assert.Equal(0.8, position.VRMS, 6);

            // A GL talker is refused, and the earlier position stays.
            Assert.False(position.Parse(Fields("GLGGA,120000.00,1000.000,N,01000.000,E,1,08,0.9,10.0,M,0.0,M,,")));
            Assert.Equal(46.8139, position.Latitude, 4);
        }

        [Fact]
        public void EmptyFieldsBeforeAFixLeaveNoPosition()
        {
            var position = new MotorInterface.Position();
            Assert.Equal(14, position.LastGGA.Length);
            // A no-fix GGA still parses: empty coordinates become NaN, quality 0 reads No Fix, the
            // empty age gives NoDiffAge, and the time still lands in LastGGA[0]. The 14 slots
            // already exist before any parse.
            Assert.True(position.Parse(Fields("GNGGA,120000.00,,,,,0,00,,,M,,M,,")));
            Assert.True(double.IsNaN(position.Latitude));
            Assert.Equal("No Fix", position.PositionType);
            Assert.Equal(MotorInterface.Position.NoDiffAge, position.DiffAge);
            Assert.Equal("120000.00", position.LastGGA[0]);
            Assert.Equal("NaN", position.FormatLatToFormat(position.Latitude, false));
        }

        [Fact]
        public void GsvInSeveralPartsCountsOnceCompleteAndSbasApartFromGps()
        {
            var sky = new MotorInterface.Satellites();
            sky.Parse(Fields("GPGSV,2,1,05,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45,1"));
            // Part 1 of 2 counts nothing; the set is counted only once every part is in.
            Assert.Equal(0, sky.SatsVisible(SVType.Unknown, 0));
            sky.Parse(Fields("GPGSV,2,2,05,46,30,120,38,1"));
            sky.Parse(Fields("GPGSV,1,1,02,02,17,308,30,12,07,344,,5"));
            sky.Parse(Fields("GNGSA,A,3,01,02,46,,,,,,,,,,1.8,1.0,1.5,1"));

            // 01, 02, 12 and 14 count as GPS and 46 as SBAS, while the GPGSV total is 5; L1 counts
            // 4, leaving 46 out.
            Assert.Equal(4, sky.SatsVisible(SVType.GPS, 0));
            Assert.Equal(1, sky.SatsVisible(SVType.SBAS, 0));
            Assert.Equal(5, sky.VisibleConstellation["GPGSV"]);
            Assert.Equal(4, sky.VisibleBands["L1"]);
            // Satellite 12 is seen on L2 without a signal to noise ratio: not tracked there.
            Assert.Equal(1, sky.VisibleBands["L2"]);
            // GSA lists 01, 02 and 46 as used: two GPS satellites, plus the one SBAS satellite
            // counted when 1 is the second argument.
            Assert.Equal(2, sky.SatsTracked(SVType.GPS, 0));
            Assert.Equal(1, sky.SatsTracked(SVType.SBAS, 1));
            // Query 5 finds 02 and 12, the two entries of the last GSV, whose final field is 5.
            Assert.Equal(2, sky.SatsVisible(SVType.GPS, 5));
            var one = sky.SatsVisibleInfos(SVType.GPS, 0).Single(s => s.PRN == 1);
            Assert.Equal(40, one.Elevation);
            Assert.Equal(83, one.Azimuth);
            Assert.Equal(46, one.Power);
        }
    }
}
