/*
 * Manages NTRIP casters and the stream of corrections. The casters are loaded from and saved to
 * ntrip.json, and Select puts an editable copy in Current. Connect sends a request without login
 * for "/" to that caster, gathers its source table, and lists the STR mount points sorted by
 * distance. It also creates CurrentClient, whose StartNTRIP sends an authenticated request for one
 * mount point and forwards every byte after an accepting answer to the receiver. Failures go
 * through Fail, which stops the client, clears the flags and shows the reason.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zaltatia.Sockets;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// NTRIP casters (kept in ntrip.json), the mount points of the current one, and the stream
        /// of corrections from the chosen mount point to the receiver.
        /// </summary>
        public class NTRipManager
        {
            const string FileName = "ntrip.json";
            // No byte from the caster for this long ends the connection, reachable or not.
            static readonly TimeSpan Inactivity = TimeSpan.FromSeconds(5);

            public class NTripServer
            {
                public string Name { get; set; }
                public string IP { get; set; }
                /// <summary>
                /// Kept as text; Open turns it into a number with int.Parse.
                /// </summary>
                public string Port { get; set; }
                public string Username { get; set; }
                public string Password { get; set; }

                internal NTripServer Copy()
                {
                    // A shallow copy is enough to separate the two, since every field is a string.
                    return (NTripServer)MemberwiseClone();
                }
            }

            public class MountPoint
            {
                public string Mountpoint { get; set; }
                public string Concat { get; set; }
                public string DistString { get; set; }
                public string Format { get; set; }
                internal double Distance;
            }

            /// <summary>
            /// Streams one mount point of the caster it was made for to the receiver.
            /// </summary>
            public class NTripClient
            {
                readonly NTRipManager manager;
                readonly NTripServer server;
                TCPSocket socket;
                /// <summary>
                /// headerDone becomes true once the caster's answer is accepted. After Stop sets
                /// stopped, Take ignores all input.
                /// </summary>
                bool headerDone, stopped;
                readonly StringBuilder header = new StringBuilder();
                /// <summary>
                /// Data and disconnect events both enter Take. This lock keeps them from
                /// interleaving, so the header is read in order and nothing is forwarded after
                /// Stop.
                /// </summary>
                readonly object streamLock = new object();

                internal NTripClient(NTRipManager manager, NTripServer server)
                {
                    this.manager = manager;
                    this.server = server;
                }

                /// <summary>
                /// Logs in with Basic authentication and sends every byte after the caster's answer
                /// to the receiver.
                /// </summary>
                public void StartNTRIP(string mountpoint)
                {
                    socket = manager.Open(server, "/" + mountpoint, true);
                    socket.DatasReceivedEvent += (from, message) => Take(from);
                    socket.DisconnectEvent += (from, reason) =>
                    {
                        // Take runs first so the last bytes are handled. The loss is reported only
                        // when Stop has not been called.
                        Take(from);
                        if (!stopped)
                            manager.Fail("Connection lost: " + reason);
                    };
                }

                /// <summary>
                /// Hands on what came after the caster's answer, once it said yes.
                /// </summary>
                void Take(Socket from)
                {
                    lock (streamLock)
                    {
                        if (stopped)
                            return;
                        byte[] datas = from.Buffer;
                        if (!headerDone)
                        {
                            // ISO-8859-1 maps each byte to one char and back unchanged, so binary
                            // corrections that arrive in the same read as the header survive the
                            // trip through text.
                            header.Append(Encoding.GetEncoding("ISO-8859-1").GetString(datas));
                            string text = header.ToString();
                            int end = text.IndexOf("\r\n\r\n");
                            if (end < 0)
                                return;
                            // Only a 200 status on an ICY, HTTP/1.0 or HTTP/1.1 status line is
                            // accepted. For example, "HTTP/1.1 401 Unauthorized" stops the client
                            // and that first line is shown.
                            if (!text.StartsWith("ICY 200") && !text.StartsWith("HTTP/1.0 200") && !text.StartsWith("HTTP/1.1 200"))
                            {
                                Stop();
                                manager.Fail(text.Substring(0, text.IndexOf("\r\n")));
                                return;
                            }
                            headerDone = true;
                            // Bytes and StartTime count the stream from the accepted answer, not
                            // from the connection.
                            manager.Bytes = 0;
                            manager.StartTime = DateTime.Now;
                            manager.Connected = true;
                            datas = Encoding.GetEncoding("ISO-8859-1").GetBytes(text.Substring(end + 4));
                        }
                        if (datas.Length == 0)
                            return;
                        manager.Bytes += datas.Length;
                        Singleton.SendToReceiver(datas, false);
                    }
                }

                internal void Stop()
                {
                    // stopped is set before the socket is disposed, so a disconnect that follows
                    // is neither forwarded nor reported as a loss.
                    stopped = true;
                    socket?.Dispose();
                }
            }

            public List<NTripServer> serverList { get; } = new List<NTripServer>();
            public NTripServer Current { get; private set; } = new NTripServer();
            public List<MountPoint> CurrentMountPoints { get; private set; } = new List<MountPoint>();
            public NTripClient CurrentClient { get; private set; }
            public bool GettingSourceTables { get; private set; }
            /// <summary>
            /// The client sets this true once the caster accepts; Disconnect and Fail clear it.
            /// </summary>
            public bool Connected { get; private set; }
            public long Bytes { get; private set; }
            public DateTime StartTime { get; private set; }

            public NTRipManager()
            {
                Store.Load(FileName, serverList);
            }

            public void Select(NTripServer server)
            {
                // A copy, so typing in the fields changes nothing saved until Save.
                Current = server.Copy();
                Singleton.RaiseRefresh("NTRipSelect");
            }

            /// <summary>
            /// Adds the current caster, or replaces the saved one of the same name.
            /// </summary>
            public void Save()
            {
                // Casters are matched by Name; when two share a name, the first one is replaced.
                int index = serverList.FindIndex(s => s.Name == Current.Name);
                if (index >= 0)
                    serverList[index] = Current.Copy();
                else
                    serverList.Add(Current.Copy());
                Store.Save(FileName, serverList);
                Singleton.RaiseRefresh("NTRipReloadList");
            }

            public void Delete(NTripServer server)
            {
                // Remove compares by reference, as NTripServer has no Equals of its own, so the
                // object must come from serverList. The file is written even when nothing was
                // removed.
                serverList.Remove(server);
                Store.Save(FileName, serverList);
                Singleton.RaiseRefresh("NTRipReloadList");
            }

            TCPSocket Open(NTripServer server, string path, bool login)
            {
                // int.Parse throws on a port that is not a number; Connect turns that into a Fail.
                var socket = new TCPSocket(server.IP, int.Parse(server.Port), Inactivity);
                socket.ConnectedToHostEvent += (from) =>
                {
                    // This request is sent only after the socket reports it is connected. With
                    // Username "u" and Password "p", "u:p" encodes to "dTpw". The "\r\n" added at
                    // the send ends the header.
                    string request = "GET " + path + " HTTP/1.0\r\nUser-Agent: NTRIP ZalvaLix/1.0\r\n";
                    if (login)
                        request += "Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(server.Username + ":" + server.Password)) + "\r\n";
                    from.Send(Encoding.ASCII.GetBytes(request + "\r\n"));
                };
                return socket;
            }

            /// <summary>
            /// Reads the caster's source table and lists its mount points, nearest to (lat, lon)
            /// first.
            /// </summary>
            public void Connect(double lat, double lon)
            {
                GettingSourceTables = true;
                // The copy fixes the caster for this table and for CurrentClient, so later edits
                // to Current change neither.
                var server = Current.Copy();
                CurrentClient = new NTripClient(this, server);
                TCPSocket socket;
                try
                {
                    socket = Open(server, "/", false);
                }
                catch (Exception ex)
                {
                    Fail(ex.Message);
                    return;
                }
                var table = new StringBuilder();
                // done makes sure the table is read, or the failure told, only once, whichever
                // event finishes it.
                bool done = false;
                // Reads what came; once the table is whole, or the caster closed, it is read or
                // the failure told.
                void Take(Socket from, string closed)
                {
                    string text;
                    lock (table)
                    {
                        if (done)
                            return;
                        table.Append(Encoding.GetEncoding("ISO-8859-1").GetString(from.Buffer));
                        text = table.ToString();
                        // While the socket is open, reading waits for the table's end marker; a
                        // close ends it with whatever has arrived.
                        if (closed == null && !text.Contains("ENDSOURCETABLE"))
                            return;
                        done = true;
                    }
                    from.Dispose();
                    // Text can be empty only after a close, since an open socket with no text
                    // returns above; closed then holds the reason.
                    if (text.Length == 0)
                        Fail("No answer from " + server.IP + ":" + server.Port + " (" + closed + ")");
                    else
                        ReadSourceTable(text, lat, lon);
                }
                socket.DatasReceivedEvent += (from, message) => Take(from, null);
                socket.DisconnectEvent += (from, reason) => Take(from, reason);
            }

            internal void ReadSourceTable(string text, double lat, double lon)
            {
                // A caster that answers with an ICY status instead of a table is reported with its
                // first line.
                if (!text.StartsWith("SOURCETABLE 200"))
                {
                    Fail(text.Split('\r', '\n')[0]);
                    return;
                }
                var mountpoints = new List<MountPoint>();
                foreach (string line in text.Split('\n'))
                {
                    string[] f = line.Trim('\r').Split(';');
                    // Only STR lines with at least 11 fields become mount points. Fields 9 and 10
                    // are the latitude and longitude that Distance takes.
                    if (f[0] != "STR" || f.Length < 11)
                        continue;
                    double distance = Distance(lat, lon, double.Parse(f[9], CultureInfo.InvariantCulture), double.Parse(f[10], CultureInfo.InvariantCulture));
                    // Concat joins fields 2, 8 and 6. A distance of 12.345 km is shown as "12.3
                    // km".
                    mountpoints.Add(new MountPoint
                    {
                        Mountpoint = f[1],
                        Concat = f[2] + ", " + f[8] + ", " + f[6],
                        Format = f[3],
                        Distance = distance,
                        DistString = distance.ToString("0.0", CultureInfo.InvariantCulture) + " km"
                    });
                }
                // OrderBy is stable, so mount points at equal distance keep their table order.
                // GettingSourceTables is cleared here on success; Fail clears it otherwise.
                CurrentMountPoints = mountpoints.OrderBy(m => m.Distance).ToList();
                GettingSourceTables = false;
                // The page that lists them is opened by the handler, which only the main thread may do.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Singleton.RaiseRefresh("NTRipMountPoint"));
            }

            /// <summary>
            /// Great-circle distance in kilometres.
            /// </summary>
            static double Distance(double lat1, double lon1, double lat2, double lon2)
            {
                double rad = Math.PI / 180;
                double a = Math.Pow(Math.Sin((lat2 - lat1) * rad / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin((lon2 - lon1) * rad / 2), 2);
                // Haversine on a 6371 km sphere: from (0, 0) to (0, 1), a is sin²(0.5°) ≈ 7.6e-5,
                // which gives about 111.2 km.
                return 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            }

            public void Disconnect()
            {
                // Stops the client without an alert.
                CurrentClient?.Stop();
                Connected = false;
                GettingSourceTables = false;
            }

            void Fail(string reason)
            {
                // May run on a socket event's thread; ShowAlert is skipped when no page has set
                // it.
                CurrentClient?.Stop();
                Connected = false;
                GettingSourceTables = false;
                Singleton.ShowAlert?.Invoke("NTRIP", reason);
            }
        }
    }
}
