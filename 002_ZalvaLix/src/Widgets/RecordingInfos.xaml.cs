/*
 * Modal page that collects the details for a new recording and starts it. The page binds to itself
 * so its XAML can read the translated label properties. Record checks the filename, closes the
 * page, sends a fixed batch of receiver commands, then prepares the recorder's file before
 * switching recording on.
 */
using IxsatraSDK;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZalvaLix.Widgets
{
    public partial class RecordingInfos : ContentPage
    {
        public RecordingInfos()
        {
            InitializeComponent();
            // Binding to itself lets the XAML read the label properties below.
            BindingContext = this;
            On<iOS>().SetUseSafeArea(true);
        }

        public string FileNameLabel => Translator.Translate("Filename");
        public string MaskAngleLabel => Translator.Translate("Mask Angle");
        public string AntennaHeightLabel => Translator.Translate("Antenna Height");
        public string CommentsLabel => Translator.Translate("Comments");
        public string CancelLabel => Translator.Translate("Cancel");
        public string SaveLabel => Translator.Translate("Record");

        public void OnCancelClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        public void OnRecordClicked(object sender, EventArgs e)
        {
            // An empty filename shows an alert and leaves the page open; the other fields are not
            // checked.
            if (string.IsNullOrEmpty(filename.Text))
            {
                MotorInterface.Singleton.ShowAlert("Error", "To start recording, a filename is mandatory!");
                return;
            }

            // The pop is not awaited, so the steps below run while the page closes.
            Navigation.PopModalAsync();

            // Twelve $JBIN lines, each ending in CRLF, go to the receiver as one buffer.
            string CommandBIN = "$JBIN,16,1\r\n$JBIN,34,1\r\n$JBIN,35,1\r\n$JBIN,36,1\r\n$JBIN,44,1\r\n$JBIN,45,1\r\n$JBIN,65,1\r\n$JBIN,66,1\r\n$JBIN,76,1\r\n$JBIN,94,1\r\n$JBIN,95,1\r\n$JBIN,96,1\r\n";
            MotorInterface.Singleton.SendToReceiver(Encoding.UTF8.GetBytes(CommandBIN), true);

            // The file is prepared from the raw text of the four fields before Recording is set.
            MotorInterface.Singleton.RecorderStateObject.PrepareFile(filename.Text, mask.Text, antennaheight.Text, comments.Text);
            MotorInterface.Singleton.RecorderStateObject.Recording = true;
        }
    }
}
