using System;
using System.Collections.Generic;
using System.Text;
using Zaltatia.IO.GPS;
using Zaltatia.IO.Port;

namespace IxsatraSDK
{
    /// <summary>
    /// The engine between the receiver and the pages: it reads the receiver each second, keeps
    /// what it said, and tells the pages what changed through RefreshEvent.
    /// </summary>
    public partial class MotorInterface
    {
        public static class Singleton
        {
            /// <summary>
            /// Raised with the name of what changed: Position, Satellites, ConnectedReceiverString,
            /// CurrentTimeString (each second), CurrentTimeSourceString, RecorderState,
            /// NTRipSelect, NTRipReloadList, NTRipMountPoint, RXToggle, TXToggle.
            /// </summary>
            public static event Action<string> RefreshEvent;

            /// <summary>
            /// Every byte received from the receiver, and the commands sent with show set.
            /// </summary>
            public static event Action<byte[]> NewDatasEvent;

            /// <summary>
            /// Shows a title and a message to the user; set by the page that can show dialogs.
            /// </summary>
            public static Func<string, string, bool> ShowAlert;

            public static InternalPositionning InternalGPS;
            public static SerialPortLister Lister;

            public static Settings SettingsObject { get; } = new Settings();
            public static ConnectedReceiver ConnectedReceiverObject { get; } = new ConnectedReceiver();
            public static Position PositionObject { get; internal set; } = new Position();
            public static Satellites SatellitesObject { get; internal set; } = new Satellites();
            public static CurrentTime CurrentTimeObject { get; } = new CurrentTime();
            public static AlertManager AlertManagerObject { get; } = new AlertManager();
            public static MacrosManager MacrosManagerObject { get; } = new MacrosManager();
            public static NTRipManager NtripManagerObject { get; } = new NTRipManager();
            public static RecorderState RecorderStateObject { get; } = new RecorderState();
            public static AboutManager AboutManagerObject { get; } = new AboutManager();

            internal static SerialPort Port;
            static readonly object portLock = new object();
            static readonly object clockLock = new object();
            static readonly NmeaReader reader = new NmeaReader();

            public static void RaiseRefresh(string Variable)
            {
                RefreshEvent?.Invoke(Variable);
            }

            /// <summary>
            /// Writes to the receiver when one is connected. With show, the terminal gets the bytes
            /// too, so a typed command appears among the replies; corrections go without it.
            /// </summary>
            public static void SendToReceiver(byte[] datas, bool show)
            {
                lock (portLock)
                {
                    if (Port != null && Port.IsOpen)
                        Port.Write(datas);
                }
                RaiseRefresh("TXToggle");
                if (show)
                    NewDatasEvent?.Invoke(datas);
            }

            internal static void ClosePort()
            {
                lock (portLock)
                {
                    Port?.Close();
                    Port = null;
                }
            }

            /// <summary>
            /// The app's clock calls this each second.
            /// </summary>
            public static void CallOnClock()
            {
                // A slow tick must not overlap the next one, or bytes would be parsed out of order.
                lock (clockLock)
                {
                    // Asked every tick, so the phone's own position is known when NTRIP needs it.
                    InternalPositionning.Position phone = InternalGPS?.GetPosition;

                    byte[] datas = null;
                    lock (portLock)
                    {
                        if (Port != null && Port.IsOpen && Port.BytesToRead > 0)
                            datas = Port.ReadBuffer;
                    }

                    if (datas != null && datas.Length > 0)
                    {
                        NewDatasEvent?.Invoke(datas);
                        RaiseRefresh("RXToggle");
                        RecorderStateObject.Record(datas);
                        Read(datas);
                    }
                    else if (ConnectedReceiverObject.ConnectedReceiverString == "Internal GNSS" && phone != null)
                    {
                        PositionObject.FromInternal(phone);
                        RaiseRefresh("Position");
                        AlertManagerObject.Check(PositionObject, SatellitesObject.SatsVisible(Satellites.SV.SVType.Unknown, 0));
                    }

                    CurrentTimeObject.Update();
                    RaiseRefresh("CurrentTimeString");
                    RaiseRefresh("CurrentTimeSourceString");
                }
            }

            /// <summary>
            /// Hands each complete sentence to whoever understands it, then tells the pages once.
            /// </summary>
            internal static void Read(byte[] datas)
            {
                bool position = false, satellites = false;
                foreach (string line in reader.Lines(datas))
                {
                    if (AboutManagerObject.Parse(line))
                        continue;
                    string[] fields = NmeaReader.Fields(line);
                    if (fields == null)
                        continue;
                    position |= PositionObject.Parse(fields);
                    satellites |= SatellitesObject.Parse(fields);
                }
                if (satellites)
                    RaiseRefresh("Satellites");
                if (position)
                {
                    RaiseRefresh("Position");
                    AlertManagerObject.Check(PositionObject, SatellitesObject.SatsVisible(Satellites.SV.SVType.Unknown, 0));
                }
            }
        }

        /// <summary>
        /// Cuts the received bytes into lines, keeping a partial line for the next read, and checks
        /// NMEA sentences.
        /// </summary>
        internal class NmeaReader
        {
            string partial = "";

            public List<string> Lines(byte[] datas)
            {
                string text = partial + Encoding.GetEncoding("ISO-8859-1").GetString(datas);
                string[] parts = text.Split('\n');
                // Binary output can hold no line end for long; what is left is kept only while it
                // could still be a sentence.
                partial = parts[parts.Length - 1].Length > 4096 ? "" : parts[parts.Length - 1];
                var lines = new List<string>();
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    string line = parts[i].Trim('\r', ' ', '\0');
                    int start = line.LastIndexOf('$');
                    if (start >= 0)
                        lines.Add(line.Substring(start));
                }
                return lines;
            }

            /// <summary>
            /// The comma-separated fields of a sentence without its checksum, or null when the
            /// checksum is missing or wrong.
            /// </summary>
            public static string[] Fields(string sentence)
            {
                int star = sentence.IndexOf('*');
                if (!sentence.StartsWith("$") || star < 0 || sentence.Length < star + 3)
                    return null;
                int sum = 0;
                for (int i = 1; i < star; i++)
                    sum ^= sentence[i];
                if (!int.TryParse(sentence.Substring(star + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out int expected) || expected != sum)
                    return null;
                return sentence.Substring(1, star - 1).Split(',');
            }
        }
    }
}
