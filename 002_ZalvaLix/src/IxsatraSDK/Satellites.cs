using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// The sky as the receiver reports it: satellites in view from GSV (one sequence of parts
        /// per talker and signal), those used in the fix from GSA.
        /// </summary>
        public class Satellites
        {
            /// <summary>
            /// Which constellations the pages draw, by SVType.
            /// </summary>
            public static bool[] VisibleTypes = { true, true, true, true, true, true, true };

            public class SV
            {
                public enum SVType { Unknown, GPS, Glonass, BDS, Galileo, QZSS, SBAS, GLONASS = Glonass, BAIDOU = BDS, GALILEO = Galileo }

                public int PRN { get; set; }
                public int Elevation { get; set; }
                public int Azimuth { get; set; }
                /// <summary>
                /// Signal to noise ratio in dB-Hz, the best of its signals.
                /// </summary>
                public int Power { get; set; }
                /// <summary>
                /// Used in the fix.
                /// </summary>
                public bool Tracked { get; set; }
                public SVType Type { get; set; }
                /// <summary>
                /// The GSV signal ids it was seen on.
                /// </summary>
                internal List<int> Signals { get; } = new List<int>();
            }

            // Names of the bands by talker and GSV signal id.
            static readonly Dictionary<string, string> Bands = new Dictionary<string, string>
            {
                { "GP1", "L1" }, { "GP4", "L2" }, { "GP5", "L2" }, { "GP6", "L2" }, { "GP7", "L5" }, { "GP8", "L5" },
                { "GL1", "G1" }, { "GL3", "G2" },
                { "GA7", "E1B" }, { "GA1", "E5A" }, { "GA2", "E5B" },
                { "GB1", "B1" }, { "GB11", "B2" },
                { "GQ1", "QL1" }, { "GQ5", "QL2" },
            };

            // Satellites and GSA lists not repeated within this time are gone from the sky.
            static readonly TimeSpan Expiry = TimeSpan.FromSeconds(3);

            class Seen
            {
                public string Talker;
                public int Signal;
                public int PRN, Elevation, Azimuth, SNR;
                public bool HasSNR;
            }

            readonly object skyLock = new object();
            readonly Dictionary<string, List<Seen>> building = new Dictionary<string, List<Seen>>();
            readonly Dictionary<string, Tuple<List<Seen>, DateTime>> views = new Dictionary<string, Tuple<List<Seen>, DateTime>>();
            readonly Dictionary<int, Tuple<HashSet<int>, DateTime>> used = new Dictionary<int, Tuple<HashSet<int>, DateTime>>();

            static SV.SVType TypeOf(string talker, int prn)
            {
                switch (talker)
                {
                    case "GP": return prn >= 33 && prn <= 64 ? SV.SVType.SBAS : SV.SVType.GPS;
                    case "GL": return SV.SVType.Glonass;
                    case "GA": return SV.SVType.Galileo;
                    case "GB":
                    case "BD": return SV.SVType.BDS;
                    case "GQ": return SV.SVType.QZSS;
                }
                return SV.SVType.Unknown;
            }

            /// <summary>
            /// The GSA system id a satellite's fix list comes under (SBAS goes with GPS).
            /// </summary>
            static int SystemOf(SV.SVType type)
            {
                switch (type)
                {
                    case SV.SVType.GPS:
                    case SV.SVType.SBAS: return 1;
                    case SV.SVType.Glonass: return 2;
                    case SV.SVType.Galileo: return 3;
                    case SV.SVType.BDS: return 4;
                    case SV.SVType.QZSS: return 5;
                }
                return 0;
            }

            static int Integer(string field)
            {
                return int.TryParse(field, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
            }

            /// <summary>
            /// Takes a checked sentence's fields; true when it was a GSV or GSA.
            /// </summary>
            internal bool Parse(string[] f)
            {
                if (f[0].Length != 5)
                    return false;
                string talker = f[0].Substring(0, 2);
                switch (f[0].Substring(2))
                {
                    case "GSV":
                        ParseGSV(talker, f);
                        return true;
                    case "GSA":
                        ParseGSA(talker, f);
                        return true;
                }
                return false;
            }

            void ParseGSV(string talker, string[] f)
            {
                if (f.Length < 4)
                    return;
                // NMEA 4.10 adds the signal id (hex) after the satellites; older receivers send L1 only.
                int signal = 1;
                if ((f.Length - 4) % 4 == 1)
                    int.TryParse(f[f.Length - 1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out signal);
                string key = talker + signal;
                int total = Integer(f[1]), number = Integer(f[2]);
                lock (skyLock)
                {
                    if (number == 1 || !building.ContainsKey(key))
                        building[key] = new List<Seen>();
                    for (int i = 4; i + 3 < f.Length; i += 4)
                    {
                        if (f[i] == "")
                            continue;
                        building[key].Add(new Seen { Talker = talker, Signal = signal, PRN = Integer(f[i]), Elevation = Integer(f[i + 1]), Azimuth = Integer(f[i + 2]), SNR = Integer(f[i + 3]), HasSNR = f[i + 3] != "" });
                    }
                    // A sequence replaces the last one only when its last part has come.
                    if (number == total)
                    {
                        views[key] = Tuple.Create(building[key], DateTime.UtcNow);
                        building.Remove(key);
                    }
                }
            }

            void ParseGSA(string talker, string[] f)
            {
                if (f.Length < 15)
                    return;
                var prns = new HashSet<int>();
                for (int i = 3; i < 15; i++)
                    if (f[i] != "")
                        prns.Add(Integer(f[i]));
                int system;
                if (f.Length > 18 && f[18] != "")
                    system = Integer(f[18]);
                else if (talker == "GN")
                    // Without the system id a GN list is told apart by the ids: GLONASS uses 65-96.
                    system = prns.Count > 0 && prns.First() >= 65 && prns.First() <= 96 ? 2 : 1;
                else
                    system = SystemOf(TypeOf(talker, 1));
                lock (skyLock)
                    used[system] = Tuple.Create(prns, DateTime.UtcNow);
            }

            List<Seen> Current()
            {
                var now = DateTime.UtcNow;
                return views.Values.Where(v => now - v.Item2 < Expiry).SelectMany(v => v.Item1).ToList();
            }

            List<SV> Sky()
            {
                lock (skyLock)
                {
                    var now = DateTime.UtcNow;
                    var sky = new Dictionary<string, SV>();
                    foreach (var seen in Current())
                    {
                        var type = TypeOf(seen.Talker, seen.PRN);
                        string id = type + "/" + seen.PRN;
                        if (!sky.TryGetValue(id, out SV sv))
                        {
                            int system = SystemOf(type);
                            sky[id] = sv = new SV
                            {
                                PRN = seen.PRN,
                                Elevation = seen.Elevation,
                                Azimuth = seen.Azimuth,
                                Type = type,
                                Tracked = used.TryGetValue(system, out var list) && now - list.Item2 < Expiry && list.Item1.Contains(seen.PRN)
                            };
                        }
                        sv.Power = Math.Max(sv.Power, seen.SNR);
                        sv.Signals.Add(seen.Signal);
                    }
                    return sky.Values.ToList();
                }
            }

            /// <summary>
            /// Satellites in view by GSV sentence name (GPGSV counts SBAS too).
            /// </summary>
            public Dictionary<string, int> VisibleConstellation
            {
                get
                {
                    lock (skyLock)
                        return Current().GroupBy(s => s.Talker + "GSV").ToDictionary(g => g.Key, g => g.Select(s => s.PRN).Distinct().Count());
                }
            }

            /// <summary>
            /// Satellites whose signal is tracked, by band (L1, L2, L5, G1, ... QL2); SBAS is not
            /// counted with GPS.
            /// </summary>
            public Dictionary<string, int> VisibleBands
            {
                get
                {
                    lock (skyLock)
                        return Current()
                            .Where(s => s.HasSNR && TypeOf(s.Talker, s.PRN) != SV.SVType.SBAS && Bands.ContainsKey(s.Talker + s.Signal))
                            .GroupBy(s => Bands[s.Talker + s.Signal])
                            .ToDictionary(g => g.Key, g => g.Select(s => s.PRN).Distinct().Count());
                }
            }

            /// <summary>
            /// Unknown takes every type and band 0 every signal; any other band is a GSV signal id.
            /// </summary>
            public List<SV> SatsVisibleInfos(SV.SVType type, int band)
            {
                return Sky().Where(s => (type == SV.SVType.Unknown || s.Type == type) && (band == 0 || s.Signals.Contains(band))).ToList();
            }

            public int SatsVisible(SV.SVType type, int band)
            {
                return SatsVisibleInfos(type, band).Count;
            }

            public int SatsTracked(SV.SVType type, int band)
            {
                return SatsVisibleInfos(type, band).Count(s => s.Tracked);
            }
        }
    }
}
