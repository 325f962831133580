/*
 * An About page that binds to itself. It shows translated captions next to application, hardware,
 * firmware, serial and license values, and its button handlers open a mail or web link. Device
 * values are read from MotorInterface.Singleton.AboutManagerObject each time a binding evaluates a
 * getter. None of the properties raises PropertyChanged, so the values shown are those read when
 * the bindings first resolve.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using IxsatraSDK;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About2 : ContentPage
    {
        public About2()
        {
            InitializeComponent();
            // Setting the page as its own binding context lets XAML bindings resolve directly to
            // the label and value properties below.
            this.BindingContext = this;
            // This keeps the page content inside the iOS safe area; it only affects iOS.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        public void OnSupportClicked(object sender, EventArgs e)
        {
            string uri = "mailto:support@receivers.example";
            // Device.OpenUri hands the URI to the platform, so a mailto scheme opens the mail
            // composer.
            Device.OpenUri(new Uri(uri));
        }

        public void OnSiteClicked(object sender, EventArgs e)
        {
            string uri = "http://www.receivers.example";
            Device.OpenUri(new Uri(uri));
        }

        public void OnIxsatraClicked(object sender, EventArgs e)
        {
            Translator.Serialize();
        }

        public string ApplicationVersionLabel
        {
            // Each caption property passes its English text as the key to Translator.Translate and
            // returns the result.
            get { return Translator.Translate("Application Version"); }
        }

        public string AboutLabel
        {
            get { return Translator.Translate("About"); }
        }

        public string InfosLabel
        {
            get { return Translator.Translate("See our lines of GNSS receivers"); }
        }

        public string SupportLabel
        {
            get { return Translator.Translate("Technical Support"); }
        }

        public string HardwareVersionLabel
        {
            get { return Translator.Translate("Hardware Version"); }
        }

        public string FirmwareVersionLabel
        {
            get { return Translator.Translate("Firmware Version"); }
        }

        public string SerialNumberLabel
        {
            get { return Translator.Translate("Serial Number"); }
        }

        public string LicenseLabel
        {
            get { return Translator.Translate("License"); }
        }

        public string ApplicationVersion
        {
            get
            {
                // This is a fixed literal and is not read from assembly metadata.
                return "1.0.49";
            }
        }

        public string HardwareVersion
        {
            get
            {
                return MotorInterface.Singleton.AboutManagerObject.HardwareVersion;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return MotorInterface.Singleton.AboutManagerObject.FirmwareVersion;
            }
        }

        public string SerialNumber
        {
            get
            {
                return MotorInterface.Singleton.AboutManagerObject.SerialNumber;
            }
        }

        public string License
        {
            get
            {
                // The license number is split on '/' and only the last segment is returned, so
                // "A/B/1234" gives "1234" and a value without '/' is returned whole.
                string[] licenseNum = MotorInterface.Singleton.AboutManagerObject.LicenceNumber.Split('/');
                return licenseNum[licenseNum.Length - 1];
            }
        }
    }
}
