/*
 * Shows satellite counts per signal band and lets the user toggle which satellite types are
 * visible. Each string property is bound from XAML and reads the shared SDK singleton every time
 * it is queried. When the singleton reports a "Satellites" refresh, the view raises change
 * notifications so the bound labels read again. Each button click flips that type's flag in the
 * static VisibleTypes array, then calls Refresh. Refresh dims the buttons and calls the histogram
 * and circular refresh delegates.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
	public partial class SatsSelector : ContentView
	{
        public SatsSelector ()
		{
			InitializeComponent();

            // Bindings resolve against this view's own properties; without this line the XAML
            // would look up the property names on whatever binding context the view inherits.
            BindingContext = this;

            // Every instance subscribes to the singleton's event, and the handler receives every
            // variable name, not only satellite updates.
            IxsatraSDK.MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
        }


        private void Singleton_RefreshEvent(string Variable)
        {
            // Any other variable name is ignored, so only satellite updates cause the labels to
            // re-read.
            if (Variable == "Satellites")
            {
                // Notifications name the properties as strings, so renaming a property below
                // without changing its string here leaves its label stale.
                OnPropertyChanged("gpsl1");
                OnPropertyChanged("gpsl2");
                OnPropertyChanged("gpsl5");
                OnPropertyChanged("glonassg1");
                OnPropertyChanged("glonassg2");
                OnPropertyChanged("beidoub1");
                OnPropertyChanged("beidoub2");
                OnPropertyChanged("galileoe1");
                OnPropertyChanged("galileoe5");
                OnPropertyChanged("galileoe6");
                OnPropertyChanged("qzssql1");
                OnPropertyChanged("qzssql2");
                OnPropertyChanged("sbasl1");
            }
        }

        /// <summary>
        /// Each band getter checks VisibleBands for its key and returns the stored value as text. A
        /// missing key yields "0" instead of a KeyNotFoundException. For example, with VisibleBands
        /// holding {"L1": 7}, gpsl1 returns "7" and gpsl2 returns "0".
        /// </summary>
        public string gpsl1 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("L1")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["L1"].ToString(); else return "0"; } }

        public string gpsl2 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("L2")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["L2"].ToString(); else return "0"; } }

        public string gpsl5 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("L5")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["L5"].ToString(); else return "0"; } }

        public string glonassg1 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("G1")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["G1"].ToString(); else return "0"; } }

        public string glonassg2 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("G2")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["G2"].ToString(); else return "0"; } }

        public string beidoub1 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("B1")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["B1"].ToString(); else return "0"; } }

        public string beidoub2 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("B2")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["B2"].ToString(); else return "0"; } }

        /// <summary>
        /// The three Galileo properties read the keys "E1B", "E5A" and "E5B", so galileoe6 shows
        /// the "E5B" entry.
        /// </summary>
        public string galileoe1 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("E1B")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["E1B"].ToString(); else return "0"; } }

        public string galileoe5 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("E5A")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["E5A"].ToString(); else return "0"; } }

        public string galileoe6 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("E5B")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["E5B"].ToString(); else return "0"; } }

        public string qzssql1 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("QL1")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["QL1"].ToString(); else return "0"; } }

        public string qzssql2 { get { if (IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands.ContainsKey("QL2")) return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.VisibleBands["QL2"].ToString(); else return "0"; } }

        /// <summary>
        /// Unlike the band getters, this one does not use VisibleBands. It calls SatsTracked with
        /// type SBAS and the argument 1, so it has no missing-key fallback.
        /// </summary>
        public string sbasl1 { get { return IxsatraSDK.MotorInterface.Singleton.SatellitesObject.SatsTracked(IxsatraSDK.MotorInterface.Satellites.SV.SVType.SBAS, 1).ToString(); } }


        /// <summary>
        /// Sets each button to full opacity when its type is visible and to 0.5 when hidden. The
        /// refresh delegates are called only when they are assigned, so a refresh before they are
        /// set skips them. VisibleTypes is indexed by the enum cast to int, so the array must reach
        /// each of these six values.
        /// </summary>
        public void Refresh()
        {

            if (IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GPS]) btn_gps.Opacity = 1; else btn_gps.Opacity = 0.5;
            if (IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GLONASS]) btn_glonass.Opacity = 1; else btn_glonass.Opacity = 0.5;
            if (IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.BAIDOU]) btn_beidou.Opacity = 1; else btn_beidou.Opacity = 0.5;
            if (IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GALILEO]) btn_galileo.Opacity = 1; else btn_galileo.Opacity = 0.5;
            if (IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.QZSS]) btn_qzss.Opacity = 1; else btn_qzss.Opacity = 0.5;
            if (IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.SBAS]) btn_sbas.Opacity = 1; else btn_sbas.Opacity = 0.5;
            

            //update hist and SNR
            if (SatsHistogram.Refresher != null) SatsHistogram.Refresher();
            if (SatsCircular.Refresher != null) SatsCircular.Refresher();
        }

        /// <summary>
        /// Each click handler negates the shared flag for its type, so a second click restores the
        /// first state. Because VisibleTypes is static, the change is seen by every reader of that
        /// array, not only by this view.
        /// </summary>
        public void btn_gpsClicked(object sender, EventArgs e)
        {
            IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GPS]
                =
                !IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GPS];
            // Running Refresh right after the toggle makes the opacity and dependent views reflect
            // the new flag. No property-change notification is raised here, so the count labels
            // change only on the next "Satellites" event.
            Refresh();
        }
        public void btn_glonassClicked(object sender, EventArgs e)
        {
            IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GLONASS]
                =
                !IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GLONASS];
            Refresh();
        }
        public void btn_beidouClicked(object sender, EventArgs e)
        {
            IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.BAIDOU]
                =
                !IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.BAIDOU];
            Refresh();
        }
        public void btn_galileoClicked(object sender, EventArgs e)
        {
            IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GALILEO]
                =
                !IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.GALILEO];
            Refresh();

        }
        public void btn_qzssClicked(object sender, EventArgs e)
        {
            IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.QZSS]
                =
                !IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.QZSS];
            Refresh();
        }
        public void btn_sbasClicked(object sender, EventArgs e)
        {
            // Toggling SBAS changes only its flag and the visuals driven by Refresh; sbasl1 still
            // comes from SatsTracked, which this handler does not consult.
            IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.SBAS]
                =
                !IxsatraSDK.MotorInterface.Satellites.VisibleTypes[(int)IxsatraSDK.MotorInterface.Satellites.SV.SVType.SBAS];
            Refresh();
        }
    }
}
