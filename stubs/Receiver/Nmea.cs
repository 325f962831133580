// Stand-in for the GNSS receiver (a device): turns one epoch (time, sky, position, fix quality) into
// the bytes sent each second: the enabled NMEA sentences, then the enabled "$BIN" blocks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using static System.FormattableString;

namespace Receiver;

// One second of output. Quality: 1 autonomous, 2 DGNSS, 4 RTK fixed; meaningful only with Fix.
internal sealed class Epoch
{
    public ReceiverSettings S;
    public DateTime Utc;
    public List<SatView> Sats;
    public int Used, Quality;
    public bool Fix, Forest;
    public double Pdop, Hdop, Vdop, Lat, Lon;
    public string Age, Station;
}

internal static class Nmea
{
    // GSV talkers: system id, talker, signal ids in output order.
    static readonly (int Sys, string Talker, string Signals)[] Talkers =
        { (1, "GP", "157"), (2, "GL", "13"), (3, "GA", "712"), (4, "GB", "1B"), (5, "GQ", "15") };

    static readonly Dictionary<string, Action<Epoch, StringBuilder>> Writers =
        new() { ["GGA"] = Gga, ["GSA"] = Gsa, ["GSV"] = Gsv, ["GST"] = Gst, ["RMC"] = Rmc };

    public static byte[] Output(Epoch e, IEnumerable<string> msgs, IEnumerable<int> bins)
    {
        var sb = new StringBuilder();
        foreach (string m in msgs)
            Writers[m](e, sb);
        var ms = new MemoryStream();
        ms.Write(Encoding.ASCII.GetBytes(sb.ToString()));
        foreach (int id in bins)
            Bin(e, id, ms);
        return ms.ToArray();
    }

    // Appends "$body*HH\r\n"; the checksum is the XOR of every character between '$' and '*'.
    static void Add(StringBuilder sb, string body)
    {
        int cs = 0;
        foreach (char c in body)
            cs ^= c;
        sb.Append('$').Append(body).Append('*').Append(cs.ToString("X2")).Append("\r\n");
    }

    static string Time(Epoch e) => e.Utc.ToString("HHmmss.ff", CultureInfo.InvariantCulture);

    // "ddmm.mmmmm,N" / "dddmm.mmmmm,E", counted in whole 1e-5 minutes so minutes never round to 60.
    static string Coord(double v, string deg, char pos, char neg)
    {
        long u = (long)Math.Round(Math.Abs(v) * 6000000);
        return Invariant($"{(u / 6000000).ToString(deg)}{u % 6000000 / 100000:D2}.{u % 100000:D5},{(v < 0 ? neg : pos)}");
    }

    static string Position(Epoch e) => Coord(e.Lat, "D2", 'N', 'S') + "," + Coord(e.Lon, "D3", 'E', 'W');

    static void Gga(Epoch e, StringBuilder sb) => Add(sb, !e.Fix
        ? $"GNGGA,{Time(e)},,,,,0,00,,,M,,M,,"
        : Invariant($"GNGGA,{Time(e)},{Position(e)},{e.Quality},{e.Used:D2},{e.Hdop:F1},{e.S.AltitudeMsl:F3},M,{e.S.GeoidSeparation:F3},M,{e.Age},{e.Station}"));

    // One GSA per system with used satellites; before a fix: mode 1 and empty DOPs.
    static void Gsa(Epoch e, StringBuilder sb)
    {
        for (int sys = 1; sys <= 5; sys++)
        {
            var ids = e.Sats.Where(s => s.Used && s.Sys == sys).Select(s => s.Id.ToString("D2")).ToList();
            if (ids.Count == 0)
                continue;
            ids.AddRange(Enumerable.Repeat("", 12 - ids.Count));
            string dops = e.Fix ? Invariant($"{e.Pdop:F1},{e.Hdop:F1},{e.Vdop:F1}") : ",,";
            Add(sb, $"GNGSA,A,{(e.Fix ? 3 : 1)},{string.Join(",", ids)},{dops},{sys}");
        }
    }

    // Per talker and signal, 4 satellites a sentence. GP signal 5 (L2C) has the even GPS PRNs and
    // signal 7 (L5) those divisible by 3, so the signals differ; SBAS is on signal 1 only.
    static void Gsv(Epoch e, StringBuilder sb)
    {
        foreach (var (sys, talker, signals) in Talkers)
            foreach (char sig in signals)
            {
                var sats = e.Sats.Where(s => s.Sys == sys && (sys != 1 || sig == '1' || !s.Sbas && s.Id % (sig == '5' ? 2 : 3) == 0)).ToList();
                int total = (sats.Count + 3) / 4;
                for (int i = 0; i < total; i++)
                {
                    var four = sats.Skip(i * 4).Take(4).Select(s => Invariant($",{s.Id:D2},{(int)Math.Round(s.El):D2},{(int)Math.Round(s.Az) % 360:D3},{s.Snr:D2}"));
                    Add(sb, Invariant($"{talker}GSV,{total},{i + 1},{sats.Count:D2}{string.Concat(four)},{sig}"));
                }
            }
    }

    static void Gst(Epoch e, StringBuilder sb)
    {
        double k = e.Forest ? 1.5 : 1;   // forest mode: the canopy degrades accuracy
        var (lat, lon, alt) = e.Quality == 4 ? (0.010, 0.008, 0.020) : e.Quality == 2 ? (0.400, 0.300, 0.800) : (1.200, 0.900, 2.500);
        (lat, lon, alt) = (lat * k, lon * k, alt * k);
        // The ellipse's major axis is north-south (latitude sigma is the larger): orientation 0.
        Add(sb, !e.Fix
            ? $"GNGST,{Time(e)},,,,,,,"
            : Invariant($"GNGST,{Time(e)},{Math.Sqrt(lat * lat + lon * lon):F3},{lat:F3},{lon:F3},0.000,{lat:F3},{lon:F3},{alt:F3}"));
    }

    static void Rmc(Epoch e, StringBuilder sb)
    {
        string date = e.Utc.ToString("ddMMyy", CultureInfo.InvariantCulture);
        string mode = e.Quality == 4 ? "R" : e.Quality == 2 ? "D" : "A";
        Add(sb, !e.Fix
            ? $"GNRMC,{Time(e)},V,,,,,,,{date},,,N"
            : Invariant($"GNRMC,{Time(e)},A,{Position(e)},{e.S.SpeedMs * 3600 / 1852:F3},{(e.S.CourseDeg % 360 + 360) % 360:F1},{date},,,{mode}"));
    }

    // "$BIN", u16 id, u16 length, payload, u16 sum of payload bytes, CR LF (BinaryWriter is little-endian).
    // Payload: i64 GPS time of week in ms, latitude, longitude, altitude MSL (doubles, 0 before a fix),
    // i32 used count, then zeros up to 52 + id bytes so each id has its own length.
    static void Bin(Epoch e, int id, Stream ms)
    {
        var p = new byte[52 + id];
        var pw = new BinaryWriter(new MemoryStream(p));
        // GPS time runs 18 s ahead of UTC, counted from 1980-01-06.
        pw.Write(((long)(e.Utc - new DateTime(1980, 1, 6)).TotalMilliseconds + 18000) % 604800000);
        pw.Write(e.Fix ? e.Lat : 0);
        pw.Write(e.Fix ? e.Lon : 0);
        pw.Write(e.Fix ? e.S.AltitudeMsl : 0);
        pw.Write(e.Used);
        var w = new BinaryWriter(ms);
        w.Write("$BIN"u8);
        w.Write((ushort)id);
        w.Write((ushort)p.Length);
        w.Write(p);
        w.Write((ushort)p.Sum(x => x));
        w.Write("\r\n"u8);
    }
}
