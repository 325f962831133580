/*
 * A Xamarin.Forms view that shows, for each satellite system, how many satellites are used and how
 * many are in view, read from MotorInterface.Singleton.SatellitesObject. The view binds to itself,
 * and the constructor subscribes to the singleton's RefreshEvent. Each "CurrentTimeString"
 * notification raises change notifications for all twelve count properties, so the bindings read
 * the counts again. Dispose removes the subscription.
 */
using System;
using IxsatraSDK;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Satellites : ContentView
    {
        public void Dispose()
        {
            // Until this handler is removed, the singleton's event keeps a reference to this view
            // and keeps notifying it.
            MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
        }

        public Satellites()
        {
            InitializeComponent();

            // The XAML bindings resolve against this view's own properties.
            BindingContext = this;

            MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
        }

        DateTime lastrefresh = DateTime.MinValue;

        /// <summary>
        /// Notifications for any other variable name are ignored.
        /// </summary>
        private void Singleton_RefreshEvent(string Variable)
        {
            switch (Variable)
            {
                // This notification acts as the periodic tick that refreshes every count at once.
                case "CurrentTimeString":
                    {
                        OnPropertyChanged(nameof(GPSSV));
                        OnPropertyChanged(nameof(GPSST));
                        OnPropertyChanged(nameof(GLOST));
                        OnPropertyChanged(nameof(GLOSV));
                        OnPropertyChanged(nameof(BDSST));
                        OnPropertyChanged(nameof(BDSSV));
                        OnPropertyChanged(nameof(QZSSST));
                        OnPropertyChanged(nameof(QZSSSV));
                        OnPropertyChanged(nameof(SBASST));
                        OnPropertyChanged(nameof(SBASSV));
                        OnPropertyChanged(nameof(GALST));
                        OnPropertyChanged(nameof(GALSV));
                    }
                    break;
            }
        }

        /// <summary>
        /// Label texts go through Translator.Translate.
        /// </summary>
        public string SatellitesLabel => Translator.Translate("Satellites");

        public string UsedInViewLabel => Translator.Translate("Used/in View");

        /// <summary>
        /// The ST properties read VisibleBands by band key, and the SV properties read
        /// VisibleConstellation by sentence key. A missing key yields "0".
        /// </summary>
        public string GPSST => MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("L1") ? MotorInterface.Singleton.SatellitesObject.VisibleBands["L1"].ToString() : 0.ToString();

        /// <summary>
        /// The GPS in-view count excludes SBAS satellites. For example, a GPGSV count of 12 with
        /// SBASSV "2" gives "10".
        /// </summary>
        public string GPSSV => MotorInterface.Singleton.SatellitesObject.VisibleConstellation.ContainsKey("GPGSV") ? (MotorInterface.Singleton.SatellitesObject.VisibleConstellation["GPGSV"] - int.Parse(SBASSV)).ToString() : 0.ToString();

        public string GLOST => MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("G1") ? MotorInterface.Singleton.SatellitesObject.VisibleBands["G1"].ToString() : 0.ToString();

        public string GLOSV => MotorInterface.Singleton.SatellitesObject.VisibleConstellation.ContainsKey("GLGSV") ? MotorInterface.Singleton.SatellitesObject.VisibleConstellation["GLGSV"].ToString() : 0.ToString();

        /// <summary>
        /// The SBAS counts come from SatsTracked and SatsVisible rather than from a dictionary
        /// lookup.
        /// </summary>
        public string SBASST => MotorInterface.Singleton.SatellitesObject.SatsTracked(MotorInterface.Satellites.SV.SVType.SBAS, 0).ToString();

        public string SBASSV => MotorInterface.Singleton.SatellitesObject.SatsVisible(MotorInterface.Satellites.SV.SVType.SBAS, 0).ToString();

        public string GALST => MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("E1B") ? MotorInterface.Singleton.SatellitesObject.VisibleBands["E1B"].ToString() : 0.ToString();

        public string GALSV => MotorInterface.Singleton.SatellitesObject.VisibleConstellation.ContainsKey("GAGSV") ? MotorInterface.Singleton.SatellitesObject.VisibleConstellation["GAGSV"].ToString() : 0.ToString();

        public string BDSST => MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("B1") ? MotorInterface.Singleton.SatellitesObject.VisibleBands["B1"].ToString() : 0.ToString();

        public string BDSSV => MotorInterface.Singleton.SatellitesObject.VisibleConstellation.ContainsKey("GBGSV") ? MotorInterface.Singleton.SatellitesObject.VisibleConstellation["GBGSV"].ToString() : 0.ToString();

        public string QZSSST => MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("QL1") ? MotorInterface.Singleton.SatellitesObject.VisibleBands["QL1"].ToString() : 0.ToString();

        public string QZSSSV => MotorInterface.Singleton.SatellitesObject.VisibleConstellation.ContainsKey("GQGSV") ? MotorInterface.Singleton.SatellitesObject.VisibleConstellation["GQGSV"].ToString() : 0.ToString();
    }
}
