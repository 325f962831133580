// Stand-in for an NTRIP caster (a server): answers NTRIP 1.0 requests over plain TCP with a
// sourcetable, a 401 for bad credentials, or a once-a-second stream of RTCM3 frames
// (1005 station position + a fixed-size 1077 placeholder) for a configured mount point.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Caster
{
    public class CasterServer : IDisposable
    {
        const string ServerHeader = "Server: NTRIP Caster stand-in/1.0\r\n";
        readonly CasterSettings settings;
        readonly CancellationTokenSource stopping = new CancellationTokenSource();
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;

        public int Port { get; private set; }

        public CasterServer(CasterSettings s)
        {
            settings = s;
            Port = s.Port;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Parse(settings.Address), settings.Port);
            listener.Start();
            // Port 0 asks the OS for a free port; tests need to know which one it picked.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "caster-accept" }.Start();
        }

        public void Dispose()
        {
            stopping.Cancel();
            listener?.Stop();
            // Close open streams too, so an in-process test does not leave clients hanging.
            lock (clients)
            {
                foreach (var c in clients) c.Close();
                clients.Clear();
            }
        }

        void AcceptLoop()
        {
            while (!stopping.IsCancellationRequested)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; } // listener stopped
                lock (clients) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                client.ReceiveTimeout = 10000; // a silent client must not hold a thread forever
                var stream = client.GetStream();
                string[] lines = ReadHead(stream);
                if (lines == null) return;
                string[] request = lines[0].Split(' ');
                if (request.Length != 3 || request[0] != "GET" || !request[2].StartsWith("HTTP/1."))
                {
                    Console.WriteLine($"{lines[0]} -> rejected (bad request)");
                    return;
                }
                string name = request[1].TrimStart('/');
                var mount = settings.MountPoints.Find(m => m.Name == name);
                if (mount == null)
                {
                    Console.WriteLine($"{lines[0]} -> sourcetable");
                    Send(stream, SourceTable());
                }
                else if (!Authorized(lines))
                {
                    Console.WriteLine($"{lines[0]} -> rejected (401)");
                    Send(stream, "HTTP/1.0 401 Unauthorized\r\n" + ServerHeader
                        + $"WWW-Authenticate: Basic realm=\"/{mount.Name}\"\r\n"
                        + "Content-Type: text/plain\r\n\r\n401 Unauthorized\r\n");
                }
                else
                {
                    Console.WriteLine($"{lines[0]} -> accepted");
                    Send(stream, "ICY 200 OK\r\n\r\n");
                    byte[] frames = Rtcm.Frames(mount), ignored = new byte[4096];
                    do
                    {
                        stream.Write(frames, 0, frames.Length);
                        // Anything the client sends (e.g. GGA position) is drained and ignored;
                        // a readable socket that yields 0 bytes means it hung up.
                        if (client.Client.Poll(0, SelectMode.SelectRead) && stream.Read(ignored, 0, ignored.Length) == 0)
                            break;
                    }
                    while (!stopping.Token.WaitHandle.WaitOne(1000));
                }
            }
            catch (Exception) { } // client went away or timed out: end it quietly
            finally
            {
                lock (clients) clients.Remove(client);
                client.Close();
            }
        }

        // Reads up to the blank line ending the request head; null if the client gave up first.
        static string[] ReadHead(NetworkStream stream)
        {
            string head = "";
            for (int b; !head.EndsWith("\r\n\r\n"); head += (char)b)
                if ((b = stream.ReadByte()) < 0 || head.Length > 8192) return null;
            return head.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        }

        bool Authorized(string[] lines)
        {
            string expected = "Basic " + Convert.ToBase64String(
                Encoding.UTF8.GetBytes(settings.Username + ":" + settings.Password));
            return lines.Any(l => l.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase)
                && l.Substring(14).Trim() == expected);
        }

        string SourceTable()
        {
            var body = new StringBuilder();
            foreach (var m in settings.MountPoints)
                body.Append(FormattableString.Invariant(
                    $"STR;{m.Name};{m.Identifier};{m.Format};1005(10),1077(1),1087(1);2;GPS+GLO;Stand-in;{m.Country};{m.Latitude:F2};{m.Longitude:F2};0;0;Stand-in;none;B;N;9600;\r\n"));
            body.Append("ENDSOURCETABLE\r\n");
            return "SOURCETABLE 200 OK\r\n" + ServerHeader + "Content-Type: text/plain\r\n"
                + $"Content-Length: {Encoding.UTF8.GetByteCount(body.ToString())}\r\n\r\n" + body;
        }

        static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    // Builds the RTCM3 frames a real base station would send, enough for a client to parse.
    static class Rtcm
    {
        public static byte[] Frames(MountPointSettings m)
        {
            var (x, y, z) = Ecef(m.Latitude, m.Longitude);
            byte[] p1005 = Payload(19, (12, 1005), (12, m.StationId),
                (6, 0),      // ITRF realization year: not specified
                (4, 0b1100), // GPS, GLONASS, no Galileo, real (not virtual) station
                (38, x), (2, 0), // X, then single-receiver-oscillator and reserved bits
                (38, y), (2, 0), // Y, then quarter cycle indicator: not specified
                (38, z));
            // Only a fixed-length placeholder: clients just need a second message type to see.
            byte[] p1077 = Payload(20, (12, 1077), (12, m.StationId));
            return [.. Frame(p1005), .. Frame(p1077)];
        }

        // WGS84 geodetic (height 0) to ECEF, in the 0.0001 m units of DF025-DF027.
        static (long, long, long) Ecef(double latDeg, double lonDeg)
        {
            const double a = 6378137.0, f = 1 / 298.257223563, e2 = f * (2 - f);
            double lat = latDeg * Math.PI / 180, lon = lonDeg * Math.PI / 180;
            double n = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat)) * 10000;
            return ((long)Math.Round(n * Math.Cos(lat) * Math.Cos(lon)),
                (long)Math.Round(n * Math.Cos(lat) * Math.Sin(lon)),
                (long)Math.Round(n * (1 - e2) * Math.Sin(lat)));
        }

        // Packs fields MSB-first; negative values land as two's complement of their width.
        static byte[] Payload(int size, params (int bits, long value)[] fields)
        {
            var buf = new byte[size];
            int pos = 0;
            foreach (var (bits, value) in fields)
                for (int i = bits - 1; i >= 0; i--, pos++)
                    if (((value >> i) & 1) != 0)
                        buf[pos / 8] |= (byte)(0x80 >> (pos % 8));
            return buf;
        }

        // 0xD3, 6 zero bits + 10-bit length, payload, CRC-24Q over all that (big-endian).
        static byte[] Frame(byte[] payload)
        {
            byte[] frame = [0xD3, (byte)(payload.Length >> 8), (byte)payload.Length, .. payload, 0, 0, 0];
            uint crc = 0;
            for (int i = 0; i < frame.Length - 3; i++)
            {
                crc ^= (uint)frame[i] << 16;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 0x800000) != 0 ? (crc << 1) ^ 0x1864CFB : crc << 1;
            }
            frame[^3] = (byte)(crc >> 16);
            frame[^2] = (byte)(crc >> 8);
            frame[^1] = (byte)crc;
            return frame;
        }
    }
}
