// Stand-in for the phone itself: what a real phone knows without the app (its data folder, where
// it is, which Bluetooth devices are paired with it, its way to the internet). Read from phone.json, or from the file named
// by the PHONE_SETTINGS environment variable; each paired device points at a host:port on this
// machine, where a device stand-in listens.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PhoneStandIn
{
    public class PhoneSettings
    {
        public class PairedDevice
        {
            public string Name { get; set; }
            public string Address { get; set; }
        }

        public string DataFolder { get; set; } = "phone-data";
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; } = 5;
        public List<PairedDevice> Paired { get; set; } = new List<PairedDevice>();
        /// <summary>
        /// The phone's way to the internet: a proxy on this machine, so nothing the app asks for
        /// leaves it.
        /// </summary>
        public string InternetProxy { get; set; } = "http://127.0.0.1:9";

        static PhoneSettings current;

        /// <summary>
        /// Loaded at first use; a test or the phone program may set its own before the app starts.
        /// </summary>
        public static PhoneSettings Current
        {
            get
            {
                if (current == null)
                {
                    string path = Environment.GetEnvironmentVariable("PHONE_SETTINGS");
                    if (string.IsNullOrEmpty(path))
                        path = "phone.json";
                    current = File.Exists(path) ? JsonConvert.DeserializeObject<PhoneSettings>(File.ReadAllText(path)) : new PhoneSettings();
                }
                return current;
            }
            set { current = value; }
        }
    }
}
