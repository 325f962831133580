// Stand-in for the GNSS receiver (a device): TCP server that streams the receiver's output once a
// second and answers its "$J" command family; RTCM3 corrections may be mixed into the same input.
//
// Commands: one per line (CR or LF), case-insensitive, fields split by ','. Replies end with CR LF.
//   $JOFF[,port]                  all NMEA and binary output off -> $>JOFF,OK
//   $JASC,<msg>,<rate>[,port]     msg GGA|GSA|GSV|GST|RMC, may be prefixed GP/GN (GPGGA); rate 0 off,
//                                 >0 on at 1 Hz                  -> $>JASC,<msg as sent>,OK
//   $JBIN,<id>,<rate>             binary id 0..65483 on/off      -> $>JBIN,<id>,OK
//   $JMASK,<deg>                  elevation mask 0..90           -> $>JMASK,<deg>,OK
//   $JAGE,<sec>                   max differential age           -> $>JAGE,<sec>,OK
//   $JDIFF,<NONE|SBAS|RTK|LBAND>  differential source            -> $>JDIFF,<src>,OK
//   $JDIFF                                                       -> $>JDIFF,<src>
//   $JSYS,<GPS|GLONASS|BEIDOU|GALILEO|QZSS>,<ON|OFF> (SBAS follows GPS) -> $>JSYS,<sys>,<ON|OFF>,OK
//   $JFOREST,<ON|OFF>             forest mode: GST sigmas x1.5   -> $>JFOREST,<ON|OFF>,OK
//   $JI                                                          -> $>JI,<serial>,<hardware>,<firmware>
//   $JK                                                          -> $>JK,<licence>
//   $JK,<code>                    always refused                 -> $>JKERR,Invalid licence code <code>
//   $JSHOW  -> $>JSHOW,<KEY>,<value> lines: BAUD,19200  MASK,<deg>  AGE,<sec>  DIFF,<src>
//              FOREST,<ON|OFF>  SYS,GPS:ON GLONASS:ON BEIDOU:ON GALILEO:ON QZSS:ON  ASC,<msg> per
//              enabled message  BIN,<id> per enabled id; then these three lines:
//              <ipparameters>
//              <inet addr="<listen address>" mask="255.0.0.0"/>
//              </ipparameters>
//   any other $J line, or a known one with bad fields -> $>ERR,<the line>; other lines: no reply.
// RTCM3 input (0xD3, 6 zero bits + 10-bit length, payload, CRC-24Q): a valid frame gives its client
// RTK corrections (GGA quality 4, station id from the frame) for MaxDiffAge seconds.
// Output each second: the enabled GGA, GSA, GSV, GST, RMC in that order, then each enabled binary
// id, ascending: "$BIN", u16 id, u16 length, payload, u16 payload byte sum, CR LF (little-endian).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using static System.FormattableString;

namespace Receiver;

public sealed class ReceiverServer : IDisposable
{
    static readonly string[] Messages = { "GGA", "GSA", "GSV", "GST", "RMC" };
    static readonly string[] SysNames = { "", "GPS", "GLONASS", "GALILEO", "BEIDOU", "QZSS" };  // by NMEA system id
    static readonly string[] Diffs = { "NONE", "SBAS", "RTK", "LBAND" };

    readonly ReceiverSettings settings;
    readonly object gate = new();   // guards the configuration and the client list
    readonly List<Client> clients = new();
    readonly ManualResetEvent stopping = new(false);
    TcpListener listener;
    DateTime started;
    volatile bool disposed;

    // Configuration, shared by all clients of this instance.
    int mask, maxAge;
    string diff;
    bool forest;
    readonly bool[] systems = { false, true, true, true, true, true };
    readonly HashSet<string> asc = new(Messages);
    readonly SortedSet<int> bins = new();

    public ReceiverServer(ReceiverSettings s)
    {
        settings = s;
        (mask, maxAge, diff, Port) = (s.Mask, s.MaxDiffAge, (s.Diff ?? "NONE").ToUpperInvariant(), s.Port);
    }

    // The port actually bound once started (settings Port 0 picks a free one).
    public int Port { get; private set; }

    public void Start()
    {
        listener = new TcpListener(IPAddress.Parse(settings.Address), settings.Port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        started = DateTime.UtcNow;
        new Thread(AcceptLoop) { IsBackground = true }.Start();
        new Thread(TickLoop) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        lock (gate)
            disposed = true;
        stopping.Set();
        listener?.Stop();
        foreach (var c in Snapshot())
            c.Tcp.Close();
    }

    Client[] Snapshot()
    {
        lock (gate)
            return clients.ToArray();
    }

    void AcceptLoop()
    {
        try
        {
            while (true)
            {
                var tcp = listener.AcceptTcpClient();
                tcp.NoDelay = true;
                tcp.SendTimeout = 5000;   // a client that stops reading must not stall the others
                var c = new Client(tcp);
                lock (gate)
                    if (!disposed)
                        clients.Add(c);
                if (disposed)
                    tcp.Close();
                else
                    new Thread(() => ReadLoop(c)) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { }   // listener stopped by Dispose
    }

    void TickLoop()
    {
        // Wake just after each whole UTC second so times read hhmmss.00; 'last' stops an early
        // wake-up from sending twice in one second.
        for (long last = 0, sec; !stopping.WaitOne(1005 - DateTime.UtcNow.Millisecond); last = sec)
            if ((sec = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond) != last)
                Tick(new DateTime(sec * TimeSpan.TicksPerSecond, DateTimeKind.Utc));
    }

    void Tick(DateTime now)
    {
        var e = new Epoch { S = settings, Utc = now };
        string[] msgs;
        int[] ids;
        (string src, int age) d;
        lock (gate)
        {
            (msgs, ids, d, e.Forest) = (Messages.Where(asc.Contains).ToArray(), bins.ToArray(), (diff, maxAge), forest);
            e.Sats = Sky.InView(now, mask, systems);
        }
        e.Used = e.Sats.Count(s => s.Used);
        e.Fix = Sky.Dop(e.Sats, out e.Pdop, out e.Hdop, out e.Vdop);
        // Flat-earth dead reckoning from the start point is plenty at walking speed.
        double dist = settings.SpeedMs * Math.Max(0, (now - started).TotalSeconds), course = settings.CourseDeg * Math.PI / 180;
        e.Lat = settings.Latitude + dist * Math.Cos(course) / 111320;
        e.Lon = settings.Longitude + dist * Math.Sin(course) / (111320 * Math.Cos(settings.Latitude * Math.PI / 180));
        foreach (var c in Snapshot())
        {
            DateTime? at;
            int station;
            lock (c)
                (at, station) = (c.RtcmAt, c.Station);
            double since = (DateTime.UtcNow - (at ?? DateTime.MinValue)).TotalSeconds;
            (e.Quality, e.Age, e.Station) = !e.Fix ? (0, "", "")
                : d.src == "RTK" && since <= d.age ? (4, Invariant($"{since:F1}"), station.ToString("D4"))
                : d.src == "SBAS" && e.Sats.Any(s => s.Sbas) ? (2, "2.0", "0133")
                : (1, "", "");
            byte[] data = Nmea.Output(e, msgs, ids);
            if (data.Length > 0)
                Send(c, data);
        }
    }

    void ReadLoop(Client c)
    {
        var buf = new byte[4096];
        try
        {
            // A frame candidate that gets no more bytes for a second was a stray 0xD3: give it up
            // (stale) so the commands behind it are not held forever.
            while (true)
            {
                bool stale = c.Pending.Count > 0 && !c.Tcp.Client.Poll(1000000, SelectMode.SelectRead);
                int n = stale ? 0 : c.Stream.Read(buf, 0, buf.Length);
                if (!stale && n <= 0)
                    break;
                Feed(c, buf, n, stale);
            }
        }
        catch (Exception) { }   // connection reset, or closed by Dispose
        Drop(c);
    }

    // Splits the input into RTCM3 frames and text lines. A frame candidate waits for its missing
    // bytes (unless stale); a 0xD3 that does not start a valid frame is dropped.
    void Feed(Client c, byte[] buf, int n, bool stale)
    {
        var p = c.Pending;
        p.AddRange(new ArraySegment<byte>(buf, 0, n));
        int i = 0;
        while (i < p.Count)
        {
            byte b = p[i++];
            if (b == 0xD3)
            {
                int len = p.Count - i >= 2 ? (p[i] & 3) << 8 | p[i + 1] : 0;
                if (p.Count - i < 2 || (p[i] & 0xFC) == 0 && p.Count - i < len + 5)
                {
                    if (stale)
                        continue;
                    i--;
                    break;
                }
                if ((p[i] & 0xFC) == 0 && Crc24q(p, i - 1, len + 3) == (p[i + len + 2] << 16 | p[i + len + 3] << 8 | p[i + len + 4]))
                {
                    lock (c)   // payload: 12-bit message number, then 12-bit reference station id
                        (c.RtcmAt, c.Station) = (DateTime.UtcNow, len >= 3 ? (p[i + 3] & 0x0F) << 8 | p[i + 4] : 0);
                    i += len + 5;
                }
            }
            else if (b == '\r' || b == '\n')
            {
                string line = c.Line.ToString().Trim();
                c.Line.Clear();
                if (line.StartsWith('$'))
                    Command(c, line);
            }
            else
                c.Line.Append((char)b);
        }
        p.RemoveRange(0, i);
    }

    internal static int Crc24q(IList<byte> data, int start, int count)
    {
        int crc = 0;
        for (int k = start; k < start + count; k++)
        {
            crc ^= data[k] << 16;
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 0x800000) != 0 ? crc << 1 ^ 0x1864CFB : crc << 1;
        }
        return crc & 0xFFFFFF;
    }

    void Command(Client c, string line)
    {
        Console.WriteLine("Command: " + line);
        string reply;
        lock (gate)
            reply = Execute(line);
        if (reply != null)
            Send(c, Encoding.ASCII.GetBytes(reply));
    }

    // Applies one command to the shared configuration; returns the reply, or null for none.
    string Execute(string line)
    {
        string[] f = line.ToUpperInvariant().Split(',');
        int k = f.Length, n;
        string a = k > 1 ? f[1] : "", m = a.Length == 5 && (a.StartsWith("GP") || a.StartsWith("GN")) ? a[2..] : a;
        bool on;
        switch (f[0])
        {
            case "$JOFF" when k <= 2:
                asc.Clear();
                bins.Clear();
                return "$>JOFF,OK\r\n";
            case "$JASC" when (k == 3 || k == 4) && Messages.Contains(m) && Rate(f[2], out on):
                _ = on ? asc.Add(m) : asc.Remove(m);
                return $"$>JASC,{a},OK\r\n";
            case "$JBIN" when k == 3 && Int(a, 65483, out n) && Rate(f[2], out on):
                _ = on ? bins.Add(n) : bins.Remove(n);
                return $"$>JBIN,{n},OK\r\n";
            case "$JMASK" when k == 2 && Int(a, 90, out n):
                mask = n;
                return $"$>JMASK,{n},OK\r\n";
            case "$JAGE" when k == 2 && Int(a, int.MaxValue, out n):
                maxAge = n;
                return $"$>JAGE,{n},OK\r\n";
            case "$JDIFF" when k == 1:
                return $"$>JDIFF,{diff}\r\n";
            case "$JDIFF" when k == 2 && Diffs.Contains(a):
                diff = a;
                return $"$>JDIFF,{a},OK\r\n";
            case "$JSYS" when k == 3 && (n = Array.IndexOf(SysNames, a)) > 0 && OnOff(f[2], out on):
                systems[n] = on;
                return $"$>JSYS,{a},{f[2]},OK\r\n";
            case "$JFOREST" when k == 2 && OnOff(a, out on):
                forest = on;
                return $"$>JFOREST,{a},OK\r\n";
            case "$JI" when k == 1:
                return $"$>JI,{settings.Serial},{settings.Hardware},{settings.Firmware}\r\n";
            case "$JK":
                // The licence is fixed by the settings: any new code is refused, echoed as sent.
                return k == 1 ? $"$>JK,{settings.Licence}\r\n" : $"$>JKERR,Invalid licence code {line[4..]}\r\n";
            case "$JSHOW" when k == 1:
                return Show();
            default:
                return f[0].StartsWith("$J") ? $"$>ERR,{line}\r\n" : null;
        }
    }

    string Show()
    {
        var sb = new StringBuilder();
        void Add(string key, object value) => sb.Append(Invariant($"$>JSHOW,{key},{value}\r\n"));
        Add("BAUD", 19200);
        Add("MASK", mask);
        Add("AGE", maxAge);
        Add("DIFF", diff);
        Add("FOREST", forest ? "ON" : "OFF");
        Add("SYS", string.Join(" ", new[] { 1, 2, 4, 3, 5 }.Select(s => SysNames[s] + (systems[s] ? ":ON" : ":OFF"))));
        foreach (string m in Messages.Where(asc.Contains))
            Add("ASC", m);
        foreach (int id in bins)
            Add("BIN", id);
        return sb.Append($"<ipparameters>\r\n<inet addr=\"{settings.Address}\" mask=\"255.0.0.0\"/>\r\n</ipparameters>\r\n").ToString();
    }

    static bool Int(string s, int max, out int v) => int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out v) && v <= max;

    static bool Rate(string s, out bool on)
    {
        bool ok = double.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double r);
        on = r > 0;
        return ok;
    }

    static bool OnOff(string s, out bool on) => (on = s == "ON") || s == "OFF";

    void Send(Client c, byte[] data)
    {
        try
        {
            lock (c.WriteLock)
                c.Stream.Write(data, 0, data.Length);
        }
        catch (Exception) { Drop(c); }   // the client went away or stopped reading
    }

    void Drop(Client c)
    {
        lock (gate)
            clients.Remove(c);
        c.Tcp.Close();
    }

    // Per connection: its own input parsing and its own RTCM corrections.
    sealed class Client(TcpClient tcp)
    {
        public readonly TcpClient Tcp = tcp;
        public readonly NetworkStream Stream = tcp.GetStream();
        public readonly object WriteLock = new();
        public readonly List<byte> Pending = new();
        public readonly StringBuilder Line = new();
        public DateTime? RtcmAt;   // RtcmAt and Station: guarded by lock (this)
        public int Station;
    }
}
