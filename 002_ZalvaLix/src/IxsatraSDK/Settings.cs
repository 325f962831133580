/*
 * Store fills an existing object from a JSON file and writes objects back as indented JSON through
 * the platform file manager. Settings loads settings.json over its defaults in its constructor, so
 * a missing file or a missing key keeps the default. SaveSettings writes every property back.
 * SetUpReceiver turns the choices into receiver commands and sends them in list order.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Zaltatia.IO.Files;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// The app's files are JSON, kept in its private folder.
        /// </summary>
        static class Store
        {
            public static bool Load(string filename, object target)
            {
                var files = new PlateformFileManager(true);
                // A missing file returns false and leaves the target untouched; the Settings
                // constructor ignores this result.
                if (!files.Exist(filename))
                    return false;
                // Only keys present in the file change properties; all others keep their current
                // values.
                JsonConvert.PopulateObject(Encoding.UTF8.GetString(files.ReadAllBytes(filename)), target, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                return true;
            }

            public static void Save(string filename, object source)
            {
                new PlateformFileManager(true).WriteAllByte(filename, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(source, Formatting.Indented)));
            }
        }

        /// <summary>
        /// The user's choices, kept in settings.json; each starts at the first choice its page
        /// offers, or English, Metric and local 24 h time.
        /// </summary>
        public class Settings
        {
            const string FileName = "settings.json";

            public string Language { get; set; } = "English";
            public string PositionFormat { get; set; } = "-XX.XXXXXX";
            public string MesureFormat { get; set; } = "Metric";
            public bool TimeIsUTC { get; set; }
            public string TimeFormat { get; set; } = "HH:mm:ss";
            public string GPSEnabled { get; set; } = "Enabled";
            public string GlonassEnabled { get; set; } = "Enabled";
            public string BeidouEnabled { get; set; } = "Enabled";
            public string GalileoEnabled { get; set; } = "Enabled";
            public string QZSSEnabled { get; set; } = "Enabled";
            public string DiffSource { get; set; } = "None";
            public string ForestMode { get; set; } = "Enabled";
            public string MaskDiffAge { get; set; } = "1s";
            public string MaskAngle { get; set; } = "0 degree";

            public Settings()
            {
                Store.Load(FileName, this);
            }

            public void SaveSettings()
            {
                Store.Save(FileName, this);
            }

            /// <summary>
            /// Sends one receiver command per setting; the receiver stand-in documents the family.
            /// </summary>
            public void SetUpReceiver()
            {
                // Any choice other than "Enabled" gives OFF.
                string OnOff(string choice) => choice == "Enabled" ? "ON" : "OFF";
                // For example, a DiffSource of "sbas" gives "$JDIFF,SBAS", "60s" gives "$JAGE,60"
                // and "10 degrees" gives "$JMASK,10".
                var commands = new List<string>
                {
                    "$JSYS,GPS," + OnOff(GPSEnabled),
                    "$JSYS,GLONASS," + OnOff(GlonassEnabled),
                    "$JSYS,BEIDOU," + OnOff(BeidouEnabled),
                    "$JSYS,GALILEO," + OnOff(GalileoEnabled),
                    "$JSYS,QZSS," + OnOff(QZSSEnabled),
                    "$JDIFF," + DiffSource.ToUpperInvariant(),
                    "$JFOREST," + OnOff(ForestMode),
                    // "60s" and "10 degrees" carry their number first.
                    "$JAGE," + MaskDiffAge.TrimEnd('s'),
                    "$JMASK," + MaskAngle.Split(' ')[0],
                };
                // Each command goes out as ASCII followed by CR LF, one send per command.
                foreach (string command in commands)
                    Singleton.SendToReceiver(Encoding.ASCII.GetBytes(command + "\r\n"), true);
            }
        }
    }
}
