using System;
using Xamarin.Forms;

namespace ZalvaLix.Widgets
{
    /// <summary>
    /// Player widget that connects to an NTrip caster and shows the state of the correction stream
    /// </summary>
    public partial class NTripPlayer : ContentView
    {
        public NTripPlayer()
        {
            // Must run first, because it creates the named labels and buttons that the following
            // lines use.
            InitializeComponent();

            secondlabel.Text = Translator.Translate("Save");
            // Sets the buttons and labels from the current manager state, overriding the XAML
            // defaults in which Stop is shown and Play is hidden.
            Refresh();

            IxsatraSDK.MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
            // Closing the page lets the player go; the singleton would otherwise keep it alive,
            // refreshing and pushing pages, for the rest of the run.
            Application.Current.DescendantRemoved += Application_DescendantRemoved;
        }

        private void Application_DescendantRemoved(object sender, ElementEventArgs e)
        {
            if (e.Element == this)
            {
                IxsatraSDK.MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
                Application.Current.DescendantRemoved -= Application_DescendantRemoved;
            }
        }

        /// <summary>
        /// Window refresh event
        /// </summary>
        /// <param name="Variable">changed variable</param>
        private void Singleton_RefreshEvent(string Variable)
        {
            switch (Variable)
            {
                // A change in either value redraws the whole panel.
                case "RecorderState":
                case "CurrentTimeString":
                    Refresh();
                    break;
                case "NTRipMountPoint":
                    {
                        // A new selection page is pushed modally every time this notification
                        // arrives.
                        Navigation.PushModalAsync(new NTRipMPS());
                    }
                    break;
            }
        }

        /// <summary>
        /// Refresh buttons and labels
        /// </summary>
        public void Refresh()
        {
            // Refresh can be called from any thread, so all widget changes are posted to the main
            // thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // GettingSourceTables is checked before Connected in both blocks below, so
                // fetching the mount points takes precedence over the connection state.
                IxsatraSDK.MotorInterface.NTRipManager ntripManager = IxsatraSDK.MotorInterface.Singleton.NtripManagerObject;

                // Buttons
                if (ntripManager.GettingSourceTables)
                { 
                    // While mount points are being fetched, Play stays visible but disabled so a
                    // second connect cannot start.
                    firstlabel.Text = Translator.Translate("Connect");
                    PlayIcon.IsVisible = true;
                    PlayIcon.IsEnabled = false;
                    StopIcon.IsVisible = false;
                    StopIcon.IsEnabled = false;
                }
                else if (!ntripManager.Connected)
                { 
                    firstlabel.Text = Translator.Translate("Connect");
                    PlayIcon.IsVisible = true;
                    PlayIcon.IsEnabled = true;
                    StopIcon.IsVisible = false;
                    StopIcon.IsEnabled = false;
                }
                else
                {
                    firstlabel.Text = Translator.Translate("Disconnect");
                    PlayIcon.IsVisible = false;
                    PlayIcon.IsEnabled = false;
                    StopIcon.IsVisible = true;
                    StopIcon.IsEnabled = true;
                }

                // Display Text
                if (ntripManager.GettingSourceTables)
                { 
                    statuslabel.Text = Translator.Translate("Getting mountpoints...");
                    status2label.Text ="";
                }
                else if (ntripManager.Connected)
                {
                    statuslabel.Text = Translator.Translate("Connected...");
                    // Bytes are shown in KB with one decimal: 1587 bytes gives 1.5498, which is
                    // rounded to 1.5KB. Only the Minutes and Seconds parts of the elapsed time are
                    // used, so 1h05m12s shows as 05:12.
                    status2label.Text = (Math.Round(ntripManager.Bytes / 1024.0 * 10.0) / 10).ToString() + "KB " + DateTime.Now.Subtract(ntripManager.StartTime).Minutes.ToString("00") + ":" + DateTime.Now.Subtract(ntripManager.StartTime).Seconds.ToString("00");
                }
                else
                {
                    statuslabel.Text = Translator.Translate("Not Connected...");
                    status2label.Text = "";
                }
            });
        }

        /// <summary>
        /// PlayIcon touch callback
        /// </summary>
        /// <param name="sender">Widget</param>
        /// <param name="e">Event</param>
        public void OnPlayClicked(object sender, System.EventArgs e)
        {
            // Deactivate the button to avoid clic overlaps
            PlayIcon.IsEnabled = false;

            // Start
            IxsatraSDK.MotorInterface.Singleton.NtripManagerObject.Connect(IxsatraSDK.MotorInterface.Singleton.InternalGPS.GetPosition.Latitude, IxsatraSDK.MotorInterface.Singleton.InternalGPS.GetPosition.Longitude);
        }

        /// <summary>
        /// StopIcon touch callback
        /// </summary>
        /// <param name="sender">Widget</param>
        /// <param name="e">Event</param>
        public void OnStopClicked(object sender, System.EventArgs e)
        {
            // Deactivate the button to avoid clic overlaps
            StopIcon.IsEnabled = false;

            // Stop
            IxsatraSDK.MotorInterface.Singleton.NtripManagerObject.Disconnect();
        }

        /// <summary>
        /// SaveIcon touch callback
        /// </summary>
        /// <param name="sender">Widget</param>
        /// <param name="e">Event</param>
        public void OnSaveClicked(object sender, System.EventArgs e)
        {
            // Save
            IxsatraSDK.MotorInterface.Singleton.NtripManagerObject.Save();
        }
    }
}
